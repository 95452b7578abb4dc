/*
 * Fills one stash row from either a Missing entry (shown as x0 with a cover image) or a Won entry
 * (shown with its amount), and keeps the row's texts and links in fields. ClickFrag later copies
 * those fields into the redemption panel and wires its trash and link buttons to this row. The
 * trash button leads through DeleteFragItem, which runs these steps in order: a confirmation
 * dialog, the inventory delete by internal name, a success dialog, a refresh of the list view, and
 * finally removal of this row.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Network;
using Objects;
using Objects.stash;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace AppScenes.Stash.Scripts
{
    public class ViewHolderFragment : MonoBehaviour
    {
        [SerializeField] private Text _textAmount;
        [SerializeField] private Text _textFragName;
        [SerializeField] private Text _descriptionText;
        [SerializeField] private Image _imageMissingCover;
        [SerializeField] private Image _fragImage;
        [SerializeField] private Image _imageLoot;
        [SerializeField] private Button _buttonRedeem;
        [SerializeField] private GameObject _canvasRedemption;
        [SerializeField] private GameObject _buttonsUrl;
        [SerializeField] private Button _bUrlOne;
        [SerializeField] private Button _bUrlTwo;
        [SerializeField] private Button _bTrash;
        [SerializeField] private StashDataListView _dataListView;

        private string _imageUrl = string.Empty;
        private string _description = string.Empty;
        private string _url1 = string.Empty;
        private string _url2 = string.Empty;
        private string _name = string.Empty;
        private string _internal_name = string.Empty;

        /// <summary>
        /// Used for a fragment the user does not own, so the amount is fixed at x0 and the missing
        /// cover is switched on over the image.
        /// </summary>
        public void SetUi(Missing missing)
        {
            _description = missing.description;
            _url1 = missing.external_url_1;
            _url2 = missing.external_url_2;
            _imageUrl = missing.icon_url;
            _name = missing.name;
            _internal_name = missing.internal_name;
            StartCoroutine(
                StaticMethodsSeek.LoadImageFromUrl(
                    _fragImage,
                    _imageUrl, false, -1f, true, true));
            _textAmount.text = "x0";
            _textFragName.text = _name;
            _imageMissingCover.gameObject.SetActive(true);
        }

        /// <summary>
        /// Used for an owned fragment. Its details come from the nested loot_type, and the amount
        /// comes straight from the won record, so an amount of 3 shows as x3.
        /// </summary>
        public void SetUi(Won won)
        {
            LootTypeFragment lootType = won.loot_type;

            _description = lootType.description;
            _url1 = lootType.external_url_1;
            _url2 = lootType.external_url_2;
            _imageUrl = lootType.icon_url;
            _name = lootType.name;
            _internal_name = lootType.internal_name;
            StartCoroutine(
                StaticMethodsSeek.LoadImageFromUrl(
                    _fragImage,
                    _imageUrl, false, -1f, true, true));

            _textAmount.text = "x" + won.amount;
            _textFragName.text = _name;
        }

        void DeleteFragItemClick()
        {
            StartCoroutine(DeleteFragItem());
        }

        /// <summary>
        /// Only PositiveAction deletes anything. Cancel closes the panel, and any other option
        /// leaves the panel open with nothing removed.
        /// </summary>
        IEnumerator DeleteFragItem()
        {
            CustomUI.DialogResolution resolution = new CustomUI.DialogResolution();
            yield return CustomUI.Dialog.Show(
                resolution,
                "Delete",
                "This will remove ALL " + _name + "s from your stash. Are you sure you want to do this? This cannot be undone.",
                string.Empty, string.Empty, string.Empty,
                string.Empty, "DELETE", string.Empty,
                string.Empty, false, false, false, false, true, true, false, TouchScreenKeyboardType.Default);
            switch (resolution.Option)
            {
                case CustomUI.DialogButtonOption.PositiveAction:
                    // Each step is awaited in order, so the success dialog appears only after the
                    // delete request's coroutine has finished.
                    yield return API.DeleteInventoryItems(_internal_name);
                    yield return CustomUI.Dialog.Show(resolution, "Success!", "All \"" + _name + "\" have been deleted from your inventory.", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, false, false, false, true, false, false, TouchScreenKeyboardType.Default);
                    _canvasRedemption.SetActive(false);
                    // Waits for the list view's refresh before destroying this row, because this
                    // coroutine runs on this object and would stop once the object is destroyed.
                    yield return _dataListView.DataContainer();
                    Destroy(gameObject);
                    break;
                case CustomUI.DialogButtonOption.Cancel:
                    _canvasRedemption.SetActive(false);
                    yield break;
            }
        }

        /// <summary>
        /// Must run after SetUi, since it reads the fields SetUi stored. RemoveAllListeners makes
        /// each call replace the trash handler, so one click starts a single delete for this row.
        /// </summary>
        public void ClickFrag()
        {
            _bTrash.onClick.RemoveAllListeners();
            _bTrash.onClick.AddListener(DeleteFragItemClick);
            _buttonRedeem.gameObject.SetActive(false);
            _canvasRedemption.SetActive(true);
            StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(_imageLoot, _imageUrl, true, -1f, true, true));
            _descriptionText.text = _description;
            // Check for URLs existence
            if (!StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(_url1) || !StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(_url2))
            {
                // The link block shows when at least one URL is non-blank, and each button is then
                // shown or hidden on its own.
                _buttonsUrl.SetActive(true);
                var first = false;
                // Check for URL 1 existence
                if (StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(_url1))
                    _bUrlOne.gameObject.SetActive(false);
                else
                {
                    first = true;
                    _bUrlOne.gameObject.SetActive(true);
                    _bUrlOne.transform.Find("URL").GetComponent<Text>().text = _url1;
                    _bUrlOne.onClick.RemoveAllListeners();
                    // The handler reads the _url1 field at click time, not a copy taken now.
                    _bUrlOne.onClick.AddListener(() =>
                    {
                        Application.OpenURL(_url1);
                    });
                }

                // Check for URL 2 existence
                if (StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(_url2))
                    _bUrlTwo.gameObject.SetActive(false);
                else
                {
                    // When both links exist, the second button's Text label is set to URL. With
                    // only the second link, for example url1 blank and url2 set, that label is
                    // left unchanged.
                    if(first)
                        _bUrlTwo.transform.Find("Text").GetComponent<Text>().text = "URL";
                    _bUrlTwo.gameObject.SetActive(true);
                    _bUrlTwo.transform.Find("URL").GetComponent<Text>().text = _url2;
                    _bUrlTwo.onClick.RemoveAllListeners();
                    _bUrlTwo.onClick.AddListener(() =>
                    {
                        Application.OpenURL(_url2);
                    });
                }

            }
            else
            {
                _buttonsUrl.SetActive(false);
            }
        }
    }
}
