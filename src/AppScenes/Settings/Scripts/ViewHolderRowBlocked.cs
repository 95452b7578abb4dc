/*
 * Shows one blocked user as a list row and lets the player lift the block. StartSetUi fills in the
 * name and profile image and wires the unblock button, and a press sends the unblock request for
 * that block's id, then removes the row.
 */
using System.Collections;
using AppScenes.PostAndThreads.Scripts;
using Assets.Scripts.Network;
using Newtonsoft.Json;
using Objects;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace AppScenes.Settings.Scripts
{
    public class ViewHolderRowBlocked : MonoBehaviour
    {

        [SerializeField]
        private Image _imUser;
        [SerializeField]
        private Text _tBlocked;
        [SerializeField]
        private Button _bUnblock;

        private MinimalUser _userBlockedId;

        /// <summary>
        /// Created in Awake and passed both to the unblock request and to the wrapper that runs it,
        /// for every press on this row.
        /// </summary>
        BoolWrapper _successAndAlreadyRunningChecker;

        private void Awake()
        {
            _successAndAlreadyRunningChecker = new BoolWrapper();
        }

        public void StartSetUi(BlockInstance block)
        {
            _tBlocked.text = block.blocked_user.name;
            StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(_imUser, block.blocked_user.profile_image, false, -1f, false, false));
            _bUnblock.onClick.AddListener(() => { StartCoroutine(Unblock(block.id.ToString())); });
        }

        private IEnumerator Unblock(string blockId)
        {
            yield return StaticMethodsSeek.RunIEnumeratorWithCheck(API.UnBlock(blockId, _successAndAlreadyRunningChecker), _successAndAlreadyRunningChecker);
            // The row is removed once the wrapped call finishes, and the checker's result is not
            // read here.
            Destroy(gameObject);
        }
    }
}
