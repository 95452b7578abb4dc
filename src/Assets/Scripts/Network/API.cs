/*
 * Wraps the game server's routes as coroutines that callers yield on. Each public method builds a
 * route and a body, then hands them to Send together with a callback. The callback writes the
 * parsed answer into objects the caller passed in or into StaticMethodsSeek's shared caches: lists
 * are cleared and refilled, and objects are populated in place. Outcomes come back through those
 * objects and the optional BoolWrapper. Send attaches the token that the sign-in and sign-up calls
 * store through PlayerPrefsSeek, so one of those must finish before calls that act for a signed-in
 * user. On a failure the callback is skipped and a dialog appears unless the caller turned it off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using CustomUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Objects;
using Objects.feed;
using Objects.stash;
using Seek.Telemetry;
using UnityEngine.Networking;
using Utils;

namespace Assets.Scripts.Network
{
    /// <summary>
    /// The game server's calls. Each sends one request to PlayerPrefsSeek.getUrlBase() + route with the
    /// stored token, fills the objects its caller passed in, and reports through them. A refusal is
    /// shown in a dialog with the server's message, since the callers stop silently on failure.
    /// </summary>
    public static class API
    {
        /// <summary>
        /// When populating, Ignore leaves a member as it was if the JSON holds null for it. Replace
        /// swaps out nested objects and lists instead of adding to them, so populating twice does
        /// not make a list member grow.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        // ----- account -----

        public static IEnumerator LoginUser(AuthInfo authInfo, string username, string password)
        {
            // The form's username is sent as the email field; the outcome is read from
            // authInfo.errorOccured.
            yield return SignIn(authInfo, "auth/login/", new { email = username, password });
        }

        /// <summary>The server may answer requiresEmail or requiresUsername; the next call then sends them.</summary>
        public static IEnumerator FacebookLoginForUser(AuthInfo authInfo, string token, string email, string username = null)
        {
            // username defaults to null, and the body is serialized without settings, so all three
            // keys are always sent, null or not.
            yield return SignIn(authInfo, "auth/facebook/", new { token, email, username });
        }

        public static IEnumerator SignUp(UserJson userJson, string email, string password, string username)
        {
            // This is cleared first because the callback runs only on success, so an empty json
            // afterwards means the sign-up failed.
            userJson.json = string.Empty;
            yield return Send("POST", "auth/signup/", new { email, password, username }, answer =>
            {
                var session = JObject.Parse(answer);
                // Storing the token signs the new user in, since every later Send attaches it.
                PlayerPrefsSeek.saveAuthorizationToken((string)session["token"]);
                userJson.id = (string)session["id"];
                // The user object is kept as compact JSON text, the same form GetUser leaves in
                // json.
                userJson.json = session["user"].ToString(Formatting.None);
            });
        }

        public static IEnumerator RequestPasswordReset(string email)
        {
            // There is no callback or BoolWrapper, so the caller learns of a failure only from the
            // dialog that Send shows.
            yield return Send("POST", "auth/password-reset/", new { email }, null);
        }

        /// <summary>Fills userJson.json with the user whose id it holds (the signed-in user without one), else leaves it empty.</summary>
        public static IEnumerator GetUser(UserJson userJson)
        {
            userJson.json = string.Empty;
            // Without an id the route is users/me/. An id is escaped, so "a b" gives users/a%20b/.
            var id = string.IsNullOrEmpty(userJson.id) ? "me" : Uri.EscapeDataString(userJson.id);
            yield return Send("GET", "users/" + id + "/", null, answer => userJson.json = answer);
        }

        public static IEnumerator GetUserById(UserJson userJson)
        {
            // This uses the same route as GetUser, and the id held in userJson chooses the user.
            yield return GetUser(userJson);
        }

        /// <summary>
        /// Sends the fields that are not null (url is the profile image, banner_image_url the banner);
        /// with none given, sends the current user's fields.
        /// </summary>
        public static IEnumerator SaveUserProfileData(BoolWrapper success = null, string name = null, string nickname = null,
            string birthdate = null, string gender = null, string bio = null, string cash_out_email = null,
            string mailing_line_1 = null, string mailing_line_2 = null, string mailing_city = null,
            string mailing_province = null, string mailing_postal_code = null, string url = null, string banner_image_url = null)
        {
            // Only null arguments are dropped, so an empty string is still sent. url and
            // banner_image_url go out as profile_image and banner_image.
            var fields = new Dictionary<string, string>
            {
                ["name"] = name, ["nickname"] = nickname, ["birthdate"] = birthdate, ["gender"] = gender, ["bio"] = bio,
                ["cash_out_email"] = cash_out_email, ["mailing_line_1"] = mailing_line_1, ["mailing_line_2"] = mailing_line_2,
                ["mailing_city"] = mailing_city, ["mailing_province"] = mailing_province,
                ["mailing_postal_code"] = mailing_postal_code, ["profile_image"] = url, ["banner_image"] = banner_image_url
            }.Where(field => field.Value != null).ToDictionary(field => field.Key, field => field.Value);
            // When no field is given, the whole in-memory current user is serialized as the PATCH
            // body.
            object body = fields.Count > 0 ? fields : CurrentUser.GetUser();
            yield return Send("PATCH", "users/me/", body, null, success);
        }

        public static IEnumerator GetAllInterests(List<Interest> interests)
        {
            yield return Send("GET", "interests/", null, answer => Fill(interests, answer));
        }

        public static IEnumerator SaveUserInterestData()
        {
            // The anonymous object serializes to an interests key taken from the in-memory user,
            // so edits must be made there before this call.
            yield return Send("PUT", "users/me/interests/", new { CurrentUser.GetUser().interests }, null);
        }

        // ----- follows and blocks -----

        /// <summary>Fills StaticMethodsSeek.PeopleCurrentUserFollows with the follows the signed-in user made.</summary>
        public static IEnumerator FetchFollows(bool mForceRefresh, bool mFetchPeople, object latLonQuad)
        {
            // The shared follow list is cleared and refilled in place, so code holding that list
            // sees the new contents.
            yield return Send("GET", "follows/", null, answer => Fill(StaticMethodsSeek.PeopleCurrentUserFollows, answer));
        }

        /// <summary>Fills StaticMethodsSeek.PeopleCurrentlyFollowingUser with the follows that target the signed-in user.</summary>
        public static IEnumerator GetUnresolvedFollows(bool mForceRefresh, bool mFetchPeople, object latLonQuad)
        {
            yield return Send("GET", "follows/followers/", null, answer => Fill(StaticMethodsSeek.PeopleCurrentlyFollowingUser, answer));
        }

        public static IEnumerator AddFollow(string userId)
        {
            yield return Send("POST", "follows/", new { target = userId }, null);
        }

        public static IEnumerator DeleteFollow(string followId)
        {
            // The ?? "" stops Uri.EscapeDataString from throwing on a null id; a null id then
            // gives the route follows//.
            yield return Send("DELETE", "follows/" + Uri.EscapeDataString(followId ?? "") + "/", null, null);
        }

        public static IEnumerator AddBlock(string userId, BoolWrapper success)
        {
            // With showError false no dialog appears, and the caller must read success.
            yield return Send("POST", "blocks/", new { blocked_user = userId }, null, success, showError: false);
        }

        public static IEnumerator UnBlock(string blockId, BoolWrapper success)
        {
            yield return Send("DELETE", "blocks/" + Uri.EscapeDataString(blockId ?? "") + "/", null, null, success);
        }

        // ----- feed -----

        /// <summary>Fills posts with the feed, or with one user's posts when userId is given.</summary>
        public static IEnumerator FetchPosts(List<Post> posts, string userId = null, BoolWrapper success = null)
        {
            // For example, userId u1 gives posts/?user=u1, while a null or empty userId gives
            // posts/.
            var query = string.IsNullOrEmpty(userId) ? string.Empty : "?user=" + Uri.EscapeDataString(userId);
            yield return Send("GET", "posts/" + query, null, answer => Fill(posts, answer), success);
        }

        public static IEnumerator CreatePost(BoolWrapper success, string text, string mediaUrl, string mediaContentType, string arLink = null)
        {
            var body = new { text, media_url = mediaUrl, media_content_type = mediaContentType, ar_link = arLink };
            yield return Send("POST", "posts/", body, null, success);
        }

        public static IEnumerator DeletePost(BoolWrapper success, string postId)
        {
            yield return Send("DELETE", "posts/" + Uri.EscapeDataString(postId ?? "") + "/", null, null, success);
        }

        /// <summary>Uploads an encoded image; media.url becomes the address the server serves it at.</summary>
        public static IEnumerator UploadImage(Media media, byte[] image, BoolWrapper success)
        {
            // A byte[] body is sent raw as image/png by Send, and the answer's keys are populated
            // onto media.
            yield return Send("POST", "media/", image, answer => JsonConvert.PopulateObject(answer, media, JsonSettings), success);
        }

        // ----- stash -----

        /// <summary>Fills StaticMethodsSeek.InventoryItems, and items when given.</summary>
        public static IEnumerator FetchUsersInventory(List<InventoryItem> items, BoolWrapper success = null,
            bool showApiLoadingIndicator = true, bool forceRefresh = false, bool updateCache = false)
        {
            yield return Send("GET", "inventory/", null, answer =>
            {
                // The shared cache is always refilled. Fill parses the answer again for items, so
                // the two lists hold separate objects.
                Fill(StaticMethodsSeek.InventoryItems, answer);
                if (items != null) Fill(items, answer);
            }, success, showApiLoadingIndicator);
        }

        /// <summary>Removes every unit of the loot type.</summary>
        public static IEnumerator DeleteInventoryItems(string internalName)
        {
            yield return Send("DELETE", "inventory/" + Uri.EscapeDataString(internalName ?? "") + "/", null, null);
        }

        public static IEnumerator AssembleFragmentGroup(BoolWrapper success, string groupId)
        {
            var route = "fragment-groups/" + Uri.EscapeDataString(groupId ?? "") + "/assemble/";
            // An empty anonymous object still goes out as {} with a JSON Content-Type, whereas a
            // null body sends nothing.
            yield return Send("POST", route, new { }, null, success, showError: false);
        }

        /// <summary>Redeems one unit; prizes receives what a satchel held.</summary>
        public static IEnumerator PostRedeemOffer(List<InventoryItem> prizes, string internalName, string code, BoolWrapper success = null)
        {
            // Fill replaces the contents of prizes, so the list holds only what this redemption
            // returned.
            yield return Send("POST", "inventory/redeem/", new { internal_name = internalName, code }, answer => Fill(prizes, answer), success);
        }

        /// <summary>amount is in dollars, as the user typed it.</summary>
        public static IEnumerator MakeCashoutRequest(BoolWrapper success, string amount)
        {
            yield return Send("POST", "cashouts/", new { amount }, null, success);
        }

        // ----- shop -----

        public static IEnumerator FetchMarket(List<ShopMarket> markets, BoolWrapper success, bool showApiLoadingIndicator)
        {
            // The last argument turns off the error dialog, so a failure shows only through
            // success.
            yield return Send("GET", "market/", null, answer => Fill(markets, answer), success, showApiLoadingIndicator, false);
        }

        public static IEnumerator PostMarketPurchase(BoolWrapper success, int offerId, string code, string receipt)
        {
            yield return Send("POST", "market/purchase/", new { offer_id = offerId }, null, success);
        }

        // ----- groups -----

        /// <summary>Fills StaticMethodsSeek.BRIVIRAGroupPageCache with the first page and CurrentJoinedGroup with the joined group on it.</summary>
        public static IEnumerator FetchGroups()
        {
            yield return Send("GET", "groups/", null, answer =>
            {
                // The cached page is replaced with a new object, not populated.
                StaticMethodsSeek.BRIVIRAGroupPageCache = JsonConvert.DeserializeObject<BRIVIRAGroupPage>(answer, JsonSettings);
                // This stays null when no group on this first page is joined, even if a later page
                // holds the joined group.
                StaticMethodsSeek.CurrentJoinedGroup = StaticMethodsSeek.BRIVIRAGroupPageCache.results.FirstOrDefault(group => group.joined);
            });
        }

        public static IEnumerator FetchNextGroups(string url, BRIVIRAGroupPage page, BoolWrapper success)
        {
            // url is the page's own next link; it starts with http, so Send uses it as it is. With
            // Replace, populating swaps the page's results instead of appending to them.
            yield return Send("GET", url, null, answer => JsonConvert.PopulateObject(answer, page, JsonSettings), success);
        }

        public static IEnumerator SearchForGroups(BRIVIRAGroupPage page, string searchString, BoolWrapper success)
        {
            // A null or empty search gives groups/?search= with nothing after it.
            var route = "groups/?search=" + Uri.EscapeDataString(searchString ?? "");
            yield return Send("GET", route, null, answer => JsonConvert.PopulateObject(answer, page, JsonSettings), success);
        }

        public static IEnumerator JoinGroup(BRIVIRAGroup group, BoolWrapper success)
        {
            yield return Send("POST", "groups/" + Uri.EscapeDataString(group.id) + "/join/", new { }, null, success);
        }

        public static IEnumerator LeaveGroup(BRIVIRAGroup group, BoolWrapper success)
        {
            yield return Send("POST", "groups/" + Uri.EscapeDataString(group.id) + "/leave/", new { }, null, success);
        }

        // ----- stats and competitions -----

        public static IEnumerator FetchUserStats(PersonalDataRootObject personalData, string userId, bool showApiLoadingIndicator)
        {
            // A null userId falls back to me, as in users/me/stats/. The answer is parsed into a
            // fresh object, which is handed to CopyFrom on the caller's instance.
            yield return Send("GET", "users/" + Uri.EscapeDataString(userId ?? "me") + "/stats/", null,
                answer => personalData.CopyFrom(JsonConvert.DeserializeObject<PersonalDataRootObject>(answer, JsonSettings)),
                null, showApiLoadingIndicator);
        }

        public static IEnumerator FetchGlobalStats(GlobalStatsRootObject globalStats, bool showApiLoadingIndicator)
        {
            yield return Send("GET", "stats/global/", null,
                answer => globalStats.CopyFrom(JsonConvert.DeserializeObject<GlobalStatsRootObject>(answer, JsonSettings)),
                null, showApiLoadingIndicator);
        }

        public static IEnumerator FetchCompetitions(List<Competition> competitions, Location location, bool showApiLoadingIndicator)
        {
            // Near adds the location as a query string, and a null location asks without one.
            yield return Send("GET", "competitions/" + Near(location), null, answer => Fill(competitions, answer), null,
                showApiLoadingIndicator);
        }

        // ----- map -----

        public static IEnumerator FetchArPoints(List<ArPoint> arPoints, Location latlng, bool showApiLoadingIndicator)
        {
            yield return Send("GET", "arpoints/" + Near(latlng), null, answer => Fill(arPoints, answer), null, showApiLoadingIndicator);
        }

        public static IEnumerator fetchArPointContents(List<LootType> contents, string arPointId, Location latlng)
        {
            // The query comes after the path, as in arpoints/{id}/contents/?lat=…&lon=….
            var route = "arpoints/" + Uri.EscapeDataString(arPointId ?? "") + "/contents/" + Near(latlng);
            yield return Send("GET", route, null, answer => Fill(contents, answer));
        }

        /// <summary>arPoint.boost_expires takes the server's answer.</summary>
        public static IEnumerator BoostARPoint(BoolWrapper success, ArPoint arPoint)
        {
            var route = "arpoints/" + Uri.EscapeDataString(arPoint.id ?? "") + "/boost/";
            // The answer's keys are written onto the caller's arPoint, so boost_expires changes
            // there; keys sent as null leave their fields untouched.
            yield return Send("POST", route, new { }, answer => JsonConvert.PopulateObject(answer, arPoint, JsonSettings), success);
        }

        /// <summary>Opens the point; loot receives what it held, now in the inventory.</summary>
        public static IEnumerator OpenArPointWithId(List<InventoryItem> loot, ArPoint arPoint, string code, double latitude, double longitude)
        {
            var route = "arpoints/" + Uri.EscapeDataString(arPoint.id ?? "") + "/open/";
            // code, latitude and longitude are sent in the JSON body, the coordinates as numbers.
            yield return Send("POST", route, new { code, latitude, longitude }, answer => Fill(loot, answer));
        }

        // ----- notifications -----

        public static IEnumerator PostDeviceRegistrationForNotifications(string registrationId, BoolWrapper success, bool showApiLoadingIndicator)
        {
            // The indicator shows when asked, but a failure never opens a dialog; only success
            // reports it.
            yield return Send("POST", "devices/", new { registration_id = registrationId }, null, success, showApiLoadingIndicator, false);
        }

        // ----- the one request helper -----

        private static IEnumerator SignIn(AuthInfo authInfo, string route, object body)
        {
            // This starts as a failure because network and HTTP errors skip the callback, which
            // leaves it true.
            authInfo.errorOccured = true;
            yield return Send("POST", route, body, answer =>
            {
                var session = JObject.Parse(answer);
                // The whole answer fills authInfo first, so any flags the server sends reach it
                // even when no token arrives.
                JsonConvert.PopulateObject(answer, authInfo, JsonSettings);
                var token = (string)session["token"];
                // A missing, null or empty token counts as a failure, and only a non-empty token
                // is stored.
                authInfo.errorOccured = string.IsNullOrEmpty(token);
                if (!authInfo.errorOccured) PlayerPrefsSeek.saveAuthorizationToken(token);
            });
        }

        /// <summary>
        /// InvariantCulture keeps a dot as the decimal mark, so 45.5 and -73.6 give
        /// ?lat=45.5&amp;lon=-73.6 under any locale.
        /// </summary>
        private static string Near(Location location) => location == null ? string.Empty
            : "?lat=" + location.latitude.ToString(CultureInfo.InvariantCulture) + "&lon=" + location.longitude.ToString(CultureInfo.InvariantCulture);

        private static void Fill<T>(List<T> list, string answer)
        {
            // Parsing comes before Clear, so a JsonException leaves the list as it was, and Send
            // turns it into the unreadable-answer failure.
            var parsed = JsonConvert.DeserializeObject<List<T>>(answer, JsonSettings);
            // The caller's list object is kept and refilled, so references held elsewhere see the
            // new items.
            list.Clear();
            list.AddRange(parsed);
        }

        /// <summary>
        /// Sends body (an object as JSON, or bytes as an image) to route, relative to the URL base unless it
        /// is a full URL, hands a successful answer to onAnswer and sets success. Shows the loading indicator
        /// meanwhile when asked, and a failure's message in a dialog unless showError is false.
        /// </summary>
        private static IEnumerator Send(string method, string route, object body, Action<string> onAnswer,
            BoolWrapper success = null, bool showLoadingIndicator = false, bool showError = true)
        {
            // This is reset first, so the flag reads false until the outcome is known.
            if (success != null) success.WasSuccessful = false;
            // A route starting with http is used as given. Otherwise trailing slashes are trimmed
            // from the base and one slash is added, so a base ending in api/ and the route posts/
            // join as api/posts/.
            var url = route.StartsWith("http") ? route : PlayerPrefsSeek.getUrlBase().TrimEnd('/') + "/" + route;
            // Buffering the download lets the answer be read as text below, error responses
            // included.
            var request = new UnityWebRequest(url, method) { downloadHandler = new DownloadHandlerBuffer() };
            if (body != null)
            {
                // A byte[] is sent raw as image/png. Any other object becomes JSON, with nulls
                // written, because no settings are passed to SerializeObject here.
                var image = body as byte[];
                request.uploadHandler = new UploadHandlerRaw(image ?? Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)));
                request.SetRequestHeader("Content-Type", image != null ? "image/png" : "application/json");
            }
            var token = PlayerPrefsSeek.getAuthorizationToken();
            // With no stored token, as before sign-in, no Authorization header is sent.
            if (!string.IsNullOrEmpty(token)) request.SetRequestHeader("Authorization", "Token " + token);

            // The indicator covers only the wait for the response.
            if (showLoadingIndicator) LoadingIndicator.Show();
            yield return request.SendWebRequest();
            if (showLoadingIndicator) LoadingIndicator.Dismiss();

            var answer = request.downloadHandler.text;
            // A network error takes precedence over an HTTP error.
            var failure = request.isNetworkError ? "Could not reach the server. Please check your connection and try again." : null;
            if (failure == null && request.isHttpError)
            {
                // An HTTP error uses the server's message field when it has one, else a generic
                // text with the status code, such as "(404)".
                failure = MessageOf(answer) ?? "The server could not complete the request (" + request.responseCode + ").";
            }
            if (failure == null)
            {
                try
                {
                    // The callback runs only when there is no failure. Only JsonException is
                    // turned into a failure here; other exceptions leave the coroutine.
                    onAnswer?.Invoke(answer);
                }
                catch (JsonException)
                {
                    failure = "The server's answer could not be read.";
                }
            }
            request.Dispose();
            // This is set after the callback, so true means the caller's objects were already
            // filled.
            if (success != null) success.WasSuccessful = failure == null;
            if (failure != null && showError)
            {
                // The dialog runs inside this coroutine, so the caller resumes after it.
                yield return Dialog.Show(null, "Oops!", failure, showButtonTwo: false);
            }
        }

        private static string MessageOf(string answer)
        {
            try
            {
                // An answer that is not a JSON object throws a JsonException and gives null; a
                // missing message key also gives null.
                return (string)JObject.Parse(answer)["message"];
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
