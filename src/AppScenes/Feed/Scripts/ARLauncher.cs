/*
 * Drives one AR launch button whose label follows the download state of the bundle named ArName.
 * Start finds the label and looks up the package. Update polls that package every frame and moves
 * the button between download, downloading and launch states. OnButtonPressed acts on whichever
 * state Update last set: it starts a scene bundle download, does nothing, or hands an ArExperience
 * to the experience manager.
 */
using Dormerex.BundleManager;
using UnityEngine;
using UnityEngine.UI;

namespace AppScenes.Feed.Scripts
{
    public class ARLauncher : MonoBehaviour
    {
        public GameObject ArButton;
        public string ArName;

        /// <summary>
        /// Label under the fixed child path LaunchReality/Button/Text, rewritten by Update.
        /// </summary>
        private Text _text;

        /// <summary>
        /// Starts as Download. Update rewrites the label only when this changes, except while
        /// downloading.
        /// </summary>
        private ButtonState _buttonState;

        private DownloadPackage _arPackage;

        // Use this for initialization
        public void Start()
        {
            _text = this.transform.Find("LaunchReality/Button/Text").GetComponent<Text>();
            // Can be null when no package exists yet for ArName. Update keeps retrying the lookup
            // while it is null, so a name set after Start is still picked up.
            _arPackage = DownloadManager.GetDownloadPackage(ArName);
            _buttonState = ButtonState.Download;
        }

        // Update is called once per frame
        public void Update()
        {
            // first check if we have a package
            if (_arPackage == null)
            {
                _arPackage = DownloadManager.GetDownloadPackage(ArName);
            }
            else if (_arPackage.DownloadComplete || _arPackage.DownloadCached)
            {
                // Guards so the label is written once on entering the launch state, not every
                // frame.
                if (_buttonState != ButtonState.Launch)
                {
                    _buttonState = ButtonState.Launch;
                    _text.text = "Launch Experience";
                }
            }
            else if (_arPackage.DownloadStarted)
            {
                // Rewritten every frame so the percentage stays current: progress 0.5 gives
                // "Downloading...  50%", and progress 0 shows no percentage.
                _buttonState = ButtonState.Downloading;
                _text.text = "Downloading..." +
                             (_arPackage.DownloadProgress > 0 ? "  " + Mathf.RoundToInt(_arPackage.DownloadProgress * 100) + "%" : string.Empty);
            }
            else if (_buttonState != ButtonState.Download)
            {
                // Reached when a package exists that is neither complete, cached nor started.
                _buttonState = ButtonState.Download;
                _text.text = "Download Reality";
            }
        }

        public void OnButtonPressed()
        {
            switch (_buttonState)
            {
                case ButtonState.Download:
                    // start the download
                    SeekBundleManager bundleManager = SeekBundleManager.GetInstance();
                    // Replaces the tracked package with the one the new download returns, so
                    // Update follows it from the next frame.
                    _arPackage = bundleManager.StartSceneBundleDownload(ArName);
                    break;
                case ButtonState.Downloading:
                    // do nothing
                    break;
                case ButtonState.Launch:
                    LaunchArExperience();
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        public void LaunchArExperience()
        {
            // Looks the package up again by name instead of using _arPackage; its header name
            // becomes the loading title.
            var package = DownloadManager.GetDownloadPackage(ArName);
            ArExperience exp = new ArExperience();
            exp.ExperienceUrl = string.Empty;
            exp.ShowLoadingDialog = true;
            exp.SceneName = ArName;
            exp.LoadingTitle = package.Header.name;
            exp.LoadingTip = "Turn on your sound for the best experience.";
            exp.LoadingBackground = "LoadingScreens/BeachLoadingBackground";
            ARExperienceManager.GetInstance().BeginExperience(exp);
        }

        /// <summary>
        /// Update sets these states and OnButtonPressed only reads them.
        /// </summary>
        private enum ButtonState
        {
            Download,
            Downloading,
            Launch
        }
    }
}
