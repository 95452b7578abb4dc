/*
 * Applies one scene's navigation-bar setup to the shared NavigationBar instance. In Awake it
 * closes any open compass menu and puts this scene's compass overlay in place, or removes the
 * previous one. In Start it sets the header, search, button styles, loading-screen content,
 * compass opacity and frame rate. If no NavigationBar exists when Start runs, the active scene
 * goes to NavigationBar.RestartWithScene and nothing is configured.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;

namespace AppScenes._Nav.Scripts
{
    public class NavBarSettings : MonoBehaviour
    {
        /// <summary>
        /// Passed straight to SetHeaderTitle in Start, and stays null when the scene sets no title.
        /// </summary>
        public string HeaderBarText = null;
        public bool hideHeader = false;
        public bool DontUseHeaderAnimation;
        public bool hideNavBar = false;
        public bool overrideAndRemoveRightNavButton = false;
        public bool shouldOverridePlayerFPSSettings = false;
        [Header("Custom Nav Bar Right Button Settings")]
        public string CustomText;
        [Header("Navigation Bar Settings")]
        public NavigationBar.LeftButtonStyle LeftButton;
        public NavigationBar.RightButtonStyle RightButton;
        public NavigationBar.CompassButtonStyle CompassButton;
        public GameObject ScreenController;

        [Header("Overlay Settings")]
        public GameObject CompassOverlayView;
        
        /// <summary>
        /// These three values feed the loading-screen setters at the end of Start.
        /// </summary>
        [Header("Loading Dialogue Settings")]
        [SerializeField]
        public Sprite SceneBackgroundImage;
        [SerializeField]
        public string SceneTip;
        [SerializeField]
        public string SceneName;

        [Header("Search Bar Settings")]
        public bool showSearch;
        public string SearchBarPlaceholderText = string.Empty;
        public bool continuousSearchResults; 
        // This can be used to generate a search query where you can return a new list as the search text changes
        public bool allowsEmptySearch;
        // If this is true, you can send a query with an empty string.
        public float compassOpacity = 1f;

        public SearchBarUnityEvent SearchEvent;
        
        // Use this for initialization
        private void Awake()
        {
            // Awake runs before Start, so a menu left open by the previous scene is closed and the
            // overlay replaced before this scene's styles are applied.
            NavigationBar navigationBar = NavigationBar.GetInstance();
            if (navigationBar == null) return;

            navigationBar.GetCompass().HideCompassItems();

            // Without an overlay view, the compass destroys whatever overlay child the previous
            // scene left behind.
            if(CompassOverlayView != null)
            {
                navigationBar.GetCompass().SetOverlayObjectView(CompassOverlayView);
            }
            else
            {
                navigationBar.GetCompass().RemoveOverlayObjectReference();
            }

        }

        private void Start()
        {
            NavigationBar navigationBar = NavigationBar.GetInstance();
            if (navigationBar == null)
            {
                // With no NavigationBar there is nothing to configure, so the active scene's name
                // goes to RestartWithScene and the rest of the setup is skipped.
                NavigationBar.RestartWithScene(SceneManager.GetActiveScene().name);
                return;
            }

            navigationBar.SetupNavBarSearch(showSearch, SearchEvent, continuousSearchResults, SearchBarPlaceholderText);
            navigationBar._shouldOverrideAndRemoveRightNavButton = overrideAndRemoveRightNavButton;

            // The custom label is set only for the Custom style, and CustomText is ignored
            // otherwise.
            if (RightButton == NavigationBar.RightButtonStyle.Custom)
            {
                navigationBar.SetCustomRightNavButton(CustomText); 
            }

            navigationBar.SetHeaderTitle(HeaderBarText);
            navigationBar.ShowNavBar(!hideNavBar);
            // When DontUseHeaderAnimation is true, the second argument is false and asks for the
            // header change without animation. Otherwise the one-argument overload is used.
            if (DontUseHeaderAnimation)
            {
                navigationBar.ShowHeaderBar(!hideHeader, !DontUseHeaderAnimation);
            }
            else
            {
                navigationBar.ShowHeaderBar(!hideHeader);
            }
            navigationBar.SetCompassButtonStyle (CompassButton);
            navigationBar.SetLeftButtonStyle(LeftButton);
            navigationBar.SetRightButtonStyle(RightButton);
            navigationBar.SetSceneController(ScreenController);
            navigationBar.SetLoadingTipText (SceneTip);
            navigationBar.SetSceneLoadingBackgroundImage (SceneBackgroundImage);
            navigationBar.SetSceneLoadingTitle (SceneName);
            navigationBar.SetCompassOpacity (compassOpacity);
            navigationBar.allowsEmptySearch = allowsEmptySearch;
            
            // Unless the scene opts out, the frame rate comes from the player's saved choice
            // through PlayerPrefsSeek.
            if (!shouldOverridePlayerFPSSettings)
            {
                Application.targetFrameRate = PlayerPrefsSeek.getPlayerSelectedFPS();
            }
        }
        
        public void CloseScene()
        {
            // Back navigation is handed entirely to the shared NavigationBar.
            NavigationBar.GetInstance().NavigateBack();
        }
    }
}
