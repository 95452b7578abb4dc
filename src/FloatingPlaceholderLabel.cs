/*
 * Moves an input field's placeholder label out of the way. While the field is focused or holds
 * text, the label shrinks to font size 24 and moves to the upper left. When the field is empty and
 * unfocused, it returns to the size and alignment recorded at Start.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FloatingPlaceholderLabel : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    public InputField inputField;
    public Text placeholderText;

    private bool inputSelected;
    private int defaultFontSize;
    private TextAnchor defaultAlignment;

    // Use this for initialization
    public void Start()
    {
        // The defaults and the value-changed listener are set up only when a placeholder is
        // assigned. The inputField must also be assigned by then.
        if (placeholderText != null)
        {
            defaultFontSize = placeholderText.fontSize;
            defaultAlignment = placeholderText.alignment;
            inputField.onValueChanged.AddListener(delegate { UpdatePlaceholderLabel(); });
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        inputSelected = true;
        UpdatePlaceholderLabel();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        inputSelected = false;
        UpdatePlaceholderLabel();
    }

    public void UpdatePlaceholderLabel()
    {
        // For example, a field that is deselected but holds "abc" keeps the small upper-left
        // label.
        if (!inputSelected && inputField.text == string.Empty)
        {
            placeholderText.fontSize = defaultFontSize;
            placeholderText.alignment = defaultAlignment;
        }
        else
        {
            placeholderText.fontSize = 24;
            placeholderText.alignment = TextAnchor.UpperLeft;
        }
    }
}
