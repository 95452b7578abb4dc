using System;
using System.Collections;
using System.Collections.Generic;
using Objects;
using Objects.stash;
using UnityEngine;
using UnityEngine.UI;
using BarcodeFormat = ZXing.BarcodeFormat;

namespace Utils
{
    /// <summary>
    /// Helpers shared by the screens, the string extensions, and the caches the API fills.
    /// </summary>
    public static class StaticMethodsSeek
    {
        public static List<InventoryItem> InventoryItems = new List<InventoryItem>();
        public static List<Follow> PeopleCurrentUserFollows = new List<Follow>();
        public static List<Follow> PeopleCurrentlyFollowingUser = new List<Follow>();
        public static BRIVIRAGroup CurrentJoinedGroup;
        public static BRIVIRAGroupPage BRIVIRAGroupPageCache;
        /// <summary>
        /// The user whose profile the profile screen shows; null for the signed-in user.
        /// </summary>
        public static MinimalUser UserForProfile;

        public static bool ThisStringIsNullOrWhiteSpace(this string s)
        {
            return string.IsNullOrWhiteSpace(s);
        }

        /// <summary>
        /// Cuts s into pieces of partLength characters; the last piece holds the rest.
        /// </summary>
        public static IEnumerable<string> SplitInParts(this string s, int partLength)
        {
            for (int i = 0; i < s.Length; i += partLength)
            {
                yield return s.Substring(i, Math.Min(partLength, s.Length - i));
            }
        }

        public static bool IsValidEmail(this string s)
        {
            return default;
        }

        public static bool IsValidEmailWithMessage(MonoBehaviour caller, string email)
        {
            return default;
        }

        public static void SLog(object caller, string message)
        {
        }

        public static IEnumerator RunIEnumeratorWithCheck(IEnumerator routine, BoolWrapper checker)
        {
            yield break;
        }

        public static IEnumerator LoadImageFromUrl(Image LoadedImage, string url, bool isPostImage = false,
            float canvasWidth = -1, bool isIcon = false, bool preserveAspect = false)
        {
            yield break;
        }

        public static IEnumerator SetImageFromURL(string url, Image image)
        {
            yield break;
        }

        public static void LoadImgFromTexture(Image image, Texture2D texture)
        {
        }

        public static void LoadSprite(Image image, Sprite sprite)
        {
        }

        public static T LoadJsonResource<T>(string path)
        {
            return default;
        }

        public static void ClearListObjects(GameObject parent)
        {
        }

        public static void SetToggleNoValueChangeEvent(Toggle toggle, bool value)
        {
        }

        public static string GetUrlExtension(string url)
        {
            return default;
        }

        public static void GoToUserProfile(MinimalUser user)
        {
        }

        public static IEnumerator OnImage(UM_ImagePickResult result, BoolWrapper success, Media media)
        {
            yield break;
        }

        public static Texture2D GenerateBarcode(string text, BarcodeFormat format, int width, int height)
        {
            return default;
        }

        public static void SharePost(string userId, string title, string text, string mediaUrl,
            string mediaContentType, string arLink, string latitude, string longitude, bool isPublic)
        {
        }
    }
}
