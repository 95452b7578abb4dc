using System;
using System.Collections;
using System.Collections.Generic;
using Objects.stash;
using UnityEngine;

namespace AppScenes.Prize.Scripts
{
    /// <summary>
    /// The prize screen that PrizeDialog shows: header, description, the list of prizes and up to three
    /// buttons.
    /// </summary>
    public class PrizeScreenController : MonoBehaviour
    {
        public void SetPrizeScreenHeader(string text)
        {
        }

        public void SetPrizeScreenDescription(string text)
        {
        }

        public void SetPrizeList(List<InventoryItem> prizes)
        {
        }

        public void SetShareButton(bool show, Action onClick)
        {
        }

        public void SetStashButton(bool show, Action onClick)
        {
        }

        public void SetExitButton(bool show, Action onClick)
        {
        }

        public IEnumerator ShowPrizeScreen()
        {
            yield break;
        }
    }
}
