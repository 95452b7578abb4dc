using UnityEngine;

/// <summary>
/// Fills the bar by moving ProgressArea's anchorMax.x between 0 and 1. The y value is fixed at 1.
/// </summary>
public class ProgressBar : MonoBehaviour
{
    // NOTE: This is the area that tween the bar image to 0-100% completion
    public RectTransform ProgressArea;

    // NOTE: This is a private value for the percent value (between 0-1) indicating
    //       how far along the progress bar is. This will currently only call attempt
    //       to update the progress anchor on change.
    private float _percent;
    public float ProgressPercent {
        get {
            return _percent;
        }
        set {
            // Out-of-range values are ignored and the previous percent is kept. Setting 1.2 leaves
            // the bar where it was.
            if(value < 0.0f || value > 1.0f)
            {
                Debug.Log("ProgressBar: Warning - Passed in percent (" + value + ") must be value between 0 and 1.");
                return;
            }
            _percent = value;
        }
    }

    // NOTE: This is a private variable indicating the current display of the bar's progress
    private float _curProgress;
    // NOTE: This is a cache of the max progress anchor.
    private Vector2 _progressAnchorMax;

    // Use this for initialization
    void Start()
    {
        // NOTE: The max progress anchor uses a static y and defaults to 0 for x.
        _progressAnchorMax = new Vector2(0.0f, 1.0f);
        // Initialize the progress to 0 (unset)
        ResetProgress();
    }

    // Update is called once per frame
    void Update()
    {
        // Check if we need to update the progress bar
        if (!Mathf.Approximately(_curProgress, _percent))
        {
            // NOTE: We'll just sweep it up - there should besome configuration around this though
            //       eventually.
            _curProgress = Mathf.Lerp(_curProgress, _percent, Time.deltaTime);

            // Update the max progress anchor with the new progress value and update the UI object's
            // anchor max with our updated anchor.
            _progressAnchorMax.x = _curProgress;
            // The lerp above closes deltaTime of the gap each frame. Moving from 0 toward 0.5 at
            // 0.016 s per frame gives 0.008, so the bar sweeps up over several frames.
            ProgressArea.anchorMax = _progressAnchorMax;
        }
    }

    // NOTE: A method to reset the progress to 0
    public void ResetProgress()
    {
        // Reset the percent and current progress to 0 and update the 
        // progress bar UI
        _curProgress = _percent = 0.0f;
        _progressAnchorMax.x = _curProgress;
        // Runs from Start, so ProgressArea must be assigned before the object starts.
        ProgressArea.anchorMax = _progressAnchorMax;
    }
}
