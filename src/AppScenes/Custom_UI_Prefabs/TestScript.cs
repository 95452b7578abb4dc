/*
 * Test component that shows a custom dialog on request and then branches on the button the player
 * picked. ShowDialog starts DialogAction as a coroutine, which waits for the dialog to resolve and
 * then reads the option stored in the resolution object.
 */
using UnityEngine;

namespace AppScenes.Custom_UI_Prefabs
{
    public class TestScript : MonoBehaviour {
        public Transform ParentCanvas;
        /// <summary>
        /// Overrides any inspector value with this object's own transform.
        /// </summary>
        private void Start() {
            ParentCanvas = transform;
        }

        public void ShowDialog() {
            StartCoroutine(DialogAction());
        }

        public System.Collections.IEnumerator DialogAction()
        {
            var resolution = new CustomUI.DialogResolution();
            // Passes a null title and message and empty button texts; the resolution object
            // receives the chosen option once the dialog closes.
            yield return CustomUI.Dialog.Show(resolution, 
                                              null, 
                                              null,
                                              string.Empty, 
                                              string.Empty, 
                                              string.Empty,
                                              string.Empty,
                                              string.Empty,
                                              string.Empty,
                                              string.Empty,
                                              false, false, false, false, true, true, false,
                                              TouchScreenKeyboardType.Default);

            // Each named option is accepted with no action, and any other value throws.
            switch (resolution.Option)
            {
                case CustomUI.DialogButtonOption.NotSet:
                    break;
                case CustomUI.DialogButtonOption.Ok:
                    break;
                case CustomUI.DialogButtonOption.Cancel:
                    break;
                case CustomUI.DialogButtonOption.CustomAction:
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
