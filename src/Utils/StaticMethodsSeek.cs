using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Assets.Scripts.Network;
using CustomUI;
using Newtonsoft.Json;
using Objects;
using Objects.stash;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using ZXing;
using ZXing.Common;
using Object = UnityEngine.Object;

namespace Utils
{
    /// <summary>
    /// Helpers shared by the screens, the string extensions, and the caches the API fills.
    /// </summary>
    public static class StaticMethodsSeek
    {
        private const string ProfileScene = "ProfileScene";
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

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
            return s != null && EmailPattern.IsMatch(s);
        }

        /// <summary>
        /// Checks the address, and when it is refused shows why in a dialog started on caller.
        /// </summary>
        public static bool IsValidEmailWithMessage(MonoBehaviour caller, string email)
        {
            if (email.IsValidEmail())
            {
                return true;
            }
            var message = email.ThisStringIsNullOrWhiteSpace()
                ? "Please enter your email."
                : "\"" + email + "\" is not a valid email. Please enter a valid email.";
            caller.StartCoroutine(Dialog.Show(null, "Invalid Email", message, showButtonTwo: false));
            return false;
        }

        public static void SLog(object caller, string message)
        {
            Debug.Log((caller == null ? "Seek" : caller.GetType().Name) + ": " + message);
        }

        /// <summary>
        /// Runs routine unless the one started with the same checker is still running; WasSuccessful
        /// tells whether the last run reached its end.
        /// </summary>
        public static IEnumerator RunIEnumeratorWithCheck(IEnumerator routine, BoolWrapper checker)
        {
            if (checker.AlreadyRunning)
            {
                yield break;
            }
            checker.AlreadyRunning = true;
            checker.WasSuccessful = false;
            yield return routine;
            checker.WasSuccessful = true;
            checker.AlreadyRunning = false;
        }

        /// <summary>
        /// Downloads the picture at url into the image's sprite; when the download fails the image keeps
        /// what it showed. A post image takes canvasWidth as its width and the picture's aspect.
        /// </summary>
        public static IEnumerator LoadImageFromUrl(Image LoadedImage, string url, bool isPostImage = false,
            float canvasWidth = -1, bool isIcon = false, bool preserveAspect = false)
        {
            if (LoadedImage == null || url.ThisStringIsNullOrWhiteSpace())
            {
                yield break;
            }
            using (var request = UnityWebRequestTexture.GetTexture(url))
            {
                yield return request.SendWebRequest();
                var texture = request.isNetworkError || request.isHttpError ? null : DownloadHandlerTexture.GetContent(request);
                if (texture == null || LoadedImage == null)
                {
                    Debug.Log("Could not load the image at " + url + ": " + request.error);
                    yield break;
                }
                LoadImgFromTexture(LoadedImage, texture);
                if (preserveAspect)
                {
                    LoadedImage.preserveAspect = true;
                }
                if (isPostImage && canvasWidth > 0)
                {
                    LoadedImage.rectTransform.sizeDelta = new Vector2(canvasWidth, canvasWidth * texture.height / texture.width);
                }
            }
        }

        public static IEnumerator SetImageFromURL(string url, Image image)
        {
            return LoadImageFromUrl(image, url);
        }

        public static void LoadImgFromTexture(Image image, Texture2D texture)
        {
            LoadSprite(image, Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)));
        }

        public static void LoadSprite(Image image, Sprite sprite)
        {
            image.sprite = sprite;
        }

        /// <summary>
        /// Parses the JSON TextAsset at path in Resources (an object or an array); default when missing.
        /// </summary>
        public static T LoadJsonResource<T>(string path)
        {
            var asset = Resources.Load<TextAsset>(path);
            return asset == null ? default : JsonConvert.DeserializeObject<T>(asset.text);
        }

        public static void ClearListObjects(GameObject parent)
        {
            foreach (Transform child in parent.transform)
            {
                Object.Destroy(child.gameObject);
            }
        }

        public static void SetToggleNoValueChangeEvent(Toggle toggle, bool value)
        {
            toggle.SetIsOnWithoutNotify(value);
        }

        /// <summary>
        /// The extension of the url's path, with its dot (".gif"), or empty.
        /// </summary>
        public static string GetUrlExtension(string url)
        {
            return url == null ? string.Empty : Path.GetExtension(url.Split('?', '#')[0]);
        }

        public static void GoToUserProfile(MinimalUser user)
        {
            UserForProfile = user;
            NavigationBar.GetInstance().LoadSceneAsync(ProfileScene);
        }

        /// <summary>
        /// Uploads the picked image as PNG; media.url becomes its address. Ends the loading indicator that
        /// the pickers show.
        /// </summary>
        public static IEnumerator OnImage(UM_ImagePickResult result, BoolWrapper success, Media media)
        {
            yield return API.UploadImage(media, result.image.EncodeToPNG(), success);
            LoadingIndicator.Dismiss();
        }

        public static Texture2D GenerateBarcode(string text, BarcodeFormat format, int width, int height)
        {
            var writer = new BarcodeWriterPixelData
            {
                Format = format,
                Options = new EncodingOptions { Width = width, Height = height }
            };
            var pixelData = writer.Write(text);
            var pixels = new Color32[pixelData.Width * pixelData.Height];
            for (var y = 0; y < pixelData.Height; y++)
            {
                for (var x = 0; x < pixelData.Width; x++)
                {
                    // The writer's rows run top down in BGRA; a texture's rows run bottom up.
                    var i = (y * pixelData.Width + x) * 4;
                    pixels[(pixelData.Height - 1 - y) * pixelData.Width + x] = new Color32(pixelData.Pixels[i + 2],
                        pixelData.Pixels[i + 1], pixelData.Pixels[i], pixelData.Pixels[i + 3]);
                }
            }
            var texture = new Texture2D(pixelData.Width, pixelData.Height);
            texture.SetPixels32(pixels);
            texture.Apply();
            return texture;
        }

        /// <summary>
        /// Posts text and media to the feed, on the navigation bar so it outlives the current scene.
        /// </summary>
        public static void SharePost(string userId, string title, string text, string mediaUrl,
            string mediaContentType, string arLink, string latitude, string longitude, bool isPublic)
        {
            NavigationBar.GetInstance().StartCoroutine(API.CreatePost(new BoolWrapper(), text, mediaUrl, mediaContentType, arLink));
        }
    }
}
