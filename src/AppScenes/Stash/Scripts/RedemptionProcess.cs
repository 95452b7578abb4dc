/*
 * Drives the stash detail modal for one inventory item: deleting every unit of a loot type,
 * combining fragment sets, and redeeming items through the loot type's pathway. A row passes in
 * its item and GameObject through SetInventoryItemAndLootType, which must run before any click
 * handler because each coroutine reads those fields. Redemption is a chain of coroutines.
 * BeginRedemptionProcess screens the cash minimum and fragment groups, and ValidateRedemption can
 * halt the chain through the shared _stopRedemptionProcess flag. StartRedemption then either shows
 * a barcode or goes on to Redeem, which posts to the API and reloads the list through
 * StashDataListView.DataContainer. For code pathways the chain pauses at the barcode view, and
 * RedeemFromBarcode resumes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Network;
using CustomUI;
using Objects;
using Objects.stash;
using AppScenes.Prize.Scripts;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils;
using ZXing;
using InventoryItem = Objects.stash.InventoryItem;
using Text = UnityEngine.UI.Text;

namespace AppScenes.Stash.Scripts
{
    public class RedemptionProcess : MonoBehaviour
    {
        public GameObject RootModalView;
        public GameObject BarcodeView;
        public GameObject PrizesView;
        public StashDataListView DataListView;
        public RawImage BarcodeImageRawImage;
        public Image BarcodeImage;
        public Text CodeText;
        public PrizeScreenController PrizeScreenControllerScript;

        /// <summary>
        /// Set by SetInventoryItemAndLootType. It is destroyed after a delete, or after a
        /// successful redeem of the last unit, so the row leaves the list.
        /// </summary>
        private GameObject PrizeCell;
        private InventoryItem _inventoryItem;
        private LootType _lootType;
        /// <summary>
        /// Written only by ValidateRedemption and read right after it in BeginRedemptionProcess. It
        /// is reset to false at the start of each validation, so a stop from an earlier attempt
        /// does not carry over.
        /// </summary>
        private bool _stopRedemptionProcess;

        /// <summary>
        /// The loot type is cached from the item here, so _lootType and _inventoryItem.loot_type
        /// name the same object until the next call.
        /// </summary>
        public void SetInventoryItemAndLootType(InventoryItem inventoryItem, GameObject cell)
        {
            _inventoryItem = inventoryItem;
            _lootType = inventoryItem.loot_type;
            PrizeCell = cell;
        }

        public void DeleteStashItemClick()
        {
            StartCoroutine(DeleteStashItem());
        }

        /// <summary>
        /// Asks for confirmation before deleting every unit of this loot type by its internal_name.
        /// Ok deletes, shows a success dialog, closes the modal and destroys the row. Cancel only
        /// closes the modal, and any other option leaves the modal open.
        /// </summary>
        private IEnumerator DeleteStashItem()
        {
            DialogResolution resolution = new DialogResolution();
            yield return Dialog.Show(resolution,
                "Delete",
                "This will remove ALL " + _lootType.name +
                "s from your stash. Are you sure you want to do this? This cannot be undone.",
                string.Empty, string.Empty,
                string.Empty,
                string.Empty, "DELETE", string.Empty,
                string.Empty, false, false, false,
                false, true, true);
            switch (resolution.Option)
            {
                case DialogButtonOption.Ok:
                {
                    yield return API.DeleteInventoryItems(_lootType.internal_name);
                    yield return Dialog.Show(resolution,
                        "Success!",
                        "All \"" + _lootType.name + "\" have been deleted from your inventory.",
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        false,
                        false,
                        false,
                        false,
                        true,
                        false);
                    // The modal closes before the row is destroyed, so the list is visible again
                    // without this entry.
                    CloseModal();
                    Destroy(PrizeCell);
                    yield break;
                }
                case DialogButtonOption.Cancel:
                {
                    CloseModal();
                    yield break;
                }
                default:
                    yield break;
            }
        }

        public void RedeemStashItemClick()
        {
            StartCoroutine(BeginRedemptionProcess());
        }

        /// <summary>
        /// Screens the item, then hands off to the pathway-specific steps. Cash below the minimum
        /// and grouped fragments are settled here, validation can stop the chain, Satchel goes
        /// straight to Redeem, and every other pathway asks for confirmation first.
        /// </summary>
        private IEnumerator BeginRedemptionProcess()
        {
            // The modal closes first, so every later branch, early exits included, returns to the
            // list rather than the detail view.
            CloseModal();
            // Cash amounts are in hundredths, so 500 is the $5.00 in the message. An amount of 499
            // shows this dialog and 500 passes. The name match ignores case.
            if (_inventoryItem.loot_type.internal_name.ToLower() == "cash" &&
                _inventoryItem.amount < 500)
            {
                DialogResolution cashResolution = new DialogResolution();
                yield return Dialog.Show(cashResolution, "Oops", "You must have at least $5.00 to cash out.",
                    string.Empty,
                    string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, false,
                    false, false, true, false);
                // Only an Ok answer ends the process here; any other option falls through to the
                // checks below.
                if (cashResolution.Option == DialogButtonOption.Ok)
                {
                    yield break;
                }
            }

            // An item whose loot type has a named group is handled as a fragment and never reaches
            // the redemption pathways below. It is combined only when no fragments are missing;
            // otherwise the coroutine ends with no message.
            if (_inventoryItem.loot_type.group != null && _inventoryItem.loot_type.group.name != null)
            {
                if (_inventoryItem.loot_type.group.missing.Count == 0)
                {
                    Utils.BoolWrapper success = new Utils.BoolWrapper();
                    yield return API.AssembleFragmentGroup(success, _inventoryItem.loot_type.group.id);
                    var res = new DialogResolution();
                    if (success.WasSuccessful)
                    {
                        yield return Dialog.Show(res, "Success!",
                            "Your fragments have been combined! You can find your assembled prize with all your other inventory items.",
                            string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                            string.Empty, false, false, false, false, true, false);
                        // Rebuilds the list from the server so the assembled prize shows up.
                        yield return DataListView.DataContainer();
                    }
                    else
                    {
                        yield return Dialog.Show(res, "Oops!",
                            "Something went wrong with the combining process. If this error continues, please contact support.",
                            string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                            string.Empty, false, false, false, false, true, false);
                    }
                }
                yield break;
            }

            // ValidateRedemption reports a stop through _stopRedemptionProcess because a coroutine
            // cannot return a value to its caller.
            yield return ValidateRedemption();
            if (_stopRedemptionProcess)
            {
                yield break;
            }
            
            // Satchel items skip the confirmation dialog, and passing false also bypasses the
            // barcode step, so they go straight to Redeem.
            if (_inventoryItem.loot_type.GetPathwayType() == LootType.RedemptionPathway.Satchel)
            {
                yield return StartRedemption(false);
                yield break; 
            }
            
            // The loot name and redemption description are shown for confirmation. Ok proceeds,
            // Cancel ends, and any other option throws.
            DialogResolution resolution = new DialogResolution();
            yield return Dialog.Show(resolution, "Redeem",
                _lootType.name + "\n\n" + _lootType.redemption_description, string.Empty, string.Empty, string.Empty,
                string.Empty, string.Empty, string.Empty, string.Empty, false, false, false, false, true, true);
            switch (resolution.Option)
            {
                case DialogButtonOption.Ok:
                    yield return StartRedemption(true);
                    yield break;
                case DialogButtonOption.Cancel:
                    yield break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Acts on the loot type's RedemptionCanProceed result. None lets the process continue.
        /// Email sets the stop flag, explains that a redemption email is needed and, unless the
        /// user cancels, opens EditProfileScreen. Any other reason throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private IEnumerator ValidateRedemption()
        {
            _stopRedemptionProcess = false;
            switch (_inventoryItem.loot_type.RedemptionCanProceed())
            {
                case LootType.RedemptionFailReason.None:
                    print("None");
                    yield break;
                case LootType.RedemptionFailReason.Email:
                    print("Email");
                    _stopRedemptionProcess = true;
                    DialogResolution resolution = new DialogResolution();
                    yield return Dialog.Show(resolution, null,
                        "Please fill out your paypal/redemption email for receipt upon redemption.",
                        string.Empty, string.Empty, string.Empty,
                        string.Empty, string.Empty, string.Empty,
                        string.Empty, false, false, false,
                        false, true, true);
                    // Cancel ends here; any other answer, Ok included, opens the profile editor.
                    if (resolution.Option == DialogButtonOption.Cancel)
                    {
                        yield break;
                    }
                    NavigationBar
                        .GetInstance()
                        .LoadSceneAsync("EditProfileScreen", true);
                    yield break;
                default:
                    print("Default");
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// With checkIfGlobalOrUniqueCodes true, the Global_Code and Unique_Codes pathways only
        /// open the barcode view and stop; Redeem runs later, when RedeemFromBarcode is triggered.
        /// Every other pathway, and every call with false, goes straight to Redeem.
        /// </summary>
        private IEnumerator StartRedemption(bool checkIfGlobalOrUniqueCodes)
        {
            if (checkIfGlobalOrUniqueCodes)
            {
                if (_lootType.GetPathwayType() == LootType.RedemptionPathway.Global_Code ||
                    _lootType.GetPathwayType() == LootType.RedemptionPathway.Unique_Codes)
                {
                    BarcodeView.SetActive(true);
                    if (_lootType.GetPathwayType() == LootType.RedemptionPathway.Global_Code)
                    {
                        // A global code is shown as text only; no barcode image is made for it.
                        CodeText.text = _lootType.global_code;
                    }
                    else
                    {
                        // Redeem picks the same index 0, so the code shown here is the one later
                        // posted.
                        string code = _inventoryItem.unused_codes.Count > 0 ? _inventoryItem.unused_codes[0] : string.Empty;
                        StaticMethodsSeek.SLog(this, "code: ");
                        StaticMethodsSeek.SLog(this, "code: " + code);
                        // With no unused code the barcode view stays open, its image untouched,
                        // and nothing is redeemed.
                        if (StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(code)) yield break;
                        // Encodes the code as a 260 by 128 Code 128 barcode. The one texture feeds
                        // both the Image sprite (centred pivot, 100 pixels per unit) and the
                        // RawImage.
                        Texture2D encoded = StaticMethodsSeek.GenerateBarcode(code, BarcodeFormat.CODE_128, 260, 128);
                        Rect rec = new Rect(0, 0, encoded.width, encoded.height);
                        BarcodeImage.sprite = Sprite.Create(encoded, rec, new Vector2(0.5f, 0.5f), 100.0f);
                        BarcodeImageRawImage.texture = encoded;
                    }

                    yield break;
                }
            }

            yield return Redeem();
        }

        /// <summary>
        /// Posts the redemption, then updates the UI according to the outcome. The code sent
        /// depends on the pathway: the first unused code for Unique_Codes, the global code for
        /// Global_Code, and an empty string for the rest. The list is reloaded at the end whether
        /// or not the post succeeded.
        /// </summary>
        public IEnumerator Redeem()
        {
            var successChecker = new BoolWrapper();
            // The flag starts true, so every success check below rests on what PostRedeemOffer
            // leaves in it.
            successChecker.WasSuccessful = true;

            // Filled by the API call; only the Satchel branch shows it.
            var prizeList = new List<InventoryItem>();

            var code = string.Empty;
            switch (_lootType.GetPathwayType())
            {
                case LootType.RedemptionPathway.Unique_Codes:
                    code = _inventoryItem.unused_codes.Count > 0 ? _inventoryItem.unused_codes[0] : string.Empty;
                    break;
                case LootType.RedemptionPathway.Global_Code:
                    code = !StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(_lootType.global_code)
                        ? _lootType.global_code
                        : string.Empty;
                    break;
            }

            yield return API.PostRedeemOffer(prizeList, _lootType.internal_name, code, successChecker);

            if (successChecker.WasSuccessful &&
                _lootType.GetPathwayType() == LootType.RedemptionPathway.Unique_Codes)
            {
                // After a unique code is redeemed, the barcode sprite is swapped for a blank 256
                // by 256 texture so the spent code is not shown again.
                Texture2D encoded = new Texture2D(256, 256);
                Rect rec = new Rect(0, 0, encoded.width, encoded.height);
                BarcodeImage.sprite = Sprite.Create(encoded, rec, new Vector2(0.5f, 0.5f), 100.0f);
            }

            // The amount is read before any reload, so a count of 1 removes the cell and 2 keeps
            // it. A failed redeem keeps the cell.
            if (successChecker.WasSuccessful && _inventoryItem.amount < 2)
            {
                Destroy(PrizeCell);
            }
            
            // Satchel redemptions show the prizes the server returned in prizeList.
            if (successChecker.WasSuccessful && _lootType.GetPathwayType() == LootType.RedemptionPathway.Satchel)
            {
                string message = "Your Collected Prizes";
                yield return PrizeDialog.Show(message, lootList: prizeList);
            }

            // Mail and Cashier redemptions show the loot type's own success text instead of a
            // prize list.
            if (successChecker.WasSuccessful && (_lootType.GetPathwayType() == LootType.RedemptionPathway.Mail ||
                _lootType.GetPathwayType() == LootType.RedemptionPathway.Cashier))
            {
                DialogResolution resolution = new DialogResolution();
                yield return Dialog.Show(resolution, null, _lootType.GetRedemptionSuccessString(),
                    string.Empty,
                    string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, false,
                    false, false, true, false);
            }

            // Rebuilds the stash list so amounts and removed rows match the server.
            yield return DataListView.DataContainer();
        }

        public void Share()
        {
            print("Share Tapped");
        }

        public void CloseModal()
        {
            RootModalView.SetActive(false);
        }

        public void CloseBarcode()
        {
            BarcodeView.SetActive(false);
        }

        /// <summary>
        /// StartCoroutine runs Redeem up to its first yield before returning, so the barcode view
        /// closes while the post is still pending.
        /// </summary>
        public void RedeemFromBarcode()
        {
            StartCoroutine(Redeem());
            CloseBarcode();
        }
    }
}
