/*
 * Keeps one persistent Unity component that drives asset bundle downloads and ties downloaded
 * bundles to the scenes that use them. GetInstance creates it on demand, its Start runs Initialize
 * to begin loading header data, the download list and app bundles, and each Update pumps
 * DownloadManager and latches IsReady once both header flags and Unity's cache are ready.
 * LoadSceneFromBundle downloads a scene's package, records its bundles under the scene name in a
 * static map, then hands the scene load to NavigationBar. When a scene with a different name
 * loads, the bundles recorded for the previous scene are unloaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using TMPro;
using Seek.Network;

namespace Dormerex.BundleManager
{
    public class SeekBundleManager : MonoBehaviour
    {
        /// <summary>
        /// Set only by GetInstance; CompleteLoadSceneFromBundle reads it, so it must be set before
        /// that coroutine runs.
        /// </summary>
        private static SeekBundleManager _instance;
        /// <summary>
        /// Created during static initialization and handed out by GetDownloadManager; the calls in
        /// this class go through DownloadManager's static members instead.
        /// </summary>
        private static DownloadManager _downloadManager = new DownloadManager();
        /// <summary>
        /// Name of the scene last reported by sceneLoaded; OnSceneLoaded unloads the bundles
        /// recorded under it before replacing it.
        /// </summary>
        private static string _curScene = string.Empty;
        /// <summary>
        /// Maps a scene name to the bundles downloaded for it; after an unload the key stays with
        /// an empty list, so a later load of that scene reuses the entry.
        /// </summary>
        private static Dictionary<string, List<CachedSeekBundle>> _sceneBundleList = new Dictionary<string, List<CachedSeekBundle>>();

        private static readonly string _rootBundlePath = "https://bundles.example/AssetBundles/";
        private static readonly string _appManifestFile = "seek-app";
        private static readonly string _manifestSuffix = "-manifest";

        // Platform Paths
        private static readonly string _pathStaging = "Staging/";
        /// <summary>
        /// Segments are joined as root, environment, platform, then experiences folder; each ends
        /// in a slash so plain concatenation forms the path.
        /// </summary>
        private static readonly string _pathProduction = "Production/";
        private static readonly string _pathExperiences = "arexperiences/";
        private static readonly string _pathIPhone = "iOS/";
        private static readonly string _pathAndroid = "Android/";
        private static readonly string _pathWindows = "StandaloneWindows/";
        private static readonly string _pathMacOS = "StandaloneOSXUniversal/";

        private static readonly bool _debug = false;



        #region GETTERS / SETTERS
        /// <summary>
        /// Turned on by Update and never turned off; the two header flags are set only through
        /// SetBundleHeaderDataReady and SetDownloadHeaderDataReady.
        /// </summary>
        public static bool IsReady { get; private set; }
        public static bool BundleHeaderDataReady { get; private set; }
        public static bool DownloadHeaderDataReady { get; private set; }
        #endregion





        #region SINGLETON METHODS
        /// <summary>
        /// Lazily builds a GameObject with this component; DontDestroyOnLoad keeps it and its
        /// sceneLoaded subscription alive across scene switches, so later calls return the same
        /// instance.
        /// </summary>
        public static SeekBundleManager GetInstance()
        {
            if (_instance == null)
            {
                GameObject bundleManagerObj = new GameObject("SeekBundleManager");
                DontDestroyOnLoad(bundleManagerObj);
                _instance = bundleManagerObj.AddComponent<SeekBundleManager>();
            }

            return _instance;
        }

        public static DownloadManager GetDownloadManager()
        {
            return _downloadManager;
        }
        #endregion





        #region EVENTS
        /// <summary>
        /// Subscribing here and removing in OnDisable keeps one handler attached while enabled; the
        /// handler is static, so a second += without -= would make it run twice per load.
        /// </summary>
        public void OnEnable()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        public void OnDisable()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        public void Start()
        {
            Initialize();
        }

        /// <summary>
        /// Only starts the four loads; readiness is reported later through the setter methods,
        /// which Update checks.
        /// </summary>
        public static void Initialize()
        {
            DownloadManager.LoadBundleHeaderData();
            DownloadManager.LoadDownloadHeaderData();
            DownloadManager.LoadDownloadList();
            DownloadManager.LoadAppBundles();
        }

        public void Update()
        {
            // IsReady needs Unity's Caching.ready in addition to both header flags.
            if (!IsReady && BundleHeaderDataReady && DownloadHeaderDataReady && Caching.ready)
            {
                IsReady = true;
            }

            // Runs every frame, also before IsReady, so queued downloads advance only while this
            // component is enabled.
            DownloadManager.Update();
        }

        public void SetBundleHeaderDataReady()
        {
            BundleHeaderDataReady = true;
        }

        public void SetDownloadHeaderDataReady()
        {
            DownloadHeaderDataReady = true;
        }
        #endregion









        #region SCENE MANAGEMENT
        /// <summary>
        /// The load mode is not checked, so an additive load of a differently named scene also
        /// unloads the previous scene's bundles; reloading the same scene keeps them.
        /// </summary>
        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Make sure we know what scene we are in.
            if (_curScene == scene.name)
            {
                return;
            }
                        
            // Unloading before updating _curScene releases only the old scene's bundles; those of
            // the new scene, recorded under its own name, stay loaded.
            UnloadSceneBundles(_curScene);
            _curScene = scene.name;
        }

        #region BUNDLE SCENE SWITCHING
        /// <summary>
        /// A scene already in the map has its earlier bundles unloaded and its list emptied, so the
        /// list ends up holding only this download's bundles; otherwise an empty list is added. The
        /// rest runs as a coroutine on this component.
        /// </summary>
        public void LoadSceneFromBundle(string sceneName, bool showLoadingDialog = true, string loadingTitle = "", string loadingTip = "", string loadingBackground = "")
        {
            // Check to make sure this isn't already added to our scene list.
            if (_sceneBundleList.ContainsKey(sceneName))
            {
                UnloadSceneBundles(sceneName);
            }
            else
            {
                _sceneBundleList.Add(sceneName, new List<CachedSeekBundle>());
            }

            // Start the async load process.
            StartCoroutine(CompleteLoadSceneFromBundle(sceneName, showLoadingDialog, loadingTitle, loadingTip, loadingBackground));
        }

        /// <summary>
        /// Polls the package once per frame until it reports completion or an error; on error it
        /// logs and stops, leaving the scene's list empty and the scene not loaded.
        /// </summary>
        static IEnumerator CompleteLoadSceneFromBundle(string sceneName, bool showLoadingDialog, string loadingTitle, string loadingTip, string loadingBackground)
        {
            if (_debug)
            {
                Debug.Log("LoadSceneFromBundle: Scene = " + sceneName);
            }

            // Start the Download.
            DownloadPackage package = _instance.StartSceneBundleDownload(sceneName);
            // There is no timeout, so the coroutine waits for as long as neither flag turns true.
            while (!package.DownloadComplete && !package.DownloadError)
            {
                yield return null;
            }

            if (_debug)
            {
                Debug.Log("LoadSceneFromBundle: Package ready.");
            }

            if (package.DownloadError)
            {
                Debug.LogError("SeekBundleManager.LoadSceneFromBundle: Error downloading bundle! (" + package.GetErrorMessage() + ")");
                yield break;
            }

            // Add our cached bundle set to our scene list.
            foreach (CachedSeekBundle bundle in package.BundleList)
            {
                // Recording the bundles before the scene load starts lets UnloadSceneBundles
                // release them when another scene replaces this one.
                _sceneBundleList[sceneName].Add(bundle);
            }

            // Start Loading In The Scene.
            if (_debug)
            {
                Debug.Log("LoadSceneFromBundle: Async scene load started.");
            }

            NavigationBar navBar = NavigationBar.GetInstance();
            navBar.LoadSceneAsync(sceneName, showLoadingDialog, loadingTitle, loadingTip, loadingBackground);
        }

        /// <summary>
        /// Builds a package for the scene and its dependencies, starts a cached download under the
        /// scene name, and returns the package at once so the caller can poll its flags.
        /// </summary>
        public DownloadPackage StartSceneBundleDownload(string sceneName)
        {
            // Create new package.
            if (_debug)
            {
                Debug.Log("StartSceneBundleDownload: Creating new package");
            }

            DownloadPackage package = DownloadManager.CreateDownloadPackageWithDependencies(sceneName);

            // Then create the bundle download.
            if (_debug)
            {
                Debug.Log("StartSceneBundleDownload: Starting cached download.");
            }

            DownloadManager.StartCachedDownload(sceneName, package);

            return package;
        }

        /// <summary>
        /// Does nothing for a missing map, an unknown scene or an empty list; otherwise unloads
        /// each recorded bundle and then clears the list.
        /// </summary>
        public static void UnloadSceneBundles(string sceneName)
        {
            if (_sceneBundleList == null)
            {
                return;
            }

            if (!_sceneBundleList.ContainsKey(sceneName))
            {
                return;
            }

            if (_sceneBundleList[sceneName].Count == 0)
            {
                return;
            }

            if (_debug)
            {
                Debug.Log("UnloadSceneBundles: Starting unload.");
            }

            foreach (CachedSeekBundle bundle in _sceneBundleList[sceneName])
            {
                if (_debug)
                {
                    Debug.Log("UnloadSceneBundles: Unloading bundle, " + bundle.GetBundleHeader().name);
                }

                bundle.UnloadBundleData(true);
            }

            if (_debug)
            {
                Debug.Log("UnloadSceneBundles: Clear scene bundle list.");
            }

            // Clearing keeps a second call from unloading the same bundles again, while the key
            // stays so LoadSceneFromBundle treats the scene as known.
            _sceneBundleList[sceneName].Clear();
        }
        #endregion
        #endregion






        /// <summary>
        /// Example: "Forest" gives "arexperiences/forest"; GetSceneBundleName builds the same
        /// string.
        /// </summary>
        public static string GetBundleName(string sceneName)
        {
            return _pathExperiences + sceneName.ToLower();
        }

        public static string GetBundleRootPath()
        {
            return _rootBundlePath;
        }

        /// <summary>
        /// Example on Android in production: "Forest" gives the root followed by
        /// "Production/Android/arexperiences/forest/forest"; on an unknown platform the prefix is
        /// empty, so only "arexperiences/forest/forest" remains.
        /// </summary>
        public static string GetSceneUrl(string sceneName)
        {
            return GetPlatformSpecificBundlePath() + _pathExperiences + sceneName.ToLower() + "/" + sceneName.ToLower();
        }

        public static string GetSceneBundleName(string sceneName)
        {
            return _pathExperiences + sceneName.ToLower();
        }

        /// <summary>
        /// Editors use the same folders as their matching players; any other platform logs an error
        /// and yields an empty string instead of a partial path.
        /// </summary>
        public static string GetPlatformSpecificBundlePath()
        {
            string path = _rootBundlePath;
            path += (NetworkManager.isStaging()) ? _pathStaging : _pathProduction;

            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    path += _pathAndroid;
                    break;
                case RuntimePlatform.IPhonePlayer:
                    path += _pathIPhone;
                    break;
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    path += _pathWindows;
                    break;
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    path += _pathMacOS;
                    break;
                default:
                    Debug.LogError("SeekBundleManager: Cannot resolve bundle path, unidentified platform! (" + Application.platform + ")");
                    return string.Empty;
            }

            return path;
        }
    }
}
