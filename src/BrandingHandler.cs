/*
 * Applies a user's branded colour to UI elements. In Awake, it uses the user whose profile is
 * being shown, or the current user otherwise, and acts only if that user has a branded colour. In
 * that case it swaps in a white material and, in brandedColor style, tints the element with the
 * colour. The static helpers apply the same material and tint to any given object.
 */
using UnityEngine;
using UnityEngine.UI;

public class BrandingHandler : MonoBehaviour
{
    public bool setOnTextElement;
    public bool setOnImageElement;
    public ElementStyle style;
    MinimalUser userObject;

    void Awake()
    {
        // A profile user takes precedence, so other users' profiles show their own branding rather
        // than the viewer's.
        userObject = Utils.StaticMethodsSeek.UserForProfile;
        if(userObject == null)
        {
            userObject = CurrentUser.GetUser();
        }
        Material brandedMaterial = Resources.Load<Material>("Materials/color_seek_white");
        Material defaultMaterial = Resources.Load<Material>("Materials/color_seek_gray_vdark");
        // When the branded colour is blank, nothing is changed and every element keeps the
        // material set in the scene.
        if (!Utils.StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(userObject.branded_color))
        {
            // defaultColor only swaps the material and leaves the colour alone, and its image
            // target is a child named "Image", not this object.
            if (style == ElementStyle.defaultColor)
            {
                if (setOnTextElement)
                {
                    GetComponent<Text>().material = brandedMaterial;  
                }
                if (setOnImageElement)
                {
                    transform.Find("Image").GetComponent<Image>().material = brandedMaterial;
                }
            }
            // brandedColor tints with the parsed hex colour, and here the image is this object's
            // own Image component.
            if (style == ElementStyle.brandedColor)
            {
                if (setOnTextElement)
                {
                    GetComponent<Text>().material = brandedMaterial;
                    GetComponent<Text>().color = ColorsUtils.HexToColor(userObject.branded_color);
                }
                if (setOnImageElement)
                {
                    GetComponent<Image>().material = brandedMaterial;
                    GetComponent<Image>().color = ColorsUtils.HexToColor(userObject.branded_color);
                }
            }
        }
    }

    /// <summary>
    /// Unlike Awake, these helpers do not check for a blank branded colour, so callers should pass
    /// a user who has one.
    /// </summary>
    public static void SetImageBranded(GameObject gameObject, MinimalUser userObject)
    {
        Material brandedMaterial = Resources.Load<Material>("Materials/color_seek_white");
        gameObject.GetComponent<Image>().material = brandedMaterial;
        gameObject.GetComponent<Image>().color = ColorsUtils.HexToColor(userObject.branded_color);
    }
    public static void SetTextBranded(GameObject gameObject, MinimalUser userObject)
    {
        Material brandedMaterial = Resources.Load<Material>("Materials/color_seek_white");
        gameObject.GetComponent<Text>().material = brandedMaterial;
        gameObject.GetComponent<Text>().color = ColorsUtils.HexToColor(userObject.branded_color);
    }

    void Update()
    {

    }

    public enum ElementStyle
    {
        brandedColor,
        defaultColor
    }
}
