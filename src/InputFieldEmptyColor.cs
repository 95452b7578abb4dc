/*
 * Colours an underline image by whether the attached InputField is empty when editing ends.
 * OnEndEdit looks the field up itself if Start has not run yet.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputFieldEmptyColor : MonoBehaviour
{
    [SerializeField]
    private Color emptyColor;
    [SerializeField]
    private Color filledColor;
    [SerializeField]
    private Image underlineImage;
    private InputField inputField;

    private void Start()
    {
        inputField = GetComponent<InputField>();
    }

    public void OnEndEdit()
    {
        if (inputField == null)
            inputField = GetComponent<InputField>();
        // Null or "" counts as empty, but whitespace alone counts as filled.
        if (string.IsNullOrEmpty(inputField.text))
        {
            underlineImage.color = emptyColor;
        }
        else
        {
            underlineImage.color = filledColor;
        }
    }
}
