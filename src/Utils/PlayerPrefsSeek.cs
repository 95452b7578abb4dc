/*
 * Stores the user session, settings and a few lists in Unity PlayerPrefs under fixed key strings,
 * each behind a save/get pair. String settings default to an empty string when absent. Booleans go
 * through PlayerPrefsX, and several getters test HasKey first so a missing key yields a chosen
 * default. Saving the token also updates NetworkManager, the download list is serialized with
 * LitJson, and clearUserLoginData removes only login-related keys.
 */
using Dormerex.BundleManager;
using Seek.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;

namespace Utils
{
    public static class PlayerPrefsSeek
    {
        /// <summary>
        /// The four public keys can be used elsewhere; the rest are reached only through this
        /// class. Changing any key string orphans values already saved under the old one.
        /// </summary>
        public static readonly string KeyCurrentSeekUser = "KeyCurrentSeekUser";
        public static readonly string KeyCurrentSeekAuthorizationToken = "KeyCurrentSeekAuthorizationToken";
        public static readonly string KeyPostMessage = "KeyPostMessage";
        public static readonly string KeyDownloadList = "KeyDownloadList";
        private static readonly string Show_Chest_Capture_Radius = "Show_Chest_Capture_Radius";
        private static readonly string Sound_Effects = "Sound_Effects";
        private static readonly string AR_MODE = "AR_MODE";
        private static readonly string Near_Chest_Pulse = "Near_Chest_Pulse";
        private static readonly string Doubled_Chest_Spark = "Doubled_Chest_Spark";
        private static readonly string Map_Adjusts_With_Sunrise_Sunset = "Map_Adjusts_With_Sunrise_Sunset";
        private static readonly string Color_Blind_Mode = "Color_Blind_Mode";
        private static readonly string Vision_Impaired_Mode = "Vision_Impaired_Mode";
        private static readonly string Show_Local_Currency = "Show_Local_Currency";
        private static readonly string Bonus_Chest_Notification = "Bonus_Chest_Notification";
        private static readonly string Nearby_Chest_Notification = "Nearby_Chest_Notification";
        private static readonly string Nearby_Boosted_Chest_Notification = "Nearby_Boosted_Chest_Notification";
        private static readonly string ChestsShown = "ChestsShown";
        private static readonly string UrlBase = "UrlBase";
        private static readonly string PlayerSelectedFPS = "PlayerSelectedFPS";
        private static readonly string NumberOfARPoints = "NumberOfARPoints";
        private static readonly string ShouldShowRadiusOnMap = "ShouldShowRadiusOnMap";
        private static string ShouldShowChestBoost = "ShouldShowChestBoostOnMap";
        private static string ShouldShowMapAnimations = "ShouldShowMapAnimations";
        private static string ShouldDisableAR = "ShouldDisableAR";
        private static string ShouldUseExperimentalMap = "ShouldUseExperimentalMap";
        private static readonly string LastTabScene = "LastTabScene";
        private static readonly string RestartScene = "RestartScene";
        private static readonly string KeyRadiusBoosters = "KeyRadiusBoosters";
        private static readonly string KeyDismissedUserPosts = "KeyDismissedUserPosts";

        /// <summary>
        /// Login is judged only by the presence of the user key, not by the token.
        /// </summary>
        public static bool isUserLoggedIn()
        {
            return PlayerPrefs.HasKey(KeyCurrentSeekUser);
        }

        /// <summary>
        /// Removes the user, token, last tab scene and dismissed posts, so the next user starts
        /// with no hidden posts and no remembered tab; display and notification settings, the
        /// download list and the base URL remain after logout.
        /// </summary>
        public static void clearUserLoginData()
        {
            PlayerPrefs.DeleteKey(KeyCurrentSeekUser);
            PlayerPrefs.DeleteKey(KeyCurrentSeekAuthorizationToken);
            PlayerPrefs.DeleteKey(LastTabScene);
            PlayerPrefs.DeleteKey(KeyDismissedUserPosts);
        }

        /// <summary>
        /// The user is stored as raw JSON text and is not parsed here; saving any string, even an
        /// empty one, makes isUserLoggedIn return true.
        /// </summary>
        public static void saveCurrentUserJson(string userJson)
        {
            PlayerPrefs.SetString(KeyCurrentSeekUser, userJson);
        }

        public static string getCurrentUserJson()
        {
            return PlayerPrefs.GetString(KeyCurrentSeekUser, string.Empty);
        }

        /// <summary>
        /// Keeps the network layer's token in step with the stored one, so requests made after this
        /// call use the new token without reading prefs again.
        /// </summary>
        public static void saveAuthorizationToken(string authorizationToken)
        {
            PlayerPrefs.SetString(KeyCurrentSeekAuthorizationToken, authorizationToken);
            NetworkManager.AuthorizationToken = authorizationToken;
        }

        public static string getAuthorizationToken()
        {
            return PlayerPrefs.GetString(KeyCurrentSeekAuthorizationToken, string.Empty);
        }

        /// <summary>
        /// A single string slot, overwritten by each save and not cleared at logout.
        /// </summary>
        public static void savePostMessage(string postMessage)
        {
            PlayerPrefs.SetString(KeyPostMessage, postMessage);
        }

        public static string getPostMessage()
        {
            return PlayerPrefs.GetString(KeyPostMessage, string.Empty);
        }

        /// <summary>
        /// Snapshots the headers DownloadManager holds at the moment of the call; nothing here
        /// saves again when that list later changes.
        /// </summary>
        public static void saveDownloadList()
        {
            DownloadHeader[] downloadHeaders = DownloadManager.GetLoadedDownloadHeaders();
            string json = JsonMapper.ToJson(downloadHeaders);
            PlayerPrefs.SetString(KeyDownloadList, json);
        }

        /// <summary>
        /// Reads the key without a default, so a list that was never saved hands an empty string to
        /// JsonMapper.
        /// </summary>
        public static DownloadHeader[] getDownloadList()
        {
            return JsonMapper.ToObject<DownloadHeader[]>(PlayerPrefs.GetString(KeyDownloadList));
        }

        /// <summary>
        /// The settings below keep whatever string the caller passes, with an empty string meaning
        /// not set; the getters neither parse nor validate it.
        /// </summary>
        public static void saveShow_Chest_Capture_Radius(string value)
        {
            PlayerPrefs.SetString(Show_Chest_Capture_Radius, value);
        }
        public static string getShow_Chest_Capture_Radius()
        {
            return PlayerPrefs.GetString(Show_Chest_Capture_Radius, string.Empty);
        }
        public static void saveSound_Effects(string value)
        {
            PlayerPrefs.SetString(Sound_Effects, value);
        }
        public static string getSound_Effects()
        {
            return PlayerPrefs.GetString(Sound_Effects, string.Empty);
        }
        public static void saveAR_MODE(string value)
        {
            PlayerPrefs.SetString(AR_MODE, value);
        }
        public static string getAR_MODE()
        {
            return PlayerPrefs.GetString(AR_MODE, string.Empty);
        }
        public static void saveNear_Chest_Pulse(string value)
        {
            PlayerPrefs.SetString(Near_Chest_Pulse, value);
        }
        public static string getNear_Chest_Pulse()
        {
            return PlayerPrefs.GetString(Near_Chest_Pulse, string.Empty);
        }
        /// <summary>
        /// Unlike its neighbours, this setting is an int that reads 0 when absent, so callers use
        /// the int pair rather than a string.
        /// </summary>
        public static void saveDoubled_Chest_Spark(int onOff)
        {
            PlayerPrefs.SetInt(Doubled_Chest_Spark, onOff);
        }
        public static int getDoubled_Chest_Spark()
        {
            return PlayerPrefs.GetInt(Doubled_Chest_Spark, 0);
        }
        public static void saveMap_Adjusts_With_Sunrise_Sunset(string value)
        {
            PlayerPrefs.SetString(Map_Adjusts_With_Sunrise_Sunset, value);
        }
        public static string getMap_Adjusts_With_Sunrise_Sunset()
        {
            return PlayerPrefs.GetString(Map_Adjusts_With_Sunrise_Sunset, string.Empty);
        }
        public static void saveColor_Blind_Mode(string value)
        {
            PlayerPrefs.SetString(Color_Blind_Mode, value);
        }
        public static string getColor_Blind_Mode()
        {
            return PlayerPrefs.GetString(Color_Blind_Mode, string.Empty);
        }
        public static void saveVision_Impaired_Mode(string value)
        {
            PlayerPrefs.SetString(Vision_Impaired_Mode, value);
        }
        public static string getVision_Impaired_Mode()
        {
            return PlayerPrefs.GetString(Vision_Impaired_Mode, string.Empty);
        }
        
        public static void saveShow_Local_Currency(string value)
        {
            PlayerPrefs.SetString(Show_Local_Currency, value);
        }
        public static string getShow_Local_Currency()
        {
            return PlayerPrefs.GetString(Show_Local_Currency, string.Empty);
        }
        public static void saveBonus_Chest_Notification(string value)
        {
            PlayerPrefs.SetString(Bonus_Chest_Notification, value);
        }
        public static string getBonus_Chest_Notification()
        {
            return PlayerPrefs.GetString(Bonus_Chest_Notification, string.Empty);
        }

        public static void saveNearby_Chest_Notification(string value)
        {
            PlayerPrefs.SetString(Nearby_Chest_Notification, value);
        }
        public static string getNearby_Chest_Notification()
        {
            return PlayerPrefs.GetString(Nearby_Chest_Notification, string.Empty);
        }

        public static void saveNearby_Boosted_Chest_Notification(string value)
        {
            PlayerPrefs.SetString(Nearby_Boosted_Chest_Notification, value);
        }
        public static string getNearby_Boosted_Chest_Notification()
        {
            return PlayerPrefs.GetString(Nearby_Boosted_Chest_Notification, string.Empty);
        }

        public static void saveChestsShown(string value)
        {
            PlayerPrefs.SetString(ChestsShown, value);
        }
        public static string getChestsShown()
        {
            return PlayerPrefs.GetString(ChestsShown, string.Empty);
        }

        public static void saveUrlBase(string value)
        {
            PlayerPrefs.SetString(UrlBase, value);
        }
        /// <summary>
        /// When no base URL was saved, the getter falls back to a built-in default address.
        /// </summary>
        public static string getUrlBase()
        {
            return PlayerPrefs.GetString(UrlBase, "https://api.treasure-hunt.example/");
        }

        /// <summary>
        /// Stored as a float, and 0 is returned when it was never saved.
        /// </summary>
        public static void saveRadiusBoosterAmount(float radiusBoosterAmount)
        {
            PlayerPrefs.SetFloat(KeyRadiusBoosters, radiusBoosterAmount);
        }

        public static float getRadiusBoosterAmount()
        {
            return PlayerPrefs.GetFloat(KeyRadiusBoosters, 0);
        }

        public static void saveRestartScene(string scene)
        {
            PlayerPrefs.SetString(RestartScene, scene);
        }

        /// <summary>
        /// No default is given, so an unset key returns an empty string from PlayerPrefs.
        /// </summary>
        public static string getRestartScene()
        {
            return PlayerPrefs.GetString(RestartScene);
        }

        /// <summary>
        /// The last tab scene is cleared at logout, but the restart scene is not.
        /// </summary>
        public static void saveLastMainNavBarScene(string scene)
        {
            PlayerPrefs.SetString(LastTabScene, scene);
        }

        public static string getLastMainNavBarScene()
        {
            return PlayerPrefs.GetString(LastTabScene);
        }

        public static void savePlayerSelectedFPS(int fps)
		{
            PlayerPrefs.SetInt(PlayerSelectedFPS, fps);
        }

        /// <summary>
        /// GetInt without a default yields 0 for an unsaved key, so 0 stands for no saved choice.
        /// </summary>
        public static int getPlayerSelectedFPS()
        {
            return PlayerPrefs.GetInt(PlayerSelectedFPS);
        }

        public static void SaveMapArPointAmount(int amount)
		{
            PlayerPrefs.SetInt(NumberOfARPoints, amount);
        }

        /// <summary>
        /// HasKey is used instead of a GetInt default so the fallback of 150 applies only when
        /// nothing was saved; a saved 0 is returned as 0.
        /// </summary>
        public static int GetPlayerSelectedNumberOfArPoints()
        {
            if (!PlayerPrefs.HasKey(NumberOfARPoints))
            {
                return 150;
            }

            return PlayerPrefs.GetInt(NumberOfARPoints);
        }

        public static void SaveShouldShowRadiusOnMap(bool shouldShow)
        {
            PlayerPrefsX.SetBool(ShouldShowRadiusOnMap, shouldShow);
        }

        /// <summary>
        /// An absent key means false here and for the experimental map, but true for chest boost,
        /// map animations and AR.
        /// </summary>
        public static bool GetShouldShowRadiusOnMap()
        {
            if (!PlayerPrefs.HasKey(ShouldShowRadiusOnMap))
            {
                return false;
            }

            return PlayerPrefsX.GetBool(ShouldShowRadiusOnMap);
        }

        public static void SaveShouldShowChestBoost(bool shouldShow)
        {
            PlayerPrefsX.SetBool(ShouldShowChestBoost, shouldShow);
        }

        public static bool GetShouldShowChestBoost()
        {
            if (!PlayerPrefs.HasKey(ShouldShowChestBoost))
            {
                return true;
            }

            return PlayerPrefsX.GetBool(ShouldShowChestBoost);
        }

        public static void SaveShouldAnimateMapModels(bool shouldShow)
        {
            PlayerPrefsX.SetBool(ShouldShowMapAnimations, shouldShow);
        }

        public static bool GetShouldAnimateMapModels()
        {
            if (!PlayerPrefs.HasKey(ShouldShowMapAnimations))
            {
                return true;
            }

            return PlayerPrefsX.GetBool(ShouldShowMapAnimations);
        }

        /// <summary>
        /// The enabled flag is stored under the key named ShouldDisableAR, and GetArEnabled returns
        /// it unchanged, so a stored true means AR is enabled.
        /// </summary>
        public static void SaveArEnabled(bool enabled)
        {
            PlayerPrefsX.SetBool(ShouldDisableAR, enabled);
        }

        public static bool GetArEnabled()
        {
            if (!PlayerPrefs.HasKey(ShouldDisableAR))
            {
                return true;
            }

            return PlayerPrefsX.GetBool(ShouldDisableAR);
        }

        public static void SaveEnableExperimentalMap(bool enabled)
        {
            PlayerPrefsX.SetBool(ShouldUseExperimentalMap, enabled);
        }

        public static bool GetEnableExperimentalMap()
        {
            if (!PlayerPrefs.HasKey(ShouldUseExperimentalMap))
            {
                return false;
            }

            return PlayerPrefsX.GetBool(ShouldUseExperimentalMap);
        }

        /// <summary>
        /// SavePostToDoNotShow and clearUserLoginData are the other users of this dismissed-posts
        /// key.
        /// </summary>
        public static string[] getHiddenPostList()
        {
            return PlayerPrefsX.GetStringArray(KeyDismissedUserPosts);
        }

        /// <summary>
        /// Adds an id only once, and a duplicate returns early without writing. For example, stored
        /// [a, b] plus c saves [a, b, c], while adding a again leaves the list unchanged.
        /// </summary>
        public static void SavePostToDoNotShow(string newPostId)
        {
            List<string> posts = getHiddenPostList().ToList();
            if (posts == null || posts.Count <= 0)
            {
                posts = new List<string>();
            }

            if (posts.Contains(newPostId))
            {
                return;
            }

            posts.Add(newPostId);
            // The whole array is rewritten for each new id, so the list grows by one entry per
            // distinct dismissed post and is emptied only by clearUserLoginData.
            PlayerPrefsX.SetStringArray(KeyDismissedUserPosts, posts.ToArray());
        }
    }
}
