/*
 * Drives one row of the download list for an AR experience package. Update polls the attached
 * DownloadPackage every frame and folds its flags into one of five states. It restyles the
 * overlay, buttons and colours only when that state changes, but refreshes the info text every
 * frame so the progress figure moves. The primary button starts a download, does nothing while
 * downloading, or launches the experience through ARExperienceManager when ready. The secondary
 * button cancels or deletes the package and asks the screen controller to remove the row, so the
 * controller, header and package must be set through the setters before clicks use them.
 */
using System;
using Dormerex.BundleManager;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils;

public class DownloadEntryController : MonoBehaviour
{
    /// <summary>
    /// History means no package is attached; the other states mirror the package's download flags.
    /// </summary>
    private enum DownloadState
    {
        History,
        Error,
        Queued,
        Downloading,
        Ready
    }

    [Header("Experience Text Entries")]
    [SerializeField] private Text _experienceName;
    [SerializeField] private Color _experienceNameDefaultColor;
    [SerializeField] private Color _experienceNameDisabledColor;
    [SerializeField] private Text _experienceSubtitle;
    [SerializeField] private Text _expereinceDescription;
    [SerializeField] private Text _experienceInfo;

    [Header("Experience Image Data")]
    [SerializeField] private Image _experienceImage;
    [SerializeField] private Image _experienceImageOverlay;
    [SerializeField] private Sprite _downloadOverlayImage;
    [SerializeField] private Sprite _progressOverlayImage;
    [SerializeField] private Sprite _playOverlayImage;
    [SerializeField] private Sprite _retryOverlayImage;
    [SerializeField] private Sprite _queuedOverlayImage;

    [Header("Details Button Data")]
    [SerializeField] private GameObject _detailsPanel;
    [SerializeField] private Image _toggleDetailsButton;
    [SerializeField] private Sprite _showDetailsImage;
    [SerializeField] private Sprite _hideDetailsImage;

    [Header("Action Button Data")]
    [SerializeField] private Button _primaryActionButton;
    [SerializeField] private Button _secondaryActionButton;
    [SerializeField] private Color _actionDefaultColor;
    [SerializeField] private Color _actionActiveColor;
    [SerializeField] private Color _actionErrorColor;
    [SerializeField] private Sprite _launchButtonImage;
    [SerializeField] private Sprite _launchButtonInactiveImage;
    [SerializeField] private Sprite _downloadButtonImage;
    [SerializeField] private Sprite _retryButtonImage;
    [SerializeField] private Sprite _removeButtonImage;
    
    /// <summary>
    /// Each message ends in two spaces, which separate it from the size text appended after it.
    /// </summary>
    private const string ErrorMessage = "Error Downloading!  ";
    private const string QueuedMessage = "Download Queued...  ";
    private const string ProgressMessage = "Downloading...  ";
    
    private bool _showDetails;
    private DownloadScreenController _screenController;
    private DownloadPackage _package;
    private DownloadHeader _header;
    /// <summary>
    /// Defaults to History, the first enum value, so a row with no package reports no change on its
    /// first Update.
    /// </summary>
    private DownloadState _downloadState;
    /// <summary>
    /// Total size in bytes; it is multiplied by the progress fraction to get the downloaded figure.
    /// </summary>
    private ulong _filesize;

    private void Start()
    {
        // Starts collapsed and styled as History, which matches the default state.
        ToggleDetailsPanel(false);
        SetEntryState(DownloadState.History);
    }

    private void Update()
    {
        // Full restyling happens only on a transition, so sprites are not reassigned every frame.
        if (UpdateEntryState())
        {
            SetEntryState(_downloadState);
        }

        UpdateInfoText();
    }

    /// <summary>
    /// Checks the package flags in priority order: no package, error, complete or cached, started,
    /// otherwise queued. A package flagged both errored and complete shows Error. Returns whether
    /// the new state differs from the previous one.
    /// </summary>
    private bool UpdateEntryState()
    {
        bool stateChanged;
        if (_package == null)
        {
            stateChanged = _downloadState != DownloadState.History;
            _downloadState = DownloadState.History;
        }
        else if (_package.DownloadError)
        {
            stateChanged = _downloadState != DownloadState.Error;
            _downloadState = DownloadState.Error;
        }
        else if (_package.DownloadComplete || _package.DownloadCached)
        {
            stateChanged = _downloadState != DownloadState.Ready;
            _downloadState = DownloadState.Ready;
        }
        else if (_package.DownloadStarted)
        {
            stateChanged = _downloadState != DownloadState.Downloading;
            _downloadState = DownloadState.Downloading;
        }
        else
        {
            stateChanged = _downloadState != DownloadState.Queued;
            _downloadState = DownloadState.Queued;
        }

        return stateChanged;
    }

    /// <summary>
    /// Every branch re-enables the image and overlay; only History hides the secondary button,
    /// since there is no package to remove.
    /// </summary>
    private void SetEntryState(DownloadState state)
    {
        switch (state)
        {
            case DownloadState.History:
                _experienceImageOverlay.sprite = _downloadOverlayImage;
                _experienceImageOverlay.gameObject.SetActive(true);
                _experienceImage.gameObject.SetActive(true);
                _primaryActionButton.image.sprite = _downloadButtonImage;
                _secondaryActionButton.image.sprite = _removeButtonImage;
                _secondaryActionButton.gameObject.SetActive(false);
                _experienceName.color = _experienceNameDisabledColor;
                _experienceInfo.color = _actionDefaultColor;
                _experienceInfo.text = "";
                break;
            case DownloadState.Error:
                _experienceImageOverlay.sprite = _retryOverlayImage;
                _experienceImageOverlay.gameObject.SetActive(true);
                _experienceImage.gameObject.SetActive(true);
                _primaryActionButton.image.sprite = _retryButtonImage;
                _secondaryActionButton.gameObject.SetActive(true);
                _secondaryActionButton.image.sprite = _removeButtonImage;
                _experienceName.color = _experienceNameDefaultColor;
                _experienceInfo.color = _actionErrorColor;
                _experienceInfo.text = ErrorMessage + GetFilesizeProgressText();
                break;
            case DownloadState.Queued:
                _experienceImageOverlay.sprite = _queuedOverlayImage;
                _experienceImageOverlay.gameObject.SetActive(true);
                _experienceImage.gameObject.SetActive(true);
                _primaryActionButton.image.sprite = _downloadButtonImage;
                _secondaryActionButton.gameObject.SetActive(true);
                _secondaryActionButton.image.sprite = _removeButtonImage;
                _experienceName.color = _experienceNameDefaultColor;
                _experienceInfo.color = _actionDefaultColor;
                _experienceInfo.text = QueuedMessage + GetFilesizeProgressText();
                break;
            case DownloadState.Downloading:
                _experienceImageOverlay.sprite = _progressOverlayImage;
                _experienceImageOverlay.gameObject.SetActive(true);
                _experienceImage.gameObject.SetActive(true);
                _primaryActionButton.image.sprite = _launchButtonInactiveImage;
                _secondaryActionButton.gameObject.SetActive(true);
                _secondaryActionButton.image.sprite = _removeButtonImage;
                _experienceName.color = _experienceNameDefaultColor;
                _experienceInfo.color = _actionActiveColor;
                _experienceInfo.text = ProgressMessage + GetFilesizeProgressText();
                break;
            case DownloadState.Ready:
                _experienceImageOverlay.sprite = _playOverlayImage;
                _experienceImageOverlay.gameObject.SetActive(true);
                _experienceImage.gameObject.SetActive(true);
                _primaryActionButton.image.sprite = _launchButtonImage;
                _secondaryActionButton.gameObject.SetActive(true);
                _secondaryActionButton.image.sprite = _removeButtonImage;
                _experienceName.color = _experienceNameDefaultColor;
                _experienceInfo.color = _actionDefaultColor;
                _experienceInfo.text = GetFilesizeText();
                break;
        }
    }

    /// <summary>
    /// Repeats the text rules of SetEntryState each frame. GetFilesizeProgressText reads the
    /// package, which is present in every state except History.
    /// </summary>
    private void UpdateInfoText()
    {
        switch (_downloadState)
        {
            case DownloadState.History:
                _experienceInfo.text = "";
                break;
            case DownloadState.Error:
                _experienceInfo.text = ErrorMessage + GetFilesizeProgressText();
                break;
            case DownloadState.Queued:
                _experienceInfo.text = QueuedMessage + GetFilesizeProgressText();
                break;
            case DownloadState.Downloading:
                _experienceInfo.text = ProgressMessage + GetFilesizeProgressText();
                break;
            case DownloadState.Ready:
                _experienceInfo.text = GetFilesizeText();
                break;
        }
    }

    public void SetScreenController(DownloadScreenController controller)
    {
        _screenController = controller;
    }

    public void SetPackage(DownloadPackage package)
    {
        _package = package;
    }

    public void SetHeader(DownloadHeader header)
    {
        // The stored header supplies the scene name when the primary button starts a download.
        _header = header;

        SetName(header.name);
        SetSubtitle(header.subtitle);
        SetDescription(header.description);
        SetThumbnail(header.thumbnail);
    }

    public void SetName(string text)
    {
        _experienceName.text = text;
    }

    public void SetSubtitle(string text)
    {
        _experienceSubtitle.text = text;
    }

    public void SetDescription(string text)
    {
        _expereinceDescription.text = text;
    }

    public void SetFilesize(ulong size)
    {
        _filesize = size;
    }

    public string GetFilesizeText()
    {
        return FilesizeToString(_filesize);
    }

    /// <summary>
    /// Progress counts only once the download has started and is above zero; otherwise it is 0. For
    /// example, 2048 bytes at 0.5 gives "1.00 KB / 2.00 KB".
    /// </summary>
    public string GetFilesizeProgressText()
    {
        var progress = 0f;
        if (_package.DownloadStarted && _package.DownloadProgress > 0)
        {
            progress = _package.DownloadProgress;
        }

        return FilesizeToString((ulong) (_filesize * progress)) + " / " + FilesizeToString(_filesize);
    }

    /// <summary>
    /// Each unit is 1024 times the one before it.
    /// </summary>
    private static readonly string[] Units = {"B", "KB", "MB", "GB", "TB", "PB", "EB"};

    /// <summary>
    /// Picks the largest unit whose power of 1024 does not exceed size, then divides and shows two
    /// decimals. For example, 1536 fails the 1024 limit at index 0 and passes the 1048576 limit at
    /// index 1, giving 1536 / 1024 = "1.50 KB". Zero gives "0.00 B". Sizes of 2^60 or more end the
    /// loop at index 6 and show EB, so the shift never reaches 64.
    /// </summary>
    private static string FilesizeToString(ulong size)
    {
        var index = 0;
        for (index = 0; index < Units.Length - 1; index++)
        {
            var limit = 1UL << ((index + 1) * 10);
            if (size < limit)
            {
                break;
            }
        }

        var finalSize = (double) size / (1UL << (index * 10));
        return $"{finalSize:0.00} {Units[index]}";
    }

    public void SetThumbnail(string url)
    {
        // Loads the image from the URL in a coroutine on this row, so it appears after the row is
        // set up.
        StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(_experienceImage, url, false, -1f, true, true));
    }

    public void OnClickPrimaryAction()
    {
        switch (_downloadState)
        {
            case DownloadState.History:
            case DownloadState.Error:
            case DownloadState.Queued:
                // Starting or restarting a download replaces the package reference with the one
                // returned for the header's scene name and reads the size from it.
                _package = SeekBundleManager.GetInstance().StartSceneBundleDownload(_header.scene_name);
                _filesize = _package.GetFilesize();
                break;
            case DownloadState.Downloading:
                break;
            case DownloadState.Ready:
                LaunchArExperience();
                break;
        }
    }

    public void OnClickSecondaryAction()
    {
        switch (_downloadState)
        {
            case DownloadState.History:
                break;
            case DownloadState.Queued:
                // Queued and errored packages are cancelled and the row is removed at once.
                DownloadManager.CancelPackageDownload(_package);
                _screenController.RemoveDownloadPackage(_package.Header, _package);
                break;
            case DownloadState.Downloading:
                // During a download the cancel waits for confirmation and the row is not removed
                // here; the next Update restyles it from the package's flags.
                _screenController.ShowPopUpDialog("Download In Progress", "Are you sure you want to cancel?", () =>
                {
                    DownloadManager.CancelPackageDownload(_package);
                }, null);
                break;
            case DownloadState.Ready:
                // A ready package is deleted from the cache, rather than cancelled, before the row
                // is removed.
                DownloadManager.DeleteCachedPackage(_package);
                _screenController.RemoveDownloadPackage(_package.Header, _package);
                break;
            case DownloadState.Error:
                DownloadManager.CancelPackageDownload(_package);
                _screenController.RemoveDownloadPackage(_package.Header, _package);
                break;
        }
    }

    public void OnToggleDetails()
    {
        ToggleDetailsPanel(!_showDetails);
    }

    /// <summary>
    /// The button shows the opposite action: the hide image while the panel is open and the show
    /// image while it is closed.
    /// </summary>
    public void ToggleDetailsPanel(bool state)
    {
        _showDetails = state;
        _detailsPanel.SetActive(_showDetails);

        switch (_showDetails)
        {
            case true:
                _toggleDetailsButton.sprite = _hideDetailsImage;
                break;
            case false:
                _toggleDetailsButton.sprite = _showDetailsImage;
                break;
        }
    }

    public void LaunchArExperience()
    {
        // No ArPoint is set, so BeginExperience loads the scene without a requirements check. The
        // thumbnail URL also serves as the ExperienceUrl that ShareExperience posts.
        var experience = new ArExperience {
            ExperienceUrl = _package.Header.thumbnail,
            ShowLoadingDialog = true,
            SceneName = _package.Header.scene_name,
            LoadingTitle = _package.Header.name + ": " + _package.Header.subtitle,
            LoadingTip = "Turn on your sound for the best experience.",
            LoadingBackground = "LoadingScreens/BeachLoadingBackground"
        };

        ARExperienceManager.GetInstance().BeginExperience(experience);
    }
}
