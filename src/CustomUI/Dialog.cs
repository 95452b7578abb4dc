/*
 * Builds a modal dialog from the "Prefabs/Panels/Dialog" resource on the first Canvas found, fills
 * its title, message, optional image, up to three inputs and three buttons, and then waits as a
 * coroutine until one of its buttons is clicked. Button listeners write the chosen option to a
 * shared static field, and each dialog copies that value into its own local for its wait. When a
 * caller passes a DialogResolution, the option and any shown input texts are copied into it. The
 * dialog can slide out if the prefab has a SlideContentController, and it is then destroyed.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Vector3 = UnityEngine.Vector3;

namespace CustomUI
{

    /// <summary>
    /// Static helpers and a coroutine, Show, that the caller runs with StartCoroutine. The result
    /// comes back only through the DialogResolution argument.
    /// </summary>
    [Serializable()]
    public class Dialog : MonoBehaviour
    {
        /// <summary>
        /// Shared by every open dialog. Show resets it to NotSet, and any button listener sets it;
        /// each dialog's own buttons then copy it for that dialog's wait in Show.
        /// </summary>
        private static DialogButtonOption _option;

        /// <summary>
        /// These names are the child objects looked up under the prefab's "Panel". SetupButton also
        /// uses the button keys to decide which option a click reports.
        /// </summary>
        protected static string KeyInputOne       = "InputOne";
        protected static string KeyInputTwo       = "InputTwo";
        protected static string KeyInputThree     = "InputThree";
        protected static string KeyButtonOne      = "ButtonOne";
        protected static string KeyButtonTwo      = "ButtonTwo";
        protected static string KeyButtonThree    = "ButtonThree";

        public static IEnumerator Show(
            DialogResolution resolution = null,
            string titleText = null,
            string messageText = null,
            string imageUrl = "",
            string inputOnePlaceholderText = "",
            string inputTwoPlaceholderText = "",
            string inputThreePlaceholderText = "",
            string buttonOneText = "",
            string buttonTwoText = "",
            string buttonThreeText = "",
            bool showImage = false,
            bool showInputOne = false,
            bool showInputTwo = false,
            bool showInputThree = false,
            bool showButtonOne = true,
            bool showButtonTwo = true,
            bool showButtonThree = false,
            TouchScreenKeyboardType inputOneType = TouchScreenKeyboardType.Default)
        {
            // Long messages are cut to their first 500 characters, so a 620-character message
            // keeps characters 0 to 499. A null message skips this check and is hidden below.
            if (messageText != null && messageText.Length > 500)
            {
                //clamp size over at 500 as per request
                messageText = messageText.Substring(0, 500);
            }

            // A null or empty title or message hides that text object. It does not keep the
            // prefab's default text.
            bool showTitle = !String.IsNullOrEmpty(titleText);
            bool showMessage = !String.IsNullOrEmpty(messageText);

            // make sure there is a canvas.
            var Canvas = FindObjectOfType<Canvas>();

            if (!Canvas)
            {
                // With no canvas, no dialog is created. The caller's resolution is still marked
                // Cancel, so code that checks it after the coroutine ends sees a finished result.
                if (resolution != null)
                {
                    resolution.Option = DialogButtonOption.Cancel;
                }
                Debug.LogError("There was no canvas to place the dialog on!");
                yield break;
            }

            _option = DialogButtonOption.NotSet;
            var dialogPrefab = (GameObject)Instantiate(Resources.Load("Prefabs/Panels/Dialog"), Vector3.zero, Quaternion.identity);

            // Instantiate as child of Canvas
            dialogPrefab.transform.SetParent(Canvas.transform, false);
            // All later Find calls are relative to this "Panel" child, so the prefab must keep
            // these child names.
            Transform _dialog = dialogPrefab.transform.Find("Panel").transform;

            // Check if animated
            SlideContentController slideController = dialogPrefab.GetComponent<SlideContentController>();
            // Without this component, the dialog appears at once and is destroyed right after the
            // click, with no slide in or out.
            if (slideController != null)
            {
                slideController.SetCanvas(Canvas);
            }

            if (_dialog == null)
            {
                yield break;
            }
      
            var title = _dialog.Find("Title").gameObject;
        
            SetupText(_dialog, showTitle, "Title", titleText);
            SetupText(_dialog, showMessage, "Message", messageText);
            SetupImage(_dialog, showImage, "ImageHolder", "image",imageUrl);

            var inputOne = null as GameObject;
            var inputTwo = null as GameObject;
            var inputThree = null as GameObject;

            // Only the first input receives a keyboard type. The other two use SetupInput's
            // default.
            if (showInputOne)
            {
                inputOne = _dialog.Find(KeyInputOne).gameObject;
                SetupInput(inputOne, inputOnePlaceholderText, inputOneType);
            }
        
            if (showInputTwo)
            {
                inputTwo = _dialog.Find(KeyInputTwo).gameObject;
                SetupInput(inputTwo, inputTwoPlaceholderText);
            }

            if (showInputThree)
            {
                inputThree = _dialog.Find(KeyInputThree).gameObject;
                SetupInput(inputThree, inputThreePlaceholderText);
            }

            // Button Fields
            SetupButton(_dialog, showButtonOne, KeyButtonOne, buttonOneText);
            SetupButton(_dialog, showButtonTwo, KeyButtonTwo, buttonTwoText);
            SetupButton(_dialog, showButtonThree, KeyButtonThree, buttonThreeText);

            if (slideController != null)
            {
                // Slide the dialog in
                slideController.Show(true);
            }

            // This dialog's own buttons copy the clicked option, so a click on another dialog
            // does not end this wait.
            var option = DialogButtonOption.NotSet;
            // These listeners are added after SetupButton's, so when a button is clicked the
            // shared option has already been set by the time they copy it.
            foreach (var key in new[] { KeyButtonOne, KeyButtonTwo, KeyButtonThree })
                _dialog.Find(key).GetComponent<Button>().onClick.AddListener(() => option = _option);

            // Polls every 0.05 s with no timeout. The coroutine stays here until one of its
            // buttons is clicked.
            while (option == DialogButtonOption.NotSet)
            {
                // listen for a button click
                yield return new WaitForSeconds(0.05f);
            }

            // A new result is built and then copied into the caller's object, so the caller keeps
            // its reference. Inputs that were not shown leave their text null.
            if (resolution != null)
            {
                var theResult = new DialogResolution(option);

                if (showInputOne && inputOne != null)
                {
                    theResult.SetInputOneText(inputOne.GetComponent<InputField>().text);
                }

                if (showInputTwo && inputTwo != null)
                {
                    theResult.SetInputTwoText(inputTwo.GetComponent<InputField>().text);
                }

                if (showInputThree && inputThree != null)
                {
                    theResult.SetInputThreeText(inputThree.GetComponent<InputField>().text);
                }

                resolution.CopyFrom(theResult);
            }

            if (slideController != null)
            {
                // Hide dialog first before destroying object
                slideController.Hide(true);
                // Waits one frame at a time until the slide-out deactivates the object, or until
                // the object is gone.
                while (dialogPrefab != null && dialogPrefab.activeSelf)
                {
                    yield return null;
                }
            }

            Destroy(dialogPrefab);
        }

        /// <summary>
        /// The holder is activated only when showImage is true and a URL is given. The image then
        /// loads asynchronously in a coroutine started on the Image component, so loading stops if
        /// that object is destroyed.
        /// </summary>
        public static void SetupImage(Transform dialog, bool showImage, string idNameOfImageHolderUi, string idNameOfImageUi, string imageUrl)
        {
            if (!showImage || String.IsNullOrEmpty(imageUrl))
            {
                return;
            }

            var imageHolderUi = dialog.Find(idNameOfImageHolderUi).gameObject;
            imageHolderUi.SetActive(true);

            //image ui is now image holder, get actual image from imageholderui
            var imageUi = imageHolderUi.transform.Find(idNameOfImageUi).gameObject.GetComponent<Image>();
            if (imageUi != null)
            {
                imageUi.StartCoroutine(StaticMethodsSeek.SetImageFromURL(imageUrl, imageUi));
            }
        }

        /// <summary>
        /// An empty label keeps the prefab's text. ButtonOne reports Ok, ButtonTwo reports Cancel,
        /// and ButtonThree reports CustomAction. Any other key gets no listener. Every call adds
        /// another listener, so calling this twice on the same button reports the option twice.
        /// </summary>
        public static void SetupButton(Transform dialog, bool showButton, string idNameOfButtonUi, string textToSetToButton)
        {
            var buttonUi = dialog.Find(idNameOfButtonUi).gameObject;
            buttonUi.SetActive(showButton);

            if (!String.IsNullOrEmpty(textToSetToButton))
            {
                buttonUi.GetComponentInChildren<Text>().text = textToSetToButton;
            }

            if (idNameOfButtonUi.Equals(KeyButtonOne))
            {
                buttonUi.GetComponent<Button>().onClick.AddListener(delegate () {
                    ButtonClick(DialogButtonOption.Ok);
                });
            }
            else if (idNameOfButtonUi.Equals(KeyButtonTwo))
            {
                buttonUi.GetComponent<Button>().onClick.AddListener(delegate () {
                    ButtonClick(DialogButtonOption.Cancel);
                });
            }
            else if (idNameOfButtonUi.Equals(KeyButtonThree))
            {
                buttonUi.GetComponent<Button>().onClick.AddListener(delegate () {
                    ButtonClick(DialogButtonOption.CustomAction);
                });
            }
            return;
        }

        /// <summary>
        /// Writes the shared static option that every open dialog's copy listeners read.
        /// </summary>
        public static void ButtonClick(DialogButtonOption buttonOption)
        {
            _option = buttonOption;
        }


        /// <summary>
        /// Always activates the input. The placeholder text and the keyboard type are applied only
        /// when the placeholder text is not empty.
        /// </summary>
        public static void SetupInput(GameObject input, string textToSetToInputPlaceholder = "", TouchScreenKeyboardType type = TouchScreenKeyboardType.Default)
        {
            input.SetActive(true);
            if (!String.IsNullOrEmpty(textToSetToInputPlaceholder))
            {
                input.GetComponent<InputField>().placeholder.GetComponent<Text>().text = textToSetToInputPlaceholder;
                input.GetComponent<InputField>().keyboardType = type;
            }
        }

        /// <summary>
        /// When the object is shown but the text is empty, the prefab's existing text stays. Show
        /// never reaches that case, because it derives the show flags from non-empty text.
        /// </summary>
        public static void SetupText(Transform dialog, bool showTextUi, string idNameOfTextUi, string textToSetToTextUi)
        {
            // set up the text ui.
            var txtUi = dialog.Find(idNameOfTextUi).gameObject;

            if (!showTextUi)
            {
                // not showing the text ui? hide it
                txtUi.SetActive(false);
            }
            else if (!String.IsNullOrEmpty(textToSetToTextUi))
            {
                // we are showing it.. does it have text?
                txtUi.GetComponent<Text>().text = textToSetToTextUi;
            }
        }
    }
}
