using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The app-wide navigation bar: header, compass button, scene loading and the back stack.
/// </summary>
public class NavigationBar : MonoBehaviour
{
    public enum LeftButtonStyle
    {
        None,
        Back
    }

    public enum RightButtonStyle
    {
        None,
        Custom
    }

    public enum CompassButtonStyle
    {
        Compass,
        Close
    }

    public static Color LightTextColor = Color.white;

    public InputField _inputFieldSearch;
    public bool _shouldOverrideAndRemoveRightNavButton;
    public bool allowsEmptySearch;
    public CompassButtonStyle CompassStyle;
    public bool IsNavBarVisible;

    public static NavigationBar GetInstance()
    {
        return default;
    }

    public static void RestartWithScene(string sceneName)
    {
    }

    public IEnumerator FinishStartup()
    {
        yield break;
    }

    public Compass GetCompass()
    {
        return default;
    }

    public void LoadSceneAsync(string sceneName, bool showLoadingDialog = false, string loadingTitle = null,
        string loadingTip = null, string loadingBackground = null)
    {
    }

    public void NavigateBack()
    {
    }

    public void PushCurrentSceneToNavigateBackStack()
    {
    }

    public void RemoveLastSceneFromNavigationBackStack()
    {
    }

    public void SetupNavBarSearch(bool showSearch, SearchBarUnityEvent searchEvent, bool continuousSearchResults,
        string placeholderText)
    {
    }

    public void SetCustomRightNavButton(string text)
    {
    }

    public void SetHeaderTitle(string title)
    {
    }

    public void ShowNavBar(bool show)
    {
    }

    public void ShowHeaderBar(bool show, bool animate = true)
    {
    }

    public void SetCompassButtonStyle(CompassButtonStyle style)
    {
    }

    public void SetLeftButtonStyle(LeftButtonStyle style)
    {
    }

    public void SetRightButtonStyle(RightButtonStyle style)
    {
    }

    public void SetSceneController(GameObject controller)
    {
    }

    public void SetLoadingTipText(string text)
    {
    }

    public void SetSceneLoadingBackgroundImage(Sprite sprite)
    {
    }

    public void SetSceneLoadingTitle(string title)
    {
    }

    public void SetCompassOpacity(float opacity)
    {
    }

    public void SetNavBarColor(Color background, Color text)
    {
    }

    public void UpdateProfileImage()
    {
    }
}
