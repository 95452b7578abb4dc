using UnityEngine;

/// <summary>
/// The Loading prefab must carry this component. Its own Start then finds _instance already set and
/// creates nothing more.
/// </summary>
public class LoadingIndicator : MonoBehaviour
{
    // NOTE: Since we only want one instance at a time, we'll keep track of
    //       the current one.
    private static LoadingIndicator _instance;
    private static bool _isActive;
    private static int _usageCount;

    // NOTE: Our main use is that this object will create itself if it needs
    //       to be shown but it hasn't yet been created.
    private void Start()
    {
        // A copy placed in a scene does not register itself. It instantiates the prefab, and that
        // prefab copy becomes the instance.
        if (_instance == null)
        {
            CreateLoadingIndicator();
        }
    }

    // NOTE: If this instance is unloaded from a scene, we'll clear it out so
    //       it'll be recreated again if needed.
    private void OnDestroy()
    {
        // Only the registered instance clears the shared state. Destroying any other copy leaves
        // the counter untouched.
        if (_instance == this)
        {
            _instance = null;
            _isActive = false;
            _usageCount = 0;
        }
    }

    // NOTE: This will actually create the loading indicator within the main
    //       canvas object. It will also set it in a way so that it can be
    //       easily accessed from anywhere.
    private static bool CreateLoadingIndicator()
    {
        // NOTE: This should never happen - but we'll check for it just in case.
        if (_instance != null)
        {
            Debug.LogError("LoadingIndicator: A LoadingIndicator has already been initialized.");
            return false;
        }

        // make sure there is a canvas.
        var Canvas = FindObjectOfType<Canvas>();

        if (!Canvas)
        {
            Debug.LogError("LoadingIndicator: There was no canvas to place the LoadingIndicator on!");
            return false;
        }

        // instantiate the prefab and place it on the canvas.
        var prefab = (GameObject)Instantiate(Resources.Load("Prefabs/Panels/Loading"), Vector3.zero, Quaternion.identity);
        {
            // Instantiate as child of Canvas
            prefab.transform.SetParent(Canvas.transform, false);
            
            // Find the LoadingIndicator component for later reference
            var indicator = prefab.GetComponent<LoadingIndicator>();
            if (indicator == null)
            {
                // This really shouldn't happen if the prefab has the component attached,
                //  but in case it got mucked with we'll log and bail out.
                Debug.LogError("LoadingIndicator: Unable to find the LoadingIndicator component.");
                return false;
            }
            // Store our static instance
            _instance = indicator;
        }

        return true;
    }

    // NOTE: Static method to enable the loading indicator. If the loading indicator has not
    //       been created it will be created automatically.
    public static void Show()
    {
        if (_instance == null)
        {
            if(!CreateLoadingIndicator())
            {
                return;
            }
        }

        // NOTE: By tracking how many callers have enabled the LoadingIndicator, we can call Show/Dismiss
        //       as many times as needed and it will only actually hide the indicator once the original caller
        //       has asked for it to be dismissed. Thus, a basic reference counter.
        if (_isActive)
        {
            _usageCount++;
        }
        else
        {
            // With Show, Show, Dismiss the count ends at 1 and the indicator stays visible. The
            // second Dismiss hides it.
            _instance.gameObject.SetActive(true);

            _isActive = true;
            _usageCount = 1;
        }
    }

    // NOTE: Static method to dismiss the loading indicator - updating the reference counter as needed.
    public static void Dismiss()
    {
        if (_instance == null)
        {
            if(!CreateLoadingIndicator())
            {
                return;
            }
        }

        if(!_isActive)
        {
            return;
        }

        _usageCount--;
        if(_usageCount <= 0)
        {
            _instance.gameObject.SetActive(false);

            _isActive = false;
            // Reset to 0 so the next Show starts counting from 1.
            _usageCount = 0;
        }
    }

    // NOTE: Static method to forcibly dismiss the loading indicator. This will ignore the reference counter
    //       and ensure that the loading indicator will be dismissed.
    public static void ForceDismiss()
    {
        if (_instance == null)
        {
            if(!CreateLoadingIndicator())
            {
                return;
            }
        }

        // Callers that showed it earlier and dismiss afterwards find _isActive false and return
        // without changing anything.
        _instance.gameObject.SetActive(false);

        _isActive = false;
        _usageCount = 0;
    }
}
