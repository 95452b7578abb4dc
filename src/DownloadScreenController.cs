using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Dormerex.BundleManager;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists one row per DownloadHeader, keyed by scene name, and registers itself with DownloadManager
/// so the manager can push package changes into existing rows.
/// </summary>
public class DownloadScreenController : MonoBehaviour
{
    //*************************************************************************
    // Fields
    //*************************************************************************
    
    // Inspector variables.
    
    /// Inline Header for the next set of variables
    [Header("Download List Data")]
    
    /// Reference to the text that serves as a warning
    /// to the user that has no downloads on their device.
    [SerializeField] private GameObject _emptyDownloadWarning;
    
    /// Reference to the Content GameObject for the
    /// Download List.
    [SerializeField] private GameObject _downloadListContent;
    
    /// Reference to the prefab for the entries in the
    /// download list.
    [SerializeField] private GameObject _downloadEntryPrefab;
    
    /// Reference to the list footer, which is a non-interactable
    /// element that needs to be repositioned whenever a entry
    /// is added to the available downloads list.
    [SerializeField] private GameObject _downloadListFooter;

    /// Inline header for the next set of variables
    [Header("Pop-Up Window Data")]
    
    /// Reference to the Canvas containing the popup.
    [SerializeField] private GameObject _popupPanel;
    
    /// Reference to the popup dialog, which will contain
    /// the title, the body, and the Yes/No buttons.
    [SerializeField] private GameObject _popupDialog;
    
    /// Reference to the popup dialog title component.
    [SerializeField] private Text _popupTitleText;
    
    /// Reference to the popup dialog body component.
    [SerializeField] private Text _popupBodyText;
    
    /// Reference to the Pop-Up dialog's "Yes" button.
    [SerializeField] private Button _popupButtonYes;
    
    /// Reference to the Pop-Up dialog's "No" button.
    [SerializeField] private Button _popupButtonNo;
    
    // Private variables.
    
    /// Whether or not developer mode is enabled.
    private bool _developerMode;
    
    /// Reference to the list of downloads to display on
    /// this screen.
    private List<DownloadHeader> _displayList;

    /// Dictionary of download entry screen elements indexed
    /// by their scene name.
    private Dictionary<string, GameObject> _downloadEntryObjects;

    /// Function to call if the player elects a positive action
    /// when responding to the popup dialog.
    private Action _callbackPopUpYes;
    
    /// Function to call if the player elects a negative action
    /// when responding to the popup dialog.
    private Action _callbackPopUpNo;
    
    //*************************************************************************
    // MonoBehaviour functions
    //*************************************************************************

    public void Start()
    {
        // Registration happens before _downloadEntryObjects exists, so the manager must not call
        // AddDownloadPackage or RemoveDownloadPackage synchronously from here; those calls would
        // find a null dictionary.
        DownloadManager.SetDownloadScreenController(this);
        _displayList = DownloadManager.GetDownloadDisplayList(_developerMode);
        _downloadEntryObjects = new Dictionary<string, GameObject>();
        InitializeDownloadEntries();
    }

    public void OnDestroy()
    {
        // Unregisters so the manager keeps no reference to this screen after it is destroyed.
        DownloadManager.ClearDownloadScreenController();
    }

    public void Update()
    {
    }

    //*************************************************************************
    // Initialization Functions
    //*************************************************************************
    
    /// <summary>
    /// Initializes the Entries in the Download List with the default
    /// data constructed in the DownloadManager
    /// </summary>
    private void InitializeDownloadEntries()
    {
        // A null or empty list shows the warning and creates no rows.
        if (_displayList == null || _displayList.Count == 0)
        {
            _emptyDownloadWarning.SetActive(true);
            return;
        }
        
        foreach(DownloadHeader header in _displayList)
        {
            // This runs inside the loop, so the warning is hidden only when at least one header
            // exists.
            _emptyDownloadWarning.SetActive(false);
            // The package is null for scenes with nothing downloaded; the row is still created,
            // just without size data.
            CreateDownloadEntry(header, DownloadManager.GetDownloadPackage(header.scene_name));
        }
    }

    //*************************************************************************
    // Onscreen Functions
    //*************************************************************************
    public void AddDownloadPackage(DownloadHeader header, DownloadPackage package)
    {
        // Only rows built from the display list are updated. A package for any other scene name is
        // logged and dropped, not added as a new row.
        if (!_downloadEntryObjects.ContainsKey(header.scene_name))
        {
            Debug.LogWarning(
                "DownloadScreenController.AddDownloadPackage: " +
                "DownloadManager entry does not exist for " +
                header.scene_name
            );
            return;
        }

        GameObject entry = _downloadEntryObjects[header.scene_name];
        SetEntryPackage(entry, package);
    }
    
    /// <summary>
    /// Keeps the row and resets only its package and file size.
    /// </summary>
    public void RemoveDownloadPackage(DownloadHeader header, DownloadPackage package)
    {
        if (!_downloadEntryObjects.ContainsKey(header.scene_name))
        {
            Debug.LogError(
                "DownloadScreenController.RemoveDownloadPackage: " +
                "DownloadManager entry does not exist for " +
                header.scene_name
            );
            return;
        }

        GameObject entry = _downloadEntryObjects[header.scene_name];
        ClearEntryPackage(entry, package);
    }
    
    /// <summary>
    /// Shows the Pop-up Dialog to the player.
    /// </summary>
    /// <param name="title">The title text to display.</param>
    /// <param name="body">The body text to display.</param>
    /// <param name="callbackButtonYes">The
    /// function to call when the "Yes" button is pressed.</param>
    /// <param name="callbackButtonNo">Optional. The function to call
    /// when the "No" button is pressed.</param>
    public void ShowPopUpDialog(string title, string body,
        Action callbackButtonYes, Action callbackButtonNo = null)
    {
        _popupTitleText.text = title;
        _popupBodyText.text = body;
        // Each call replaces both callbacks, so showing a second dialog before the first is
        // answered discards the first one's callbacks. A missing "No" callback is stored as null.
        _callbackPopUpYes = callbackButtonYes;
        _callbackPopUpNo = callbackButtonNo;
        
        _popupPanel.SetActive(true);
        // The panel is activated before the grow starts, so it is visible from the first frame at
        // scale 0. A shrink still running (the only coroutines here scale the dialog) is stopped,
        // so it cannot deactivate the panel later.
        StopAllCoroutines();
        StartCoroutine(ScalePopUpDialog(true));
    }
    
    /// <summary>
    /// Hides the Pop-up Dialog from the player's view
    /// </summary>
    public void HidePopUpDialog()
    {
        // The panel stays active for the whole shrink and is only deactivated when the animation
        // ends, unless the dialog is shown again meanwhile.
        StartCoroutine(ScalePopUpDialog(false));
    }

    /// <summary>
    /// Animates the scaling of the Pop-up Dialog to grow
    /// or shrink, which also serves as a way to make the dialog
    /// visible to the player or disappear imperceptibly.
    /// </summary>
    /// <param name="grow">True to grow, false to shrink.</param>
    /// <returns>Standard Unity IEnumerator.</returns>
    private IEnumerator ScalePopUpDialog(bool grow)
    {
        float startScale = grow ? 0.0f : 1.0f;
        float endScale = grow ? 1.0f : 0.0f;
        // The duration is in seconds of Time.time, which is scaled time. With Time.timeScale at 0
        // the loop never reaches its end.
        float scaleTime = 2.0f;
        float startTime = Time.time;

        RectTransform popupRect = _popupDialog.GetComponent<RectTransform>();
        
        while (startTime + scaleTime > Time.time)
        {
            // The fraction grows from 0 toward 1. For example, 0.5 s into a grow gives 0.5 / 2 =
            // 0.25, so the scale is 0.25.
            float curScale = Mathf.Lerp(
                startScale, endScale,
                (Time.time - startTime) / scaleTime);

            popupRect.localScale =
                new Vector3(curScale, curScale, curScale);
            yield return null;
        }

        // Sets the exact end scale, because the last loop frame stops short of a fraction of 1.
        popupRect.localScale = 
            new Vector3(endScale, endScale, endScale);
        
        if (!grow)
        {
            // Deactivating only after shrinking keeps the dialog from vanishing in the middle of
            // the animation.
            _popupPanel.SetActive(false);
        }
    }
    
    /// <summary>
    /// Runs whenever the player clicks the "Yes" button of the
    /// Pop-up Dialog.
    /// </summary>
    public void OnClickPopUpYes()
    {
        // The dialog hides before the callback, so a dialog that the callback shows stays.
        HidePopUpDialog();
        
        // The "Yes" callback may be null. The dialog hides either way.
        if (_callbackPopUpYes != null)
        {
            _callbackPopUpYes();
        }
    }
    
    /// <summary>
    /// Runs whenever the player clicks the "No" button of the
    /// Pop-up Dialog.
    /// </summary>
    public void OnClickPopUpNo()
    {
        HidePopUpDialog();
        
        // The "No" callback is optional, so it is null unless ShowPopUpDialog was given one.
        if (_callbackPopUpNo != null)
        {
            _callbackPopUpNo();
        }
    }


    //*************************************************************************
    // Helper Functions
    //*************************************************************************
    
    /// <summary>
    /// Constructs a Download Entry element in the DownloadScreen
    /// and updates the Footer to be the last object in the Content
    /// layout section.
    /// </summary>
    private void CreateDownloadEntry(DownloadHeader header,
        DownloadPackage package = null)
    {
        GameObject entryObj;

        // A duplicate scene name reuses the existing row. Its header and package are set again,
        // and no second object is made.
        if (_downloadEntryObjects.ContainsKey(header.scene_name))
        {
            Debug.LogWarning(
                "DownloadScreenController.CreateEntry: " +
                "Warning entry already exists for " + 
                header.scene_name
            );
            entryObj = _downloadEntryObjects[header.scene_name];
        }
        else
        {
            entryObj = Instantiate(_downloadEntryPrefab,
                _downloadListContent.transform);

            if (_downloadListFooter != null)
            {
                // Instantiate with a parent appends the entry as the last sibling. Moving the
                // footer to the next index keeps it below every entry.
                int curIndex = entryObj.transform.GetSiblingIndex();
                _downloadListFooter.transform.SetSiblingIndex(
                    curIndex+1);
            }
        }

        InitializeEntryData(entryObj, header);

        if (package != null)
        {
            SetEntryPackage(entryObj, package);
        }

        // Only new objects are added. A repeated header keeps the first object under that name.
        if (!_downloadEntryObjects.ContainsKey(header.scene_name)) 
        {
            _downloadEntryObjects.Add(
                header.scene_name, entryObj);
        }
    }
    
    
    /// <summary>
    /// Retrieves the download entry display object with the matching
    /// entry id from the screen.
    /// </summary>
    /// <param name="entryId">The id of the entry as found in
    /// the downloads dictionary.</param>
    /// <returns>The display object or null if nothing found.</returns>
    public DownloadEntryController GetDownloadEntry(string entryId)
    {
        // Ids are scene names. An unknown id returns null rather than throwing.
        if (!_downloadEntryObjects.ContainsKey(entryId))
        {
            return null;
        }

        return _downloadEntryObjects[entryId]
            .GetComponent<DownloadEntryController>();
    }

    /// <summary>
    /// Initializes a download entry's data
    /// </summary>
    /// <param name="entry">The object holding the entry components.</param>
    /// <param name="header">The Download Header associated with the
    /// entry</param>
    private void InitializeEntryData(GameObject entry,
        DownloadHeader header)
    {
        DownloadEntryController entryController
            = entry.GetComponent<DownloadEntryController>();
        
        
        // Gives the entry a back-reference to this screen.
        entryController.SetScreenController(this);
        entryController.SetHeader(header);
    }

    /// <summary>
    /// Updates a download entry download package.
    /// </summary>
    /// <param name="entry">The object holding the entry components.</param>
    /// <param name="package">The package to update the entry with.</param>
    private void SetEntryPackage(GameObject entry, DownloadPackage package)
    {
        DownloadEntryController entryController
            = entry.GetComponent<DownloadEntryController>();
        
        entryController.SetPackage(package);
        entryController.SetFilesize(package.GetFilesize());
    }
    
    /// <summary>
    /// Clears a download entry download package.
    /// </summary>
    /// <param name="entry">The object holding the entry components.</param>
    /// <param name="package">The package to update the entry with.</param>
    private void ClearEntryPackage(GameObject entry,
        DownloadPackage package)
    {
        DownloadEntryController entryController
            = entry.GetComponent<DownloadEntryController>();
        
        // Clearing uses null and a size of 0. The row stays in the list and in the dictionary.
        entryController.SetPackage(null);
        entryController.SetFilesize(0);
    }
}
