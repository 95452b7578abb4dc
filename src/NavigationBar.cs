using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Network;
using CustomUI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;

/// <summary>
/// The app-wide navigation bar: header, compass button, scene loading and the back stack.
/// One instance lives across scenes; each scene's NavBarSettings configures it.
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

    private const string PrefabPath = "Prefabs/NavigationBar";
    private const string DefaultMainScene = "FeedScene";

    public static Color LightTextColor = Color.white;

    private static NavigationBar _instance;

    public InputField _inputFieldSearch;
    public bool _shouldOverrideAndRemoveRightNavButton;
    public bool allowsEmptySearch;
    public CompassButtonStyle CompassStyle;
    public bool IsNavBarVisible;

    [SerializeField] private SlideContentController _headerBar;
    [SerializeField] private Text _headerTitle;
    [SerializeField] private GameObject _navBar;
    [SerializeField] private Button _leftButton;
    [SerializeField] private Button _customRightButton;
    [SerializeField] private Compass _compass;
    [SerializeField] private Image _profileImage;
    [Tooltip("The tab buttons of the bar, each named after the main scene it opens.")]
    [SerializeField] private List<Button> _mainSceneButtons = new List<Button>();
    [Header("Loading Dialog")]
    [SerializeField] private GameObject _loadingDialog;
    [SerializeField] private Text _loadingTitle;
    [SerializeField] private Text _loadingTip;
    [SerializeField] private Image _loadingBackground;

    private readonly List<string> _backStack = new List<string>();
    private GameObject _sceneController;
    private string _sceneLoadingTitle;
    private string _sceneLoadingTip;
    private Sprite _sceneLoadingBackground;
    private bool _headerShown;

    public static NavigationBar GetInstance()
    {
        return _instance;
    }

    /// <summary>
    /// Creates the bar when there is none yet, then loads sceneName again so its NavBarSettings find it.
    /// </summary>
    public static void RestartWithScene(string sceneName)
    {
        if (_instance == null)
        {
            Instantiate(Resources.Load<GameObject>(PrefabPath));
        }
        SceneManager.LoadScene(sceneName);
    }

    private void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
        IsNavBarVisible = _navBar.activeSelf;
        _headerShown = _headerBar.gameObject.activeSelf;

        foreach (var button in _mainSceneButtons)
        {
            var sceneName = button.name;
            button.onClick.AddListener(() => OpenMainScene(sceneName));
        }
    }

    private void Start()
    {
        UpdateProfileImage();
    }

    /// <summary>
    /// After sign-in: shows the user's image, fills the user's caches and opens the main scene the user
    /// saw last, else the feed.
    /// </summary>
    public IEnumerator FinishStartup()
    {
        UpdateProfileImage();
        _backStack.Clear();
        yield return FillUserCaches();
        yield return LoadScene(LastMainScene(), true, null, null, null);
    }

    /// <summary>
    /// Fills the caches that the first screens read at once: whom the user follows, who follows the
    /// user, and the user's inventory.
    /// </summary>
    public static IEnumerator FillUserCaches()
    {
        yield return API.FetchFollows(false, false, null);
        yield return API.GetUnresolvedFollows(false, false, null);
        yield return API.FetchUsersInventory(null, null, false);
    }

    /// <summary>
    /// A tab of the bar: remembers the scene as the one to start in, and starts a fresh back stack.
    /// </summary>
    public void OpenMainScene(string sceneName)
    {
        PlayerPrefsSeek.saveLastMainNavBarScene(sceneName);
        StaticMethodsSeek.UserForProfile = null;
        _backStack.Clear();
        LoadSceneAsync(sceneName);
    }

    public Compass GetCompass()
    {
        return _compass;
    }

    /// <summary>
    /// Empty loading texts and background fall back to those the current scene's NavBarSettings set;
    /// loadingBackground is a Resources path.
    /// </summary>
    public void LoadSceneAsync(string sceneName, bool showLoadingDialog = false, string loadingTitle = null,
        string loadingTip = null, string loadingBackground = null)
    {
        StartCoroutine(LoadScene(sceneName, showLoadingDialog, loadingTitle, loadingTip, loadingBackground));
    }

    private IEnumerator LoadScene(string sceneName, bool showLoadingDialog, string loadingTitle, string loadingTip,
        string loadingBackground)
    {
        if (showLoadingDialog)
        {
            _loadingTitle.text = string.IsNullOrEmpty(loadingTitle) ? _sceneLoadingTitle : loadingTitle;
            _loadingTip.text = string.IsNullOrEmpty(loadingTip) ? _sceneLoadingTip : loadingTip;
            _loadingBackground.sprite = string.IsNullOrEmpty(loadingBackground)
                ? _sceneLoadingBackground
                : Resources.Load<Sprite>(loadingBackground);
            _loadingDialog.SetActive(true);
        }

        yield return SceneManager.LoadSceneAsync(sceneName);
        _loadingDialog.SetActive(false);
    }

    /// <summary>
    /// Goes to the scene pushed last; with an empty stack, to the main scene the user saw last.
    /// </summary>
    public void NavigateBack()
    {
        var sceneName = LastMainScene();
        if (_backStack.Count > 0)
        {
            sceneName = _backStack[_backStack.Count - 1];
            _backStack.RemoveAt(_backStack.Count - 1);
        }
        LoadSceneAsync(sceneName);
    }

    public void PushCurrentSceneToNavigateBackStack()
    {
        _backStack.Add(SceneManager.GetActiveScene().name);
    }

    public void RemoveLastSceneFromNavigationBackStack()
    {
        if (_backStack.Count > 0)
        {
            _backStack.RemoveAt(_backStack.Count - 1);
        }
    }

    private static string LastMainScene()
    {
        var sceneName = PlayerPrefsSeek.getLastMainNavBarScene();
        return sceneName.ThisStringIsNullOrWhiteSpace() ? DefaultMainScene : sceneName;
    }

    /// <summary>
    /// Shows the search field when asked and sends the typed text to searchEvent: on every change when
    /// continuous, else when the edit ends. An empty text is sent only while allowsEmptySearch is set.
    /// </summary>
    public void SetupNavBarSearch(bool showSearch, SearchBarUnityEvent searchEvent, bool continuousSearchResults,
        string placeholderText)
    {
        _inputFieldSearch.onValueChanged.RemoveAllListeners();
        _inputFieldSearch.onEndEdit.RemoveAllListeners();
        _inputFieldSearch.SetTextWithoutNotify(string.Empty);
        _inputFieldSearch.placeholder.GetComponent<Text>().text = placeholderText;
        _inputFieldSearch.gameObject.SetActive(showSearch);
        if (!showSearch || searchEvent == null)
        {
            return;
        }

        UnityEvent<string> searchTrigger = continuousSearchResults ? _inputFieldSearch.onValueChanged : _inputFieldSearch.onEndEdit;
        searchTrigger.AddListener(text =>
        {
            if (text.Length > 0 || allowsEmptySearch)
            {
                searchEvent.Invoke(text);
            }
        });
    }

    public void SetCustomRightNavButton(string text)
    {
        _customRightButton.GetComponentInChildren<Text>(true).text = text;
    }

    /// <summary>
    /// The custom right button: runs NavBarOnClickCustom of the scene controller that NavBarSettings named.
    /// </summary>
    public void OnClickCustomRightButton()
    {
        if (_sceneController == null)
        {
            return;
        }
        _sceneController.SendMessage("NavBarOnClickCustom", SendMessageOptions.DontRequireReceiver);
    }

    public void SetHeaderTitle(string title)
    {
        _headerTitle.text = title;
    }

    public void ShowNavBar(bool show)
    {
        _navBar.SetActive(show);
        IsNavBarVisible = show;
    }

    public void ShowHeaderBar(bool show, bool animate = true)
    {
        if (show == _headerShown)
        {
            return;
        }
        _headerShown = show;
        if (show)
        {
            _headerBar.Show(animate);
        }
        else
        {
            _headerBar.Hide(animate);
        }
    }

    /// <summary>
    /// Any style but Compass stops following the heading and straightens the button once.
    /// </summary>
    public void SetCompassButtonStyle(CompassButtonStyle style)
    {
        CompassStyle = style;
        _compass.StraightenButtonOut = style != CompassButtonStyle.Compass;
    }

    public void SetLeftButtonStyle(LeftButtonStyle style)
    {
        _leftButton.gameObject.SetActive(style == LeftButtonStyle.Back);
    }

    public void SetRightButtonStyle(RightButtonStyle style)
    {
        _customRightButton.gameObject.SetActive(style == RightButtonStyle.Custom && !_shouldOverrideAndRemoveRightNavButton);
    }

    public void SetSceneController(GameObject controller)
    {
        _sceneController = controller;
    }

    public void SetLoadingTipText(string text)
    {
        _sceneLoadingTip = text;
    }

    public void SetSceneLoadingBackgroundImage(Sprite sprite)
    {
        _sceneLoadingBackground = sprite;
    }

    public void SetSceneLoadingTitle(string title)
    {
        _sceneLoadingTitle = title;
    }

    public void SetCompassOpacity(float opacity)
    {
        var compassImage = _compass.GetComponent<Image>();
        var color = compassImage.color;
        color.a = opacity;
        compassImage.color = color;
    }

    public void SetNavBarColor(Color background, Color text)
    {
        _headerBar.GetComponent<Image>().color = background;
        _headerTitle.color = text;
    }

    /// <summary>
    /// Shows the signed-in user's profile image on the bar's profile tab.
    /// </summary>
    public void UpdateProfileImage()
    {
        var user = CurrentUser.GetUser();
        if (user != null)
        {
            StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(_profileImage, user.profile_image));
        }
    }
}
