using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Objects.stash;
using AppScenes.Prize.Scripts;
using System;

/// <summary>
/// Shows the prize screen prefab, waits for its controller to finish, then destroys it.
/// </summary>
public class PrizeDialog : MonoBehaviour
{
    private const string PrizePrefab = "Prefabs/Panels/RedemptionPrizeScreen";

    public static IEnumerator Show(
            string titleText = null, 
            string messageText = null, 
            List<InventoryItem> lootList = null,
            bool showShareButton = false,
            Action shareButtonActionOverride = null,
            bool showStashButton = false,
            Action stashButtonActionOverride = null,
            bool showExitButton = true,
            Action exitButtonActionOverride = null)
    {

        // instantiate the prefab and place it on the canvas.
        var prizeDialogPrefab = Resources.Load<GameObject>(PrizePrefab); // instance of the prefab from resources folder
        // Instantiated without a parent, unlike Dialog, which attaches itself to a Canvas it
        // finds.
        var prizeDialog = Instantiate<GameObject>(prizeDialogPrefab, Vector3.zero, Quaternion.identity);
        var prizeScreenController = prizeDialog.GetComponent<PrizeScreenController>();

        prizeScreenController.SetPrizeScreenHeader(titleText);
        prizeScreenController.SetPrizeScreenDescription(messageText);

        // Set image and quantity text / visibility for each loot item
        prizeScreenController.SetPrizeList(lootList);

        // Set share button if active, adding optional override if provided
        prizeScreenController.SetShareButton(showShareButton, shareButtonActionOverride);

        // Set stash button if active, adding optional override if provided
        prizeScreenController.SetStashButton(showStashButton, stashButtonActionOverride);

        // Set exit button if active, adding optional override if provided
        prizeScreenController.SetExitButton(showExitButton, exitButtonActionOverride);

        // Show ends only after the controller's coroutine completes, and the screen is destroyed
        // only after that.
        yield return prizeScreenController.ShowPrizeScreen();

        Destroy(prizeDialog);
    }
}
