/*
 * Builds the stash list: it fetches the user's inventory, filters it by the navigation bar's
 * search text, and creates one StashViewHolder row per item under this object. DataContainer is
 * the reload entry point; it is called on Start, after a successful cash-out, and by
 * RedemptionProcess after redeeming or combining. The class also runs the PayPal cash-out dialog
 * and creates a hidden pull-to-refresh label in the scroll viewport.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Network;
using CustomUI;
using Objects;
using Objects.stash;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils;
using InventoryItem = Objects.stash.InventoryItem;

namespace AppScenes.Stash.Scripts
{
    public class StashDataListView : MonoBehaviour
    {
        public GameObject ItemPrefab;
        public GameObject MySecondCanvas;
        public GameObject MyFilterCanvas;
        public Text AmountText;
        public InputField SearchText;
        public ScrollRect Scroll;

        [HideInInspector] public Text TopLabel;
        private GameObject newNameObject;
        private Image newImageObject;
        private string _path;
        private string _jsonString;
        private GameObject _filterTitle;
        private GameObject _filterScreenTittle;
        private Image _amountTitle;
        private RectTransform _newRect;
        private string _searchBarText;
        
        [Header("Labels")] public string TopPullLabel = "Pull to refresh";
        public string TopReleaseLabel = "Release to load";

        /// <summary>
        /// The last fetched inventory, unfiltered; each FilterResults pass reads from it.
        /// </summary>
        private List<InventoryItem> _stashDatas = new List<InventoryItem>();
        
        

        private void Awake()
        {
            _newRect = GetComponent<RectTransform>();

            // Creating the label in Awake means TopLabel exists before Start runs on any component
            // in the scene.
            CreateLabels();
        }

        private void Start()
        {
            // Both overlay canvases start hidden when the list first loads.
            MySecondCanvas.SetActive(false);
            MyFilterCanvas.SetActive(false);
            StartCoroutine(DataContainer());
        }
        

        /// <summary>
        /// Fetches into a fresh list and swaps it in only once the request finishes, so the old
        /// rows stay on screen during the fetch. FilterResults then clears and rebuilds them.
        /// </summary>
        public IEnumerator DataContainer()
        {
            var itemList = new List<InventoryItem>();
            yield return API.FetchUsersInventory(itemList);
            _stashDatas = itemList;
            FilterResults();
        }

        public void NavBarOnClickCustom()
        {
            StartCoroutine(PaypalCashOutStart());
        }

        /// <summary>
        /// Finds the cash balance, shows it with the user's cashout email in a dialog that takes an
        /// amount from a number pad, and sends a cashout request for the typed text.
        /// </summary>
        private IEnumerator PaypalCashOutStart()
        {
            var resolution = new DialogResolution();

            // If no cash item is found, this empty item (its loot type blank) stays in place of one.
            var cash = new InventoryItem { loot_type = new LootType() };
            // Searches StaticMethodsSeek.InventoryItems rather than _stashDatas, for an exact,
            // case-sensitive internal_name of "cash"; the first match wins.
            foreach (var item in StaticMethodsSeek.InventoryItems)
            {
                if (item.loot_type.internal_name != "cash") continue;
                cash = item;
                break;
            }

            // The amount is in cents, so 1234 becomes 12.34 and is formatted with the current
            // culture's currency format. "$0.00" stays when no cash item was found, because the
            // placeholder's name is blank.
            var cashString = "$0.00";
            var cashInDollars = cash.amount / 100.0;
            if (!StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(cash.loot_type.name))
            {
                cashString = string.Format("{0:C}", cashInDollars);
            }

            // "EMPTY" is shown in place of a missing cashout email.
            var cashoutEmail = "EMPTY";
            if (!StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(CurrentUser.GetUser().cash_out_email))
            {
                cashoutEmail = CurrentUser.GetUser().cash_out_email;
            }

            //Make Cash out request
            yield return Dialog.Show(resolution,
                "Pay Pal",
                "You have <color=teal>" + cashString + "</color> to cash out. Your cashout info is <color=teal>" +
                cashoutEmail +
                "</color>. Please make sure this is the correct cashout info before cashing out. There is no undo.",
                string.Empty, "Amount (USD) (minimum $5.00)",
                string.Empty,
                string.Empty, "Cashout",
                "Edit Cashout Details", "Cancel", false, true, false, false, true, true,
                true, TouchScreenKeyboardType.NumberPad);
            // Ok sends the typed amount as text. Cancel opens EditProfileScreen so the cashout
            // details can be changed. Any other option does nothing.
            switch (resolution.Option)
            {
                case DialogButtonOption.Ok:
                {
                    BoolWrapper success = new BoolWrapper();
                    yield return API.MakeCashoutRequest(success, resolution.InputOneText);
                    // A failed request ends silently, with no dialog and no reload.
                    if (success.WasSuccessful)
                    {
                        yield return Dialog.Show(resolution,
                            "Success",
                            "Your cashout was successful, please allsow for a few days for processing",
                            string.Empty, string.Empty,
                            string.Empty,
                            string.Empty, string.Empty,
                            string.Empty, string.Empty, false, false, false, false, true, true,
                            false);
                        // Started rather than yielded, so the reload runs on its own and this
                        // coroutine ends at once.
                        StartCoroutine(DataContainer());
                    }
                    yield break;
                }

                case DialogButtonOption.Cancel:
                    NavigationBar
                        .GetInstance()
                        .LoadSceneAsync("EditProfileScreen", true);
                    break;
            }
        }

        #region UI

        /// <summary>
        /// Clears the rows, then reads the search text from the nav bar, or uses empty text when
        /// the bar or its field is missing. Matching is a case-insensitive substring test on name,
        /// description and affiliate_name; for example, "gift" matches a name of "Gift Card".
        /// </summary>
        private void FilterResults()
        {
            RefreshUi();
            var navBar = NavigationBar.GetInstance();

            if (navBar != null && navBar._inputFieldSearch != null)
            {
                _searchBarText = navBar._inputFieldSearch.text;
            }
            else
            {
                _searchBarText = string.Empty;
            }

            if (_searchBarText.Length > 0)
            {
                var result = _stashDatas.Where(newData =>
                    newData.loot_type.name.ToLower().Contains(_searchBarText.ToLower()) ||
                    newData.loot_type.description.ToLower().Contains(_searchBarText.ToLower()) ||
                    newData.loot_type.affiliate_name.ToLower().Contains(_searchBarText.ToLower()));
                InitUi(result);
            }
            else
            {
                InitUi(_stashDatas);
            }
        }

        /// <summary>
        /// Each row gets its item before SetUi, since SetUi reads it. Parenting with
        /// worldPositionStays false keeps the prefab's local layout under the list.
        /// </summary>
        private void InitUi(IEnumerable<InventoryItem> datalist)
        {
            foreach (var data in datalist)
            {
                GameObject itemObject = Instantiate(ItemPrefab);
                itemObject.GetComponent<StashViewHolder>().InventoryItemObject = data;
                itemObject.GetComponent<StashViewHolder>().SetUi();
                itemObject.transform.SetParent(gameObject.transform, false);
            }
        }

        /// <summary>
        /// Destroy is deferred to the end of the frame, so destroying children while iterating them
        /// does not disturb the loop, and the old rows vanish in the same frame the new ones are
        /// added.
        /// </summary>
        private void RefreshUi()
        {
            //Delete old data
            foreach (Transform child in transform)
            {
                Destroy(child.gameObject);
            }
        }

        #endregion

        /// <summary>
        /// Without a ScrollRect no label is made and TopLabel stays null. Otherwise the label is a
        /// 55-unit-high strip stretched across the viewport's top edge, pivoted at its top centre,
        /// and it starts inactive.
        /// </summary>
        private void CreateLabels()
        {
            if (Scroll == null)
            {
                return;
            }

            var topLabelObject = new GameObject("TopLabel");
            topLabelObject.transform.SetParent(Scroll.viewport.transform);
            TopLabel = topLabelObject.AddComponent<Text>();
            TopLabel.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
            TopLabel.fontSize = 35;
            TopLabel.color = Color.black;
            TopLabel.transform.localScale = Vector3.one;
            TopLabel.alignment = TextAnchor.MiddleCenter;
            TopLabel.text = TopPullLabel;

            var topRectTransform = TopLabel.GetComponent<RectTransform>();
            topRectTransform.pivot = new Vector2(0.5f, 1);
            topRectTransform.anchorMin = new Vector2(0, 1);
            topRectTransform.anchorMax = new Vector2(1, 1);
            topRectTransform.offsetMax = new Vector2(0f, 0);
            topRectTransform.offsetMin = new Vector2(0f, -55);
            topRectTransform.anchoredPosition3D = Vector3.zero;
            topLabelObject.SetActive(false);
        }

    }
}
