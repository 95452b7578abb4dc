/*
 * Drives the round compass button in the navigation bar and the fan-out menu of action buttons
 * behind it. In Compass style, Update eases the button's rotation toward the device heading every
 * frame. In any other style, a tap turns it 45° or back, toggles the overlay, and animates each
 * action button out along an arc or back to a fixed spot. It then reports the new menu state
 * through CompassClickedActions. NavBarSettings uses HideCompassItems and the overlay methods to
 * reset the menu for each scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


/// <summary>
/// Serializable, so a UnityEvent that carries a string can be wired in the Inspector;
/// NavBarSettings passes one to the nav bar's search setup.
/// </summary>
[Serializable]
public class SearchBarUnityEvent : UnityEvent<string>
{
}

public class Compass : MonoBehaviour
{
    private float _targetRotation;

    private const float
        RotationFollowFactor = 5
        ; // the lower this is, the slower/smoother the rotation can be. (Right now it reaches its target in about .2 sec).

    private const string ANIM_IN = "ANIM_IN";
    private const string ANIM_OUT = "ANIM_OUT";
    /// <summary>
    /// Fetched in Start; Update and CompassTapped dereference it, so they depend on Start having
    /// run first.
    /// </summary>
    private NavigationBar _navigationBar;
    /// <summary>
    /// Multicast callback that receives the new menu state after each toggle. Awake seeds it with a
    /// handler, so the call in CompassTapped has a target even before AddCompassClickedAction adds
    /// any.
    /// </summary>
    public Action<bool> CompassClickedActions;
    private bool _isMenuActive;
    public List<Button> CompassActionItems;
    public GameObject CompassOverlay;
    public GameObject CompassOverlayChildReference;
    private SearchBarUnityEvent _searchEvent;
    /// <summary>
    /// True while RotateCompass runs, and CompassTapped ignores taps during that time.
    /// </summary>
    private bool _compassAnimating;
    private bool searchCompleted = true;
    private string oldSearchText = "oldsearchtext";

    /// <summary>
    /// Public but hidden from the Inspector; Update consumes it once, outside Compass style, and
    /// snaps the rotation upright.
    /// </summary>
    [HideInInspector]
    public bool StraightenButtonOut;
    
    private void Awake ()
    {
        CompassClickedActions = CompassClickedNavAction;
    }

    private void Start()
    {
        _navigationBar = NavigationBar.GetInstance();
        
        // Each registration activates one of the first three action buttons, labels it and adds a
        // scene load. CompassActionItems needs at least three entries, or the indexing throws.
        AddCompassItemClickedListener (ButtonKey.Button0, "Hub", () => {
            _navigationBar.LoadSceneAsync("HubSceneBRIVIRA", true, string.Empty, string.Empty, string.Empty);});

        AddCompassItemClickedListener (ButtonKey.Button1, "Post", () => {
            _navigationBar.LoadSceneAsync("NewPost", true, string.Empty, string.Empty, string.Empty);});

        AddCompassItemClickedListener (ButtonKey.Button2, "Shop", () => {
            _navigationBar.LoadSceneAsync("ShopScene", true, string.Empty, string.Empty, string.Empty);});
    }

    public void Update()
    {
        if(_navigationBar.CompassStyle == NavigationBar.CompassButtonStyle.Compass)
        { 
            // Rotate compass so that is is continuously pointing toward True North

            _targetRotation = Seek.Telemetry.LocationManager.GetInstance().Heading;

            // Smoothly rotate to follow desired bearing
            var followFactor = Time.deltaTime * RotationFollowFactor;
            // Lerp covers a fixed fraction of the remaining angle each frame. At 60 fps, 0.0167 ×
            // 5 ≈ 0.083, so each frame closes about 8% of the gap and the turn slows as it nears
            // the heading.
            var targetQuaternion = Quaternion.Euler(new Vector3(0, 0, _targetRotation));
            transform.localRotation = Quaternion.Lerp(transform.localRotation, targetQuaternion, followFactor);
        }
        // Straighten the close button.
        else if (StraightenButtonOut)
        {
            // should run just once when the compass button is changed.
            StraightenButtonOut = false;

            transform.localRotation = Quaternion.identity;
        }
    }

    public IEnumerator RotateCompass(float seconds)
    {
        _compassAnimating = true;
        float elapsedTime = 0;
        Quaternion finalRotation;
        // CompassTapped starts this before it toggles _isMenuActive. A false value here means the
        // menu is about to open and the button turns to 45°; true means it is closing and the
        // button turns back upright.
        if (!_isMenuActive)
        {
            finalRotation = Quaternion.Euler(new Vector3(0, 0, 45));
        }
        else
        {
            finalRotation = Quaternion.identity;
        }

        while (elapsedTime < seconds)
        {
            // The step is a fixed angle per frame (0.5 s gives 4° per frame), not scaled by frame
            // time. At that rate a 45° turn takes about 12 frames; a slower device ends on the
            // final rotation after the loop.
            transform.localRotation = Quaternion.RotateTowards(transform.localRotation, finalRotation, seconds * 8);
            elapsedTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        transform.localRotation = finalRotation;
        _compassAnimating = false;
    }

    public void CompassTappedStandForKind()
    {
    }

    public void CompassTapped()
    {
        // Disable the button while animating
        if (_compassAnimating)
        {
            return;
        }

        // The rotation runs only when the nav bar is visible, where the menu toggles with it.
        if (_navigationBar.CompassStyle != NavigationBar.CompassButtonStyle.Compass && _navigationBar.IsNavBarVisible)
        {
            StartCoroutine(RotateCompass(0.5f));
        }
        // When the nav bar is hidden the tap stops here, so the menu state, overlay and items stay
        // as they were.
        if (!_navigationBar.IsNavBarVisible) return;
        _isMenuActive = !_isMenuActive;
        if (CompassOverlay != null)
            CompassOverlay.SetActive(_isMenuActive);
        for (int i = 0; i < CompassActionItems.Count; i++)
        {
            if (_isMenuActive)
                StartCoroutine(AnimateShowCompassButton(i));
            else
                StartCoroutine(AnimateHideCompassButton(i));
        }
        CompassClickedActions(_isMenuActive);
    }
    
    public IEnumerator AnimateShowCompassButton(int index)
    {
        var go = CompassActionItems[index];
        // Integer division spreads the items over a half circle. With three items, 180 / 4 = 45,
        // giving angles of 45°, 90° and 135°, which at radius 100 are offsets of about (71, 71),
        // (0, 100) and (-71, 71). With four items the spacing is 180 / 5 = 36.
        var separationAngle = 180 / (CompassActionItems.Count + 1);
        
        var theta = separationAngle * (index + 1) * Mathf.Deg2Rad;
        var targetPosition = new Vector2(Mathf.Cos(theta),Mathf.Sin(theta)) * 100;

        var rect = go.GetComponent<RectTransform>();
        // The offset is added to the item's current position, while hiding moves it to the fixed
        // point (0, 32).
        yield return AnimateToPosition(rect, rect.anchoredPosition + targetPosition, .25f);
    }
    
    public IEnumerator AnimateHideCompassButton(int index)
    {
        var go = CompassActionItems[index];
        var targetPosition = new Vector2(0, 32);

        var rect = go.GetComponent<RectTransform>();
        yield return AnimateToPosition(rect, targetPosition, .25f);
    }

    public IEnumerator AnimateToPosition(RectTransform rect, Vector2 newPosition, float seconds)
    {
        float elapsedTime = 0;
        Vector2 originalPosition = rect.anchoredPosition;

        while (elapsedTime < seconds)
        {
            // A quarter sine wave eases the motion out: at half the time, sin(45°) ≈ 0.71 of the
            // distance is covered, so items move fast at first and slow near the end.
            var factor = Mathf.Sin(((elapsedTime / seconds) * Mathf.PI) / 2);
            rect.anchoredPosition = Vector2.Lerp(originalPosition, newPosition, factor);
            elapsedTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
    }

    public void HideCompassItems()
    {
        // Closing goes through CompassTapped so that rotation, overlay and items stay in step. If
        // a rotation is still running, that call returns early and the menu stays open.
        if (!_isMenuActive) return;
        CompassTapped();
    }

    private void CompassClickedNavAction(bool _isMenuActive)
    {
    }
    
    public void AddCompassClickedAction(Action<bool> action)
    {
        // Appends to the multicast delegate, so existing handlers stay and every tap calls them in
        // the order they were added.
        CompassClickedActions += action;
    }
    
    public enum ButtonKey
    {
        Button0,
        Button1,
        Button2
    }

    public void AddCompassItemClickedListener (ButtonKey buttonKey, string buttonText, Action action) 
    {
        switch (buttonKey)
        {
            case ButtonKey.Button0:
                CompassActionItems[0].gameObject.SetActive(true);
                // AddListener appends, so registering the same key again adds a second action
                // instead of replacing the first.
                CompassActionItems[0].onClick.AddListener(() => { action.Invoke(); });
                CompassActionItems[0].transform.GetComponentInChildren<Text>().text = buttonText;
                break;
            case ButtonKey.Button1:
                CompassActionItems[1].gameObject.SetActive(true);
                CompassActionItems[1].onClick.AddListener(() => { action.Invoke(); });
                CompassActionItems[1].transform.GetComponentInChildren<Text>().text = buttonText;
                break;
            case ButtonKey.Button2:
                CompassActionItems[2].gameObject.SetActive(true);
                CompassActionItems[2].onClick.AddListener(() =>
                {
                    action.Invoke();
                });
                CompassActionItems[2].transform.GetComponentInChildren<Text>().text = buttonText;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(buttonKey), buttonKey, null);
        }
    }


    /// <summary>
    /// Clearing a key removes all runtime listeners on that button, and makeInactive also hides it.
    /// </summary>
    public void RemoveCompassItemClickedListeners(ButtonKey[] buttonKeys, bool makeInactive = true)
    {
        foreach (var buttonKey in buttonKeys)
        {
            switch (buttonKey)
            {
                case ButtonKey.Button0:
                    if (makeInactive){ CompassActionItems[0].gameObject.SetActive(false); }
                    CompassActionItems[0].onClick.RemoveAllListeners();
                    break;
                case ButtonKey.Button1:
                    if (makeInactive){ CompassActionItems[1].gameObject.SetActive(false); }
                    CompassActionItems[1].onClick.RemoveAllListeners();
                    break;
                case ButtonKey.Button2:
                    if (makeInactive){ CompassActionItems[2].gameObject.SetActive(false); }
                    CompassActionItems[2].onClick.RemoveAllListeners();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(buttonKey), buttonKey, null);
            }
        }

    }
    
    /// <summary>
    /// Works like the array overload, but each entry's value decides whether that button is hidden.
    /// Keys outside the three cases are passed over instead of throwing.
    /// </summary>
    public void RemoveCompassItemClickedListeners(Dictionary<ButtonKey, bool> buttons)
    {
        foreach (var buttonKey in buttons)
        {

            switch (buttonKey.Key)
            {
                case ButtonKey.Button0:
                    if (buttonKey.Value){ CompassActionItems[0].gameObject.SetActive(false); }
                    CompassActionItems[0].onClick.RemoveAllListeners();
                    break;
                case ButtonKey.Button1:
                    if (buttonKey.Value){ CompassActionItems[1].gameObject.SetActive(false); }
                    CompassActionItems[1].onClick.RemoveAllListeners();
                    break;
                case ButtonKey.Button2:
                    if (buttonKey.Value){ CompassActionItems[2].gameObject.SetActive(false); }
                    CompassActionItems[2].onClick.RemoveAllListeners();
                    break;
            }
        }

    }

    public void SetOverlayObjectView(GameObject view)
    {
        // Only one overlay child is kept: the previous one is destroyed before the new view is
        // referenced and shown.
        if(CompassOverlayChildReference != null)
            Destroy(CompassOverlayChildReference);
        
        CompassOverlayChildReference = view;
        view.SetActive(true);

        // Assigning transform.parent keeps the view's world position while moving it under
        // CompassOverlay.
        view.transform.parent = CompassOverlay.transform;
    }

    public void RemoveOverlayObjectReference()
    {
        if(CompassOverlayChildReference != null)
            Destroy(CompassOverlayChildReference);
    }
}
