/*
 * Holds the outcome of one dialog: the option that was clicked and the text of up to three inputs.
 * Dialog.Show creates one with the chosen option, sets the texts of the shown inputs, and copies
 * it into the caller's object.
 */
using UnityEngine;

namespace CustomUI
{
    public class DialogResolution
    {
        public DialogButtonOption Option;
        public string InputOneText;
        public string InputTwoText;
        public string InputThreeText;

        public DialogResolution()
        {
            // NotSet marks a resolution that no dialog has filled yet.
            Option = DialogButtonOption.NotSet;
        }

        public DialogResolution(DialogButtonOption theOption)
        {
            Option = theOption;
        }

        public void SetInputOneText(string text)
        {
            InputOneText = text;
        }

        public void SetInputTwoText(string text)
        {
            InputTwoText = text;
        }

        public void SetInputThreeText(string text)
        {
            InputThreeText = text;
        }

        /// <summary>
        /// Overwrites all four fields, including setting a text to null when the source input was
        /// not shown.
        /// </summary>
        public void CopyFrom(DialogResolution copy)
        {
            Option = copy.Option;
            InputOneText = copy.InputOneText;
            InputTwoText = copy.InputTwoText;
            InputThreeText = copy.InputThreeText;
        }

    }
}
