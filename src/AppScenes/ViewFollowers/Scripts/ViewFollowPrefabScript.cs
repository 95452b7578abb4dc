/*
 * Lays out one follow relationship as a row. LayoutCell decides whether the current user is the
 * one being followed or the one following, and fills the two texts and the action label to match.
 * It also links the avatar to the other person's profile and loads their picture. The remove
 * button, wired once in Start, deletes the follow through the other person's follow_id and removes
 * the row.
 */
using Assets.Scripts.Network;
using Objects;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace AppScenes.ViewFollowers.Scripts
{
    public class ViewFollowPrefabScript : MonoBehaviour
    {
        [SerializeField] private GameObject _imageGo;
        private Image _image;
        private Button _imageButton;
        [SerializeField] private Text TextFollower;
        [SerializeField] private Text TextFollowed;
        [SerializeField] private Button RemoveFollow;
        [SerializeField] private Text TextButtonRemoveFollow;
        [SerializeField] private Text DateText;

        /// <summary>
        /// The other party in the follow, set by LayoutCell. ActionClicked uses its follow_id, so
        /// LayoutCell must run first.
        /// </summary>
        private MinimalUser _user;
        private Follow _follow;

        private void Start()
        {
           RemoveFollow.onClick.AddListener(ActionClicked);
        }

        public void LayoutCell(Follow follow)
        {
            _image = _imageGo.GetComponent<Image>();
            _imageButton = _imageGo.GetComponent<Button>();
            _follow = follow;

            string followerName = string.Empty;
            string followerNickname = string.Empty;

            // Compares the follow's target with the signed-in user. A match means someone followed
            // you, so the follower is shown and the button reads Remove.
            if (follow.target.id == CurrentUser.GetUser().id)
            {
                TextButtonRemoveFollow.text = "Remove";
                _user = _follow.user;
                if (!StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(_follow.user.nickname))
                    followerNickname = " <color=#5B5B5Bff>@" + _follow.user.nickname + "</color>";
                // The nickname is appended as grey rich text, so name Ann with nickname ann1 gives
                // Ann followed by a grey @ann1. If the combined result is blank, Unknown is shown
                // instead.
                followerName = _follow.user.name + followerNickname;
                if (StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(followerName))
                    followerName = "Unknown";
                TextFollower.text = followerName;
                TextFollowed.text = "Followed You";
                _imageButton.onClick.AddListener(() => StaticMethodsSeek.GoToUserProfile(_follow.user));
                StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(_image, _follow.user.profile_image, false, -1f, false, false));
            }
            else
            {
                // Otherwise the current user did the following, so the target is shown and the
                // button reads Unfollow.
                TextButtonRemoveFollow.text = "Unfollow";
                _user = _follow.target;
                if (!StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(_follow.target.nickname))
                    followerNickname = " <color=#5B5B5Bff>@" + _follow.target.nickname + "</color>";
                followerName = _follow.target.name + followerNickname;
                if (StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(followerName))
                    followerName = "Unknown";
                TextFollower.text = "You Followed";
                TextFollowed.text = followerName;
                _imageButton.onClick.AddListener(() => StaticMethodsSeek.GoToUserProfile(_follow.target));
                StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(_image, _follow.target.profile_image, false, -1f, false, false));
            }
        }

        private void ActionClicked()
        {
            StartCoroutine(API.DeleteFollow(_user.follow_id));
            Destroy(gameObject);
        }
    }
}
