/*
 * Runs one AR experience from launch to exit through a single manager object that persists across
 * scene loads. BeginExperience loads the experience's scene from a bundle straight away. When its
 * AR point lists requirements, it first shows them and checks the inventory in a coroutine.
 * EndExperience, run as a coroutine, shows a prize or loot dialog whose buttons call
 * ShareExperience, LoadStashFromExperience or CloseExperience, then tears the manager down. The
 * stored ArExperience and the static back-navigation flag are what these steps share, so
 * EndExperience expects BeginExperience to have run first.
 */
using System.Collections.Generic;
using System.Linq;
using Objects.stash;
using Dormerex.BundleManager;
using UnityEngine;

internal class ARExperienceManager : MonoBehaviour
{
    /// <summary>
    /// Created lazily by GetInstance and reset to null in SceneEndCleanup, so the next experience
    /// after a cleanup gets a fresh manager.
    /// </summary>
    private static ARExperienceManager _instance;
    /// <summary>
    /// Static so that CloseExperience, called later from the dialog, sees the choice EndExperience
    /// was given.
    /// </summary>
    private static bool _navigateBack;

    /// <summary>
    /// Set by BeginExperience and read by the restart, end, share and chest-id methods; it stays
    /// null until an experience has begun.
    /// </summary>
    public ArExperience ArExperience;

    public static ARExperienceManager GetInstance()
    {
        // The object is kept across scene loads so the manager survives the switch into the
        // experience scene until SceneEndCleanup destroys it.
        if (_instance == null)
        {
            var experienceManager = new GameObject("Seek Experience Manager");
            DontDestroyOnLoad(experienceManager);
            _instance = experienceManager.AddComponent<ARExperienceManager>();
        }

        return _instance;
    }

    /// <summary>
    /// Undoes the fixed 60 fps set in LoadExperienceScene by restoring the player's saved frame
    /// rate, then drops the singleton and destroys its object.
    /// </summary>
    private void SceneEndCleanup()
    {
        Application.targetFrameRate = Utils.PlayerPrefsSeek.getPlayerSelectedFPS();
        _instance = null;
        Destroy(gameObject);
    }
    
    public void BeginExperience(ArExperience arExperience)
    {
        ArExperience = arExperience;
        // Requirements need a confirm dialog and an inventory check before loading, so that path
        // runs as a coroutine. An experience with no AR point, such as one launched from the
        // download list, loads directly.
        if (arExperience.ArPoint != null && arExperience.ArPoint.requirements.Length > 0)
        {
            StartCoroutine(ProceedIfRequirementsMet(arExperience));
        }
        else
        {
            LoadExperienceScene(arExperience);
        }
    }
    
    public System.Collections.IEnumerator RestartExperience()
    {
        // Reloads the current experience scene by name through the navigation bar; the single
        // yield only lets this run as a coroutine.
        NavigationBar.GetInstance().LoadSceneAsync(ArExperience.SceneName, true, string.Empty, string.Empty,
            string.Empty);
        yield return null;
    }

    public System.Collections.IEnumerator EndExperience(bool autoNavigateBack = true, bool rewardLoot = false)
    {
        _navigateBack = autoNavigateBack;
        // Without auto navigation, the last scene is removed from the back stack, so a later back
        // step skips it.
        if (!autoNavigateBack)
        {
            NavigationBar.GetInstance().RemoveLastSceneFromNavigationBackStack();
        }
        // With no experience data there is nothing to show or reward, so control goes straight to
        // the download screen.
        if (ArExperience == null)
        {
            Debug.LogWarning("ARExperienceManager.EndExperience: Reference to the ArExperience data lost, returning to the AR tab.");
            NavigationBar.GetInstance().LoadSceneAsync("DownloadScreen", true,  string.Empty, string.Empty,
                string.Empty);
            SceneEndCleanup();
            yield break;
        }

        // If possible, reward AR loot.
        if (rewardLoot && ArExperience.ArPoint != null)
        {
            yield return RewardLoot(ArExperience.ArPoint);
        }
        else
        {
            yield return PrizeDialog.Show(ArExperience.LoadingTitle, " ", null, true, ShareExperience, false, null, true, CloseExperience);
        }
        
        yield return null;
        // Cleanup waits until the dialog coroutine has finished, so the dialog's callbacks still
        // reach this instance.
        SceneEndCleanup();
    }

    public void CloseExperience()
    {
        // Navigates back only when EndExperience was given autoNavigateBack true.
        if (_navigateBack)
        {
            NavigationBar.GetInstance().NavigateBack();
        }
    }

    public void ShareExperience()
    {
        var user = CurrentUser.GetUser();
        Utils.StaticMethodsSeek.SharePost(
            user.id,
            string.Empty, 
            "Check out this AR experience I just played!",
            ArExperience.ExperienceUrl, 
            "ar", 
            ArExperience.SceneName,
            string.Empty, 
            string.Empty, 
            true
        );  
    }

    public void LoadStashFromExperience()
    {
        NavigationBar.GetInstance().LoadSceneAsync("StashScreen", true, string.Empty, string.Empty,
            string.Empty);
    }

    private System.Collections.IEnumerator ProceedIfRequirementsMet(ArExperience arExperience)
    {
        // Builds one line per requirement. For example, loot "gem" needing 3 adds "gem:3" followed
        // by a newline and a tab.
        var requirementString = string.Empty;
        var requirements = arExperience.ArPoint.requirements;
        foreach (var req in requirements)
        {
            requirementString += req.loot_name + ":" + req.amount_required + "\n\t";
        }

        var resolution = new CustomUI.DialogResolution();

        yield return CustomUI.Dialog.Show(resolution, "This Experience Requires", requirementString, string.Empty, string.Empty, string.Empty,
                                           string.Empty, "Proceed", string.Empty, string.Empty, false, false, false, false, true, true, false, TouchScreenKeyboardType.Default);

        // Any result other than Ok abandons the launch without loading.
        if (resolution.Option != CustomUI.DialogButtonOption.Ok)
        {
            yield break;
        }

        // Each requirement must be covered by one inventory item whose internal name matches
        // case-insensitively and whose amount is at least the required amount; amounts are not
        // added up across items.
        if (!requirements.All(requirement => Utils.StaticMethodsSeek.InventoryItems.Any(inventoryItem =>
                requirement.loot_name.ToLower().Equals(inventoryItem.loot_type.internal_name.ToLower()) &&
                requirement.amount_required <= inventoryItem.amount)))
        {
            // Proceed to shop or back to map
            yield return CustomUI.Dialog.Show(resolution, "You don't meet the requirements!", requirementString, string.Empty, string.Empty, string.Empty,
                                               string.Empty, "Go To Shop", "Done", string.Empty, false, false, false, false, true, true, false, TouchScreenKeyboardType.Default);

            if (resolution.Option == CustomUI.DialogButtonOption.Ok)
            {
                NavigationBar.GetInstance().LoadSceneAsync("ShopScene", true, string.Empty, string.Empty,
                    string.Empty);
                yield break;
            }

            // Only Ok and Cancel leave here; any other dialog result falls through and loads the
            // experience.
            if (resolution.Option == CustomUI.DialogButtonOption.Cancel)
            {
                yield break;
            }
        }

        // Load the AR experience
        LoadExperienceScene(arExperience);
    }

    private System.Collections.IEnumerator RewardLoot(ArPoint arPoint)
    {
        List<InventoryItem> lootList = new List<InventoryItem>();

        var location = new Seek.Telemetry.Location();
        // The coroutine waits until the location object is filled, so the loot request carries the
        // current coordinates.
        yield return Seek.Telemetry.LocationManager.GetInstance().WaitForLocation(location);

        // The API call fills lootList, which the prize dialog then shows; the dialog's stash
        // action calls LoadStashFromExperience.
        yield return Assets.Scripts.Network.API.OpenArPointWithId(lootList, arPoint, "00000", location.latitude, location.longitude);

        var title = arPoint.type.name;
        yield return PrizeDialog.Show(title, null, lootList, false, null, true, LoadStashFromExperience, true, CloseExperience);
    }

    private void LoadExperienceScene(ArExperience arExperience)
    {
        var navigationBar = NavigationBar.GetInstance();
        if (navigationBar != null)
        {
            // Pushing the current scene lets the NavigateBack in CloseExperience return here after
            // the experience.
            navigationBar.PushCurrentSceneToNavigateBackStack();
        }

        // Held at 60 fps for the experience until SceneEndCleanup restores the saved setting.
        Application.targetFrameRate = 60;
        var bundleManager = SeekBundleManager.GetInstance();
        bundleManager.LoadSceneFromBundle(arExperience.SceneName, arExperience.ShowLoadingDialog, arExperience.LoadingTitle, arExperience.LoadingTip, arExperience.LoadingBackground);
    }

    public string GetArExperienceChestId()
    {
        // Needs an experience that has begun and has an AR point; otherwise this dereferences
        // null.
        return ArExperience.ArPoint.type.model_id;
    }
}
