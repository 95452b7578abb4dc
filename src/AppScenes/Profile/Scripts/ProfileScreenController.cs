/*
 * Drives the profile screen for either the signed-in user or a user chosen elsewhere through
 * StaticMethodsSeek.UserForProfile. Awake picks the user, sets which edit and follow controls are
 * visible, and binds the user's fields through UpdateUserInfo. For one's own profile, Start then
 * waits for both image loads, refetches the user and binds again. The follow button switches
 * between follow and unfollow through _followAttempted and the shared PeopleCurrentUserFollows
 * cache, and _followInProgress guards the add request. Picking a new profile or cover picture
 * uploads it, saves its URL to the user, shows it and refreshes the three feeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Network;
using Mapbox.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using Utils.GeoLocation;

namespace AppScenes.Profile.Scripts
{
    public class ProfileScreenController : MonoBehaviour
    {
        public GameObject FollowButton;
        public GameObject EditProfileButton;

        public Button ButtonEditProfileImage;
        public Button ButtonEditCoverImage;

        private Sprite _userImage;

        private MinimalUser _profileUser;

        /// <summary>
        /// Set by the two image coroutines; UpdateUser polls both before it refetches the user.
        /// </summary>
        private bool _doneSettingProfileImage;
        private bool _doneSettingBannerImage;
        /// <summary>
        /// Counts the seconds UpdateUser has waited for the images; it is capped at 30 and reset to
        /// 0 after the wait.
        /// </summary>
        private int _timeout;
        /// <summary>
        /// True while the button shows the followed state, so the next tap unfollows; each accepted
        /// tap flips it.
        /// </summary>
        private bool _followAttempted;
        /// <summary>
        /// True for the whole of AddFollowerAndRefreshUser; OnClickFollowers ignores taps while it
        /// is set.
        /// </summary>
        private bool _followInProgress;
        public GameObject BioPanel;
        public TextMeshProUGUI BioText;
        public Text BioTitle;
        public Text ProfileName;
        public Text Nickname;
        public Text Followers;

        public Image CoverImage;
        public Image ProfileImage;

        /// <summary>
        /// The label inside FollowButton, found by SetFollowButton, which Awake starts only for a
        /// user taken from UserForProfile.
        /// </summary>
        private Text _followButtonText;

        /// <summary>
        /// Gets the uploaded picture's URL from StaticMethodsSeek.OnImage; each upload replaces it.
        /// </summary>
        private Media _media;

        [SerializeField]
        private FeedScript _feedScriptPosts;

        [SerializeField]
        private FeedScript _feedScriptActivity;

        [SerializeField]
        private FeedScript _feedScriptMedia;

        /// <summary>
        /// Chooses where the next picked image is saved: profile_image when true, banner_image when
        /// false.
        /// </summary>
        private bool _photoBeingEditedIsProfile = true;
        /// <summary>
        /// Awake clears it when a user from UserForProfile is shown; Start refreshes the user only
        /// while it is true.
        /// </summary>
        private bool _isCurrentUserProfile = true;

        private void Awake()
        {
            // Both flags start false, so UpdateUser waits for the loads that UpdateUserInfo starts
            // below.
            _doneSettingProfileImage = false;
            _doneSettingBannerImage = false;
            _timeout = 0;

            // check if get follow user or self user
            if (StaticMethodsSeek.UserForProfile != null)
            {
                // A user set in UserForProfile is shown read-only, even if it is the signed-in
                // user, and the follow button state is looked up in the background.
                _profileUser = StaticMethodsSeek.UserForProfile;
                EditProfileButton.SetActive(false);
                ButtonEditProfileImage.gameObject.SetActive(false);
                ButtonEditCoverImage.gameObject.SetActive(false);
                _isCurrentUserProfile = false;
                StartCoroutine(SetFollowButton());
            }
            else
            {
                _profileUser = CurrentUser.GetUser();
                ButtonEditProfileImage.gameObject.SetActive(true);
                ButtonEditCoverImage.gameObject.SetActive(true);
            }
            //remove the profile button
            if (_profileUser.id == CurrentUser.GetUser().id)
            {
                GameObject.FindObjectOfType<AppScenes._Nav.Scripts.NavBarSettings>().overrideAndRemoveRightNavButton = false;
            }
            UpdateUserInfo(_profileUser);
        }

        private void Start()
        {
            if (_isCurrentUserProfile)
            {
                // Only one's own profile is refetched; another user's data is shown as it was
                // passed in.
                StartCoroutine(UpdateUser());
            }
            // Without a branded color, the nav bar keeps its current color.
            if (string.IsNullOrEmpty(_profileUser.branded_color))
                return;
            NavigationBar.GetInstance().SetNavBarColor(ColorsUtils.HexToColor(_profileUser.branded_color), NavigationBar.LightTextColor);
        }
        private void OnDestroy()
        {
            if (NavigationBar.GetInstance() == null)
                return;
            // These run on the nav bar rather than on this object, because coroutines stop with
            // the MonoBehaviour that runs them and this one is being destroyed; the follow caches
            // are refetched after any change made here.
            NavigationBar.GetInstance().StartCoroutine(API.FetchFollows(false, false, null));
            NavigationBar.GetInstance().StartCoroutine(API.GetUnresolvedFollows(false, false, null));
        }
        public void CheckIfFollowUnfollowHappened()
        {
            // Also runs on the nav bar, so the request outlives this screen.
            NavigationBar.GetInstance().StartCoroutine(API.GetUnresolvedFollows(false, false, null));
        }
        public IEnumerator SetFollowButton()
        {
            _followButtonText = FollowButton.GetComponentInChildren<Text>();
            // Follows are fetched only when the cache is empty; a cache that has entries is used
            // as it stands.
            if (StaticMethodsSeek.PeopleCurrentUserFollows.Count == 0)
            {
                yield return API.FetchFollows(
                   mForceRefresh: false,
                   mFetchPeople: true,
                   latLonQuad: null
                   );
            }
            StaticMethodsSeek.PeopleCurrentUserFollows.ForEach(delegate (Follow user)
            {
                print("PeopleCurrentUserFollows = " + user.id);
            });
            // Matches on the target's id. When nothing matches, the button keeps its default look
            // and _followAttempted stays false, so a tap follows.
            if (StaticMethodsSeek.PeopleCurrentUserFollows.Any(follow => follow.target.id.Equals(_profileUser.id)))
            {
				StaticMethodsSeek.LoadSprite(FollowButton.GetComponent<Image>(), Resources.Load<Sprite>("Images/following"));
                _followButtonText.text = "following";
                _followAttempted = true;
			}
		}
        IEnumerator UpdateUser()
        {
            // Polls once a second for up to 30 seconds, then goes on even if an image has not
            // finished.
            while ((!_doneSettingBannerImage || !_doneSettingProfileImage) && _timeout < 30)
            {
                _timeout++;
                yield return new WaitForSeconds(1);
            }
            _timeout = 0;

            // Refetches the user by id, then binds the fresh copy from CurrentUser.
            yield return CurrentUser.RefreshUserData(_profileUser.id);

            _profileUser = CurrentUser.GetUser();
			UpdateUserInfo(_profileUser);
        }

        private IEnumerator LoadBannerImage()
        {
            // The banner is sized to the width of the first Canvas found; the profile picture is
            // sized to its own rect.
            float wantedSize = FindObjectOfType<Canvas>().GetComponent<RectTransform>().rect.width;
            yield return StaticMethodsSeek.LoadImageFromUrl(
                CoverImage,
            _profileUser.banner_image,
            false, wantedSize,
            true,
            false);
            // Set once LoadImageFromUrl has finished, so UpdateUser can stop waiting.
            _doneSettingBannerImage = true;
        }

        private IEnumerator LoadProfileImage()
        {
            float wantedSize = ProfileImage.GetComponent<RectTransform>().rect.width;

            yield return StaticMethodsSeek.LoadImageFromUrl(
                ProfileImage.GetComponentInChildren<Image>(),
                _profileUser.profile_image,
            true, wantedSize,
            true,
                false);
            _doneSettingProfileImage = true;
        }

        /// <summary>
        /// Starts both image loads and fills the text fields; each later call starts the image
        /// loads again.
        /// </summary>
        private void UpdateUserInfo(MinimalUser user)
        {
            StartCoroutine(LoadBannerImage());
            StartCoroutine(LoadProfileImage());

            // Marks the profile image done at once, so UpdateUser's wait ends as soon as the
            // banner has loaded.
            _doneSettingProfileImage = true;

            ProfileName.text = StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(user.name) ? user.name : user.name;

            // An empty or whitespace name clears the title instead of showing a bare "'s Bio".
            if (!StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(user.name))
            {
                BioTitle.text = user.name + "'s Bio";

            }
            else
            {
                BioTitle.text = string.Empty;
            }

            // When another user has no bio, BioText keeps whatever it already showed.
            if (!StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(user.bio))
            {
                //if a user has already entered a bio, and we are viewing their profile
                BioText.text = user.bio;
            }
            else if (user.id == CurrentUser.GetUser().id)
            {
                //if we are editing our own profile, and we haven't already entered a bio, we'll show the placeholder
                BioText.text = string.Empty;
            }

            if (string.IsNullOrEmpty(ProfileName.text))
            {
                ProfileName.text = "Profile Name";
            }


            // The "@" prefix is always added, and an empty or null nickname is replaced by the
            // placeholder handle, so "@" alone is not shown.
            Nickname.text = "@" + user.nickname;
            if (string.IsNullOrEmpty(user.nickname))
            {
                Nickname.text = "@ProfileHandle";
            }

            // The count appears only on one's own profile and comes from the shared
            // PeopleCurrentlyFollowingUser cache; for example, 12 cached entries read "12
            // Followers".
            if (user.id == CurrentUser.GetUser().id)
            {
                Followers.text = StaticMethodsSeek.PeopleCurrentlyFollowingUser.Count + " Followers";
            }
            else
            {
                Followers.text = string.Empty;
            }
        }

        public void OnClickFollowers()
        {
            // Unfollow deletes the current user's own follow of this user: the cached one (which leaves
            // the cache), else _profileUser.follow_id. The button changes at once, before the delete
            // request completes. A tap while a follow request runs is ignored: its follow id is not
            // known yet.
            if (_followInProgress)
                return;
            if (_followAttempted)
            {
                //unfollow
                Follow follow = StaticMethodsSeek.PeopleCurrentUserFollows.FirstOrDefault(f => f.target.id.Equals(_profileUser.id));
                // Removing null from the list changes nothing, so a follow missing from the cache
                // is still deleted through follow_id.
                StaticMethodsSeek.PeopleCurrentUserFollows.Remove(follow);
                StartCoroutine(API.DeleteFollow(follow?.id ?? this._profileUser.follow_id));

                StaticMethodsSeek.LoadSprite(FollowButton.GetComponent<Image>(), Resources.Load<Sprite>("Images/follow"));
                _followButtonText.text = "Follow";
            }
            else
            {
                // This coroutine sets _followInProgress at once, so further taps are ignored until
                // the refreshed user is stored.
                StartCoroutine(AddFollowerAndRefreshUser());
            }
            // This flips straight away, before AddFollow finishes.
            _followAttempted = !_followAttempted;
        }

        private IEnumerator AddFollowerAndRefreshUser()
        {
            _followInProgress = true;
            yield return API.AddFollow(_profileUser.id);

            // The button shows "Requested" only after AddFollow has returned, while the tap that
            // started it has already flipped _followAttempted.
            StaticMethodsSeek.LoadSprite(FollowButton.GetComponent<Image>(), Resources.Load<Sprite>("Images/following"));
            _followButtonText.text = "Requested";



            //update the user info to reflect the follow
            UserJson jsonUser = new UserJson() { id = _profileUser.id };
            // The refetched user carries the new follow_id; because this path does not add the
            // follow to PeopleCurrentUserFollows, a later unfollow on this screen falls back to
            // that id.
            yield return API.GetUserById(jsonUser);

            //assign a new MinimalUser with a populated follow_id
            _profileUser = CurrentUser.CreateUserFromJSON(jsonUser.json);
            _followInProgress = false;
        }

        public void OnClickShowViewFollowers()
        {
            // The followers list opens only from one's own profile; on other profiles the tap does
            // nothing.
            if (_profileUser.id == CurrentUser.GetUser().id)
            {
                SceneManager.LoadSceneAsync("ViewFollowers");
            }
        }

        public void OnClickAvatarButton()
        {
            NavigationBar.GetInstance().LoadSceneAsync(
				"AvatarEditor",
				true, 
				"Seek Avatar Editor", 
				"You can earn extra customizations by playing more AR Experiences.", 
				"LoadingScreens/AvatarLoadingBackground"
            );
        }

        public void OnClickPortalButton()
        {
            NavigationBar.GetInstance().LoadSceneAsync(
				"My Portal", 
				true, 
				"Seek Portal Editor", 
				"Tap on objects to move them around. Use two fingers to keep them steady.", 
				"LoadingScreens/AvatarLoadingBackground"
            );
        }
        public void OnClickAboutButton()
        {
            BioPanel.SetActive(true);
        }
        public void OnClickBioClose()
        {
            BioPanel.SetActive(false);
        }

        public void OnClickEditProfile()
        {
            SceneManager.LoadSceneAsync("EditProfileScreen");
        }

        public void OnClickEditProfileImage()
        {
            _photoBeingEditedIsProfile = true;
            // OnImage removes this handler again, so each subscription lasts for one pick.
            UM_Camera.Instance.OnImagePicked += OnImage;
            UM_Camera.Instance.GetImageFromGallery();
            LoadingIndicator.Show();
        }
        public void OnClickEditCoverImage()
        {
            _photoBeingEditedIsProfile = false;
            UM_Camera.Instance.OnImagePicked += OnImage;
            UM_Camera.Instance.GetImageFromGallery();
            LoadingIndicator.Show();
        }

        private void OnImage(UM_ImagePickResult result)
        {
            // Unsubscribed first, so picks made elsewhere later do not reach this screen.
            UM_Camera.Instance.OnImagePicked -= OnImage;
            StartCoroutine(StartImageUpload(result));
        }

        private IEnumerator StartImageUpload(UM_ImagePickResult result)
        {
			// A cancelled or failed pick only hides the loading indicator.
			if (!result.IsSucceeded)
			{
				LoadingIndicator.Dismiss();
				yield break;
			}

			BoolWrapper successChecker = new BoolWrapper();
			_media = new Media();
            // Uploads the picked image, reporting success through successChecker and filling
            // _media with the stored URL.
            yield return StaticMethodsSeek.OnImage(result, successChecker, _media);

			if (!successChecker.WasSuccessful)
				yield break;

			// Without a URL there is nothing to save or show.
			if (_media == null || StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(_media.url))
				yield break;


			// The URL goes in the 13th argument for the profile picture and the 14th for the
			// cover; all other arguments are null.
			if (_photoBeingEditedIsProfile)
            {
                yield return API.SaveUserProfileData(successChecker, null, null, null, null,
                    null, null, null, null, null, null, null, _media.url, null);
            }
            else
            {
                yield return API.SaveUserProfileData(successChecker, null, null, null, null,
                    null, null, null, null, null, null, null, null, _media.url);
            }


			// Stops if saving the URL failed; nothing on screen changes in that case.
			if (!successChecker.WasSuccessful)
				yield break;


			if (_photoBeingEditedIsProfile)
			{
				StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(
					ProfileImage.GetComponentInChildren<Image>(),
					_media.url,
					true,
					ProfileImage.GetComponent<RectTransform>().rect.width,
					true,
					false
				));

				// The local texture is set right after the URL load starts, so the picture appears
				// without waiting for the download.
				StaticMethodsSeek.LoadImgFromTexture(ProfileImage.GetComponentInChildren<Image>(), result.image);

				NavigationBar.GetInstance().UpdateProfileImage();

				// Keeps the cached signed-in user in step with the saved URL.
				CurrentUser.GetUser().profile_image = _media.url;

				// Saves the same URL once more, this time without a success check.
				StartCoroutine(API.SaveUserProfileData(null, null, null, null, null, null, null, null, null, null, null, null, _media.url, null));
			}
			else
			{
				StaticMethodsSeek.LoadImgFromTexture(CoverImage.GetComponentInChildren<Image>(), result.image);

				float wantedSize = CoverImage.GetComponent<RectTransform>().rect.width;

				StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(
					CoverImage.GetComponentInChildren<Image>(),
					_media.url,
					true,
					wantedSize,
					true,
					false
				));

				CurrentUser.GetUser().banner_image = _media.url;

				StartCoroutine(API.SaveUserProfileData(null, null, null, null, null, null, null, null, null, null, null, null, null, _media.url));
			}

			// Binds again from _profileUser, which restarts both image loads from its stored URLs.
			UpdateUserInfo(_profileUser);

			// All three feeds reload after a successful save.
			_feedScriptPosts.RefreshFeed();
			_feedScriptActivity.RefreshFeed();
			_feedScriptMedia.RefreshFeed();
		}
    }
}
