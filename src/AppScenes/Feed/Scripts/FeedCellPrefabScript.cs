/*
 * Fills one feed post cell from a Post and wires its buttons. SetupRow picks which media child to
 * show from media_content_type, then fills the user name, text, profile picture, reaction count
 * and the viewer's own reaction toggle, and finally reparents the cell under the given parent. The
 * more button opens PresentPostOptions, which offers delete for the poster or a manager, report
 * for anyone else, and a block action. A successful delete destroys the cell, and a block
 * refreshes the whole feed through the parent's FeedScript. The dismiss button destroys the cell
 * and passes the post id to PlayerPrefsSeek.
 */
using System.Collections;
using Assets.Scripts.Network;
using CustomUI;
using Objects.feed;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace AppScenes.Feed.Scripts
{
    public class FeedCellPrefabScript : MonoBehaviour
    {
        public GameObject moreButton;
        public GameObject usernameDisplay;
        public GameObject subtitleDisplay;
        public GameObject textDisplay;
        public GameObject gifPlayer;
        public GameObject imageDisplay;
        public GameObject image;
        public GameObject audioPlayer;
        public GameObject youtubeVideoPlayer;
        public GameObject arButton;
        public GameObject stickyHeaderDismiss;
        public Button dismissStickyPost;


        /// <summary>
        /// Set by SetupRow and read by SharePost and BlockUserOfCurrentPost. SharePost returns
        /// early while it is still null.
        /// </summary>
        private Post _currentPost;

        /// <summary>
        /// One wrapper per cell, created in Awake, is handed to RunIEnumeratorWithCheck on every
        /// block request from this cell.
        /// </summary>
        private BoolWrapper _alreadyRunningChecker;

        /// <summary>
        /// Holds the same post as _currentPost and is read only by the dismiss handler, which skips
        /// the save while it is null.
        /// </summary>
        private Post reference;

        private void Awake()
        {
            _alreadyRunningChecker = new BoolWrapper();
        }

        private void DismissStickyPost()
        {
            // Destroy is deferred to the end of the frame, so the save on the next line still
            // runs.
            Destroy(gameObject);
            if (reference != null) PlayerPrefsSeek.SavePostToDoNotShow(reference.id);
        }

        public void SharePost()
        {
            if (_currentPost == null) return;
            // The id sent is the current user's, not the poster's. The empty strings and true are
            // passed as they stand.
            StaticMethodsSeek.SharePost(CurrentUser.GetUser().id, string.Empty, _currentPost.text, _currentPost.media_url,
                _currentPost.media_content_type, _currentPost.ar_link, string.Empty, string.Empty, true);
        }

        public void SetupRow(Post currentPost, GameObject newItem, float canvasWidth, GameObject parent)
        {
            _currentPost = currentPost;
            string mediaUrl = currentPost.media_url;
            var user = currentPost.user;

            // Only switches the sticky header on. For a non-sticky post it keeps whatever state
            // the prefab gives it.
            if (currentPost.is_sticky) stickyHeaderDismiss.SetActive(true);
            reference = currentPost;
            // The dismiss listener is added whether or not the post is sticky.
            dismissStickyPost.onClick.AddListener(DismissStickyPost);

            // The fallback icon is used only when profile_image is null. An empty or blank string
            // is kept and is later skipped by the whitespace check, so no picture loads.
            var profileImage =
                user.profile_image ??
                "https://cdn2.iconfinder.com/data/icons/avatar-2/512/Fred_man-128.png";


            // User Actions
            moreButton.GetComponent<Button>()
                .onClick.AddListener(() => { PostOptionsClicked(currentPost, newItem); });


            // Media Data
            switch (currentPost.media_content_type)
            {
                // The image case splits on the URL extension. ".gif" goes to the GifRun player,
                // and anything else, including ".GIF" because Equals is case-sensitive, loads into
                // the plain Image sized to canvasWidth.
                case "image":
                    // This is a GIF
                    if (StaticMethodsSeek.GetUrlExtension(mediaUrl).Equals(".gif"))
                    {
                        // Each media branch turns off the other panels before enabling its own, so
                        // the cell shows one kind of media.
                        imageDisplay.SetActive(false);
                        audioPlayer.SetActive(false);
                        arButton.SetActive(false);
                        youtubeVideoPlayer.SetActive(false);
                        gifPlayer.SetActive(true);
                        var gifRun = gifPlayer.GetComponentInChildren<GifRun>();
                        gifRun.SetGifUrl(mediaUrl);
                    }
                    // This is a normal Image
                    else
                    {
                        gifPlayer.SetActive(false);
                        audioPlayer.SetActive(false);
                        youtubeVideoPlayer.SetActive(false);
                        arButton.SetActive(false);
                        imageDisplay.SetActive(true);
                        var imageContainer = image.GetComponent<Image>();
                        // The load runs as a coroutine on this cell, so it stops if the cell is
                        // destroyed first.
                        StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(imageContainer, mediaUrl, true, canvasWidth,
                            false));
                    }

                    break;
                case "video":
                    imageDisplay.SetActive(false);
                    gifPlayer.SetActive(false);
                    audioPlayer.SetActive(false);
                    arButton.SetActive(false);
                    youtubeVideoPlayer.SetActive(true);
                    var thumbnail = youtubeVideoPlayer.GetComponent<VideoThumbnail>();
                    // Strips the YouTube watch-page prefix so only the video id is passed on. URLs
                    // in any other form pass through unchanged.
                    thumbnail.SetVideoUrl(currentPost.media_url.Replace("https://www.youtube.com/watch?v=", string.Empty));
                    break;
                // AR posts show both the preview image and the AR button.
                case "ar":
                    youtubeVideoPlayer.SetActive(false);
                    gifPlayer.SetActive(false);
                    audioPlayer.SetActive(false);
                    imageDisplay.SetActive(true);
                    arButton.SetActive(true);
                    // The AR preview goes into the first child of imageDisplay, not into the image
                    // field that plain images use.
                    var arImageContainer = imageDisplay.transform.GetChild(0).GetComponent<Image>();
                    StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(arImageContainer, mediaUrl, true, canvasWidth,
                        false));

                    // set up the AR launch button
                    ARLauncher launcher = newItem.GetComponent<ARLauncher>();
                    // The ARLauncher is looked up on newItem. If none is found, the AR button is
                    // shown without a name being set.
                    if (launcher != null)
                    {
                        launcher.ArButton = arButton.transform.Find("Button").gameObject;
                        launcher.ArName = currentPost.ar_link;
                        // A null or empty ar_link falls back to a fixed default scene name, with a
                        // warning.
                        if (string.IsNullOrEmpty(launcher.ArName))
                        {
                            Debug.LogWarning("SetupRow: No ar_link defined, deafulting to SpaceBattle.");
                            launcher.ArName = "SpaceBattle";
                        }
                    }
                    break;
                case "audio":
                    imageDisplay.SetActive(false);
                    gifPlayer.SetActive(false);
                    youtubeVideoPlayer.SetActive(false);
                    arButton.SetActive(false);
                    audioPlayer.SetActive(true);
                    var audioUrlText =
                        audioPlayer.GetComponentInChildren<Text>();
                    audioUrlText.text = currentPost.media_url;
                    break;
                // Weblink posts change no media panel, so each keeps the prefab's state.
                case "weblink":
                    break;
                // Any other content type, including null, hides every media panel.
                default: // NO MEDIA
                    imageDisplay.SetActive(false);
                    gifPlayer.SetActive(false);
                    audioPlayer.SetActive(false);
                    youtubeVideoPlayer.SetActive(false);
                    arButton.SetActive(false);
                    break;
            }

            // User Data
            usernameDisplay.GetComponentInChildren<Text>().text = user.name;
            // For example, nickname "sam" shows as "@sam".
            subtitleDisplay.GetComponentInChildren<Text>().text = "@" + user.nickname;

            // The name, the subtitle and the profile icon all open the same user's profile.
            usernameDisplay.GetComponent<Button>().onClick.AddListener(() => { StaticMethodsSeek.GoToUserProfile(user); });
            subtitleDisplay.GetComponent<Button>().onClick.AddListener(() => { StaticMethodsSeek.GoToUserProfile(user); });

            textDisplay.GetComponent<Text>().text = currentPost.text;

            // The reactions component is given the post id for later reaction requests.
            newItem
                .transform
                .Find("Footer/Reactions")
                .GetComponent<ReactionSelected>()
                .SetPostId(currentPost.id);
            // Both lookups use fixed child paths of the cell prefab.
            var profileIconContainer = newItem.transform.Find("header/profileImage");
            var profileIcon =
                newItem.transform.Find("header/profileImage/Image").GetComponent<Image>();
            // The picture load and the icon button are set up only when the icon Image is found.
            if (profileIcon != null)
            {
                // Blank URLs are skipped. An icon load passes canvasWidth -1 and isIcon true,
                // unlike the post image loads.
                if (!StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(profileImage))
                    StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(LoadedImage: profileIcon, url: profileImage,
                        isPostImage: false, canvasWidth: -1, isIcon: true));

                profileIconContainer.GetComponent<Button>().onClick.AddListener(
                    () => { StaticMethodsSeek.GoToUserProfile(user); });
            }


            var reactionsCountText = newItem.transform
                .Find("Footer/Reactions/count")
                .gameObject.transform.GetComponent<Text>();

            // The count shown is the total across all reaction kinds.
            var reactionCount = currentPost.reaction_aggregates.TotalReactions();

            reactionsCountText.text = reactionCount.ToString();
            // Each of the four known reaction characters turns on its matching toggle through
            // SetToggleNoValueChangeEvent. Null or empty means the viewer has no reaction, and any
            // other string is only logged.
            switch (currentPost.requesting_user_reaction)
            {
                case "😃":
                    StaticMethodsSeek.SetToggleNoValueChangeEvent(newItem
                        .transform
                        .Find("Footer/Reactions/tog_emoji_happy")
                        .gameObject.GetComponent<Toggle>(), true);
                    break;
                case "😢":
                    StaticMethodsSeek.SetToggleNoValueChangeEvent(newItem
                        .transform
                        .Find("Footer/Reactions/tog_emoji_cry")
                        .gameObject.GetComponent<Toggle>(), true);
                    break;
                case "😠":
                    StaticMethodsSeek.SetToggleNoValueChangeEvent(newItem
                        .transform
                        .Find("Footer/Reactions/tog_emoji_mad")
                        .gameObject.GetComponent<Toggle>(), true);
                    break;
                case "😲":
                    StaticMethodsSeek.SetToggleNoValueChangeEvent(newItem
                        .transform
                        .Find("Footer/Reactions/tog_emoji_shocked")
                        .gameObject.GetComponent<Toggle>(), true);
                    break;
                case null:
                case "":
                    break;
                default:
                    Debug.LogWarning("Received a bad reaction character: " + currentPost.requesting_user_reaction);
                    break;
            }


            // Reparenting comes last, with worldPositionStays false, so the cell keeps its local
            // layout values under the new parent.
            newItem.transform.SetParent(parent.transform, false);
        }

        private void PostOptionsClicked(Post post, GameObject postCell)
        {
            // Runs as a coroutine because each dialog step waits for the user's answer.
            StartCoroutine(PresentPostOptions(post, postCell));
        }


        // Option1: Report or Delete the post
        // CustomAction: Block the poster
        private IEnumerator PresentPostOptions(Post post, GameObject postCell)
        {
            string buttonOneText = string.Empty;
            // The same owner-or-manager test is repeated after the dialog, so the button label and
            // the action taken always agree.
            if (post.user.id == CurrentUser.GetUser().id || CurrentUser.GetUser().is_brivira_manager)
                buttonOneText = "Delete Post";
            else
                buttonOneText = "Report Post";


            // Dialog.Show fills this object, and its Option is read after each yield. The report
            // dialogs reuse it, so each Show overwrites the previous answer.
            DialogResolution resolution = new DialogResolution();

            // The yield waits until the dialog is answered. The third label, Block, pairs with the
            // CustomAction case below.
            yield return Dialog.Show(resolution,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                buttonOneText,
                string.Empty,
                "Block", false, false, false, false, true, true, true,
                TouchScreenKeyboardType.Default);
            switch (resolution.Option)
            {
                case DialogButtonOption.Option1:
                    // Delete Post
                    if (post.user.id == CurrentUser.GetUser().id || CurrentUser.GetUser().is_brivira_manager)
                    {
                        // Filled by DeletePost. The cell is destroyed only on success, and a
                        // failed delete shows nothing.
                        var wrapper = new BoolWrapper();

                        // They're officially mine..
                        yield return API.DeletePost(wrapper, post.id);
                        if (wrapper.WasSuccessful)
                        {
                            // remove from feed
                            Destroy(postCell);
                        }
                    }
                    // Report Post
                    else
                    {
                        // A second dialog asks for the report reason, with the same resolution
                        // object.
                        yield return Dialog.Show(resolution, "Report Post", string.Empty, string.Empty, string.Empty,
                            string.Empty,
                            string.Empty, "Inappropriate", "Hateful", "Cancel",
                            false,
                            false, false, false, true, true, true,
                            TouchScreenKeyboardType.Default);
                        // Option1 and Cancel lead to the same thank-you dialog, and any other
                        // answer ends without one.
                        if (resolution.Option == DialogButtonOption.Option1)
                            yield return Dialog.Show(resolution, "Success!",
                                "Thank you for your report. We will look into this and take appropriate action if needed.",
                                string.Empty, string.Empty,
                                string.Empty, string.Empty, "Done", string.Empty, string.Empty, false, false, false,
                                false, true, false, false,
                                TouchScreenKeyboardType.Default);
                        if (resolution.Option == DialogButtonOption.Cancel)
                            yield return Dialog.Show(resolution, "Success!",
                                "Thank you for your report. We will look into this and take appropriate action if needed.",
                                string.Empty,
                                string.Empty, string.Empty, string.Empty, "Done", string.Empty, string.Empty, false,
                                false, false, false, true, false, false,
                                TouchScreenKeyboardType.Default);
                    }

                    break;
                case DialogButtonOption.Cancel:
                    break;
                case DialogButtonOption.CustomAction:
                    Debug.Log("This is the CustomAction button");
                    // The block runs as its own coroutine behind the checker, so this coroutine
                    // ends without waiting for it.
                    StartCoroutine(StaticMethodsSeek.RunIEnumeratorWithCheck(BlockUserOfCurrentPost(), _alreadyRunningChecker));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Blocks the user_id of _currentPost, the post last given to SetupRow.
        /// </summary>
        private IEnumerator BlockUserOfCurrentPost()
        {
            // AddBlock records its success here and is read after the yield.
            var successChecker = new BoolWrapper();
            yield return API.AddBlock(_currentPost.user_id, successChecker);

            // The error dialog appears only on failure, before the refresh, which destroys this cell and
            // so this coroutine. A null resolution is passed because no answer is read.
            if (!successChecker.WasSuccessful)
                yield return Dialog.Show(null, "Oops!", "Can't block user at this time", string.Empty, string.Empty,
                    string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, false, false, false, true, false, false,
                    TouchScreenKeyboardType.Default);

            // Refresh Feed
            transform.parent.gameObject.GetComponent<FeedScript>().RefreshFeed();
        }
    }
}
