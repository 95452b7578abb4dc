/*
 * Builds a prize screen and holds a caller until it is closed. The setters fill the texts, add one
 * row per prize copied from the template and wire each button. ShowPrizeScreen then activates the
 * object and yields each frame until a wired button's listener sets _closed. Only buttons passed
 * through SetButton end the wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Objects.stash;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace AppScenes.Prize.Scripts
{
    /// <summary>
    /// The prize screen that PrizeDialog shows: header, description, the list of prizes and up to three
    /// buttons. Each button runs its action, if it has one, and closes the screen.
    /// </summary>
    public class PrizeScreenController : MonoBehaviour
    {
        [SerializeField] private Text _header;
        [SerializeField] private Text _description;
        [SerializeField] private Transform _prizeList;
        [Tooltip("An inactive row with an Image child Icon and a Text child Amount, copied for each prize.")]
        [SerializeField] private GameObject _prizeTemplate;
        [SerializeField] private Button _shareButton;
        [SerializeField] private Button _stashButton;
        [SerializeField] private Button _exitButton;

        /// <summary>
        /// Set by a wired button after its action runs; the loop in ShowPrizeScreen ends on it.
        /// </summary>
        private bool _closed;

        public void SetPrizeScreenHeader(string text)
        {
            _header.text = text;
        }

        public void SetPrizeScreenDescription(string text)
        {
            _description.text = text;
        }

        public void SetPrizeList(List<InventoryItem> prizes)
        {
            // A null list adds no rows and leaves the list as it is.
            if (prizes == null)
            {
                return;
            }
            foreach (var prize in prizes)
            {
                // The copy starts inactive like the template, so it is switched on next; false
                // keeps the template's local layout under _prizeList.
                var row = Instantiate(_prizeTemplate, _prizeList, false);
                row.SetActive(true);
                // The count is shown after an x, so an amount of 3 reads "x3".
                row.transform.Find("Amount").GetComponent<Text>().text = "x" + prize.amount;
                StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(row.transform.Find("Icon").GetComponent<Image>(),
                    prize.loot_type.icon_url));
            }
        }

        public void SetShareButton(bool show, Action onClick)
        {
            SetButton(_shareButton, show, onClick);
        }

        public void SetStashButton(bool show, Action onClick)
        {
            SetButton(_stashButton, show, onClick);
        }

        public void SetExitButton(bool show, Action onClick)
        {
            SetButton(_exitButton, show, onClick);
        }

        private void SetButton(Button button, bool show, Action onClick)
        {
            // A hidden button still gets the listener and closes the screen if it is shown later.
            button.gameObject.SetActive(show);
            button.onClick.AddListener(() =>
            {
                // A null action only closes the screen. The action runs before _closed is set, so
                // it finishes before the caller's wait ends.
                onClick?.Invoke();
                _closed = true;
            });
        }

        /// <summary>
        /// Shows the screen until the user closes it with one of its buttons.
        /// </summary>
        public IEnumerator ShowPrizeScreen()
        {
            gameObject.SetActive(true);
            while (!_closed)
            {
                // This waits one frame per pass, so the caller resumes on the frame after a click.
                yield return null;
            }
        }
    }
}
