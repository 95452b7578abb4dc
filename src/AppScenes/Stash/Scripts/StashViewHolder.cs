/*
 * Fills and handles one stash row. InitUi sets the item through the write-only InventoryItemObject
 * and then calls SetUi, which shows the name, icon and a count. Tapping the row (OnClickHolder)
 * either opens the fragment panel for grouped loot, or opens the redemption canvas and hands this
 * item and row to RedemptionProcess. In the second case it also builds the description text and up
 * to two link buttons.
 */
using System.Globalization;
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
    public class StashViewHolder : MonoBehaviour
    {
        public RedemptionProcess RedemptionProcessScript;
        
        [SerializeField] private GameObject _panelFragmentsLeft;
        [SerializeField] private ControllerGridFragsLeft _controllerGridFragsLeft;
        [SerializeField] private Button _bTrash;
        
        public Text DescriptionText;
        public Text NumberOfItemsText;
        public Text TextNumberOfItemsRemaining;
        public Text NameLabel;
        public Image ImageLoot;
        public Button ButtonRedeem;
        public Button BUrlOne, BUrlTwo;
        public GameObject ButtonsUrl;
        public GameObject CanvasRedemption;

        private InventoryItem _inventoryItemObject;

        /// <summary>
        /// Write-only: SetUi and OnClickHolder read the backing field, so it must be set before
        /// either runs.
        /// </summary>
        public InventoryItem InventoryItemObject
        {
            set => _inventoryItemObject = value;
        }

        public void SetUi()
        {
            NameLabel.text = _inventoryItemObject.loot_type.name;
            // The row icon is loaded into a child named "ItemImage", looked up by name at run
            // time.
            StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(transform.Find("ItemImage").gameObject
                .GetComponent<Image>(), _inventoryItemObject.loot_type.icon_url));
            SetNumItemsTextRedemptionButton();
        }

        /// <summary>
        /// Plain items show their amount, formatted with the invariant culture, and a visible
        /// redeem button. Grouped items show won over total: 2 won and 3 missing gives "2/5". If
        /// either list is null, the text keeps its prefab value.
        /// </summary>
        private void SetNumItemsTextRedemptionButton()
        {
            if (_inventoryItemObject.loot_type.group == null || _inventoryItemObject.loot_type.group.name == null)
            {
                NumberOfItemsText.text = _inventoryItemObject.amount.ToString(CultureInfo.InvariantCulture);
                ButtonRedeem.gameObject.SetActive(true);
            }
            else
            {
                var group = _inventoryItemObject.loot_type.group;
                if (group.won == null || group.missing == null) return;
                NumberOfItemsText.text = group.won.Count + "/" + (group.missing.Count + group.won.Count);
            }
        }

        public void OnClickHolder()
        {
            // Clearing before adding means repeated taps leave a single delete handler on the
            // trash button.
            _bTrash.onClick.RemoveAllListeners();
            _bTrash.onClick.AddListener(() =>
            {
                RedemptionProcessScript.DeleteStashItemClick();
            });
            
            var loot = _inventoryItemObject.loot_type;
            if (loot == null)
            {
                StartCoroutine(Dialog.Show(null, "Oops", "The loot was null...", string.Empty,
                    string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, false,
                    false, false, true, false));
                return;
            }

            //Fragment Logic
            if (loot.group != null && loot.group.name != null)
            {
                _controllerGridFragsLeft.SetGroupAndUI(loot);
                _panelFragmentsLeft.SetActive(true);
                return;
            }

            // Items with no redemption pathway get no redeem button but still open the canvas, so
            // they can be viewed or deleted.
            ButtonRedeem.gameObject.SetActive(loot.GetPathwayType() == LootType.RedemptionPathway.None ? false : true);
            CanvasRedemption.SetActive(true);
            // Passing this row's GameObject lets RedemptionProcess destroy the row after a delete
            // or redeem.
            RedemptionProcessScript.SetInventoryItemAndLootType(_inventoryItemObject, gameObject);

            var description = string.Empty;
            if (loot.group != null && loot.group.name != null)
            {
                description = loot.group.missing.Aggregate("You need: ", (current, missing) => current + missing.name + "\n");
                if (loot.group.missing.Count <= 0)
                {
                    description = "You have completed this fragment set!";
                    ButtonRedeem.gameObject.SetActive(true);
                    ButtonRedeem.GetComponentInChildren<Text>().text = "Combine Fragments";
                }
                else
                {
                    ButtonRedeem.gameObject.SetActive(false);
                }
            }

            // Each part is prefixed with a newline, so non-empty text starts with one. The plain
            // description is added only for loot with no redemption pathway.
            if (!StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(loot.redemption_description))
            {
                description += "\n" + loot.redemption_description;
            }

            if (loot.GetPathwayType() == LootType.RedemptionPathway.None &&
                !StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(loot.description))
            {
                description += "\n" + loot.description;
            }
            DescriptionText.text = description;

            // The link area shows if either URL is set, and each button is hidden when its own URL
            // is blank.
            if (!StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(loot.external_url_1) ||
                !StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(loot.external_url_2))
            {
                ButtonsUrl.SetActive(true);
                var url1 = loot.external_url_1;
                var url2 = loot.external_url_2;
                var nameSet = false;
                if (StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(url1))
                {
                    BUrlOne.gameObject.SetActive(false);
                }
                else
                {
                    nameSet = true;
                    BUrlOne.gameObject.SetActive(true);
                    BUrlOne.transform.Find("URL").GetComponent<Text>().text = url1;
                    BUrlOne.onClick.RemoveAllListeners();
                    // The lambda captures this tap's url1, and RemoveAllListeners drops handlers
                    // left by earlier taps.
                    BUrlOne.onClick.AddListener(() =>
                    {
                        Application.OpenURL(url1);
                    });
                }

                if (StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(url2))
                {
                    BUrlTwo.gameObject.SetActive(false);
                }
                else
                {
                    // When both links are shown, the second button's "Text" child is relabelled
                    // "URL".
                    if (nameSet) BUrlTwo.transform.Find("Text").GetComponent<Text>().text = "URL";
                    BUrlTwo.gameObject.SetActive(true);
                    BUrlTwo.transform.Find("URL").GetComponent<Text>().text = url2;
                    BUrlTwo.onClick.RemoveAllListeners();
                    BUrlTwo.onClick.AddListener(() =>
                    {
                        Application.OpenURL(url2);
                    });
                }
            }
            else
            {
                ButtonsUrl.SetActive(false);
            }

            // Loads the icon again, this time into the detail view's ImageLoot.
            StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(ImageLoot, loot.icon_url, true));
        }
    }
}
