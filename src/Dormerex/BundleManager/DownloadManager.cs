using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using Utils;

namespace Dormerex.BundleManager
{
    /// <summary>
    /// Keeps the bundle and download headers, the download packages and the queue of running downloads,
    /// and reports to the download screen.
    /// The headers come from two JSON manifests (arrays of BundleHeader and of DownloadHeader) under
    /// SeekBundleManager's platform path. Queued packages download one at a time, in order; a package
    /// holds its scene bundle (scene packages), the bundles its header lists, and their dependencies
    /// ahead of them.
    /// </summary>
    public class DownloadManager
    {
        private static readonly string _bundleManifestFile = "bundle-manifest.json";
        private static readonly string _downloadManifestFile = "download-manifest.json";

        private static Dictionary<string, BundleHeader> _bundleHeaders = new Dictionary<string, BundleHeader>();
        private static List<DownloadHeader> _downloadHeaders = new List<DownloadHeader>();
        private static Dictionary<string, DownloadPackage> _packages = new Dictionary<string, DownloadPackage>();
        private static List<DownloadPackage> _queue = new List<DownloadPackage>();
        private static DownloadScreenController _downloadScreen;

        public static void LoadBundleHeaderData()
        {
            SeekBundleManager.GetInstance().StartCoroutine(LoadManifest(_bundleManifestFile, json =>
            {
                _bundleHeaders = JsonMapper.ToObject<BundleHeader[]>(json).ToDictionary(header => header.name);
                SeekBundleManager.GetInstance().SetBundleHeaderDataReady();
            }));
        }

        public static void LoadDownloadHeaderData()
        {
            SeekBundleManager.GetInstance().StartCoroutine(LoadManifest(_downloadManifestFile, json =>
            {
                _downloadHeaders = JsonMapper.ToObject<DownloadHeader[]>(json).ToList();
                SeekBundleManager.GetInstance().SetDownloadHeaderDataReady();
            }));
        }

        private static IEnumerator LoadManifest(string file, Action<string> onLoaded)
        {
            using (var request = UnityWebRequest.Get(SeekBundleManager.GetPlatformSpecificBundlePath() + file))
            {
                yield return request.SendWebRequest();
                if (request.isNetworkError || request.isHttpError)
                {
                    Debug.LogError("DownloadManager: Unable to load " + file + " (" + request.error + ")");
                    yield break;
                }
                onLoaded(request.downloadHandler.text);
            }
        }

        /// <summary>
        /// Once the bundle headers are in, gives each experience of the saved download list whose files
        /// are all still cached its package back, marked cached and from history.
        /// </summary>
        public static void LoadDownloadList()
        {
            SeekBundleManager.GetInstance().StartCoroutine(WhenReady(() =>
            {
                foreach (var header in PlayerPrefsSeek.getDownloadList() ?? new DownloadHeader[0])
                {
                    header.stored_history = true;
                    var package = BuildPackage(header);
                    if (package.DownloadCached && !_packages.ContainsKey(header.scene_name))
                    {
                        _packages[header.scene_name] = package;
                    }
                }
            }, false));
        }

        /// <summary>
        /// Once both manifests are in, queues the app's own asset packages (the published ones).
        /// </summary>
        public static void LoadAppBundles()
        {
            SeekBundleManager.GetInstance().StartCoroutine(WhenReady(() =>
            {
                foreach (var header in _downloadHeaders.Where(h => h.published && h.package_type == DownloadPackageType.AssetPackage))
                {
                    StartCachedDownload(header.scene_name, CreateDownloadPackageWithDependencies(header.scene_name));
                }
            }, true));
        }

        private static IEnumerator WhenReady(Action action, bool needDownloadHeaders)
        {
            while (!SeekBundleManager.BundleHeaderDataReady || (needDownloadHeaders && !SeekBundleManager.DownloadHeaderDataReady))
            {
                yield return null;
            }
            action();
        }

        /// <summary>
        /// Starts the first queued package once those ahead of it are done, then polls every bundle of
        /// each started package: any error (or no bundle at all) fails the package, all done completes it. Progress is the
        /// bundles' progress weighted by their header sizes.
        /// </summary>
        public static void Update()
        {
            foreach (var package in _queue.ToArray())
            {
                if (!package.DownloadStarted)
                {
                    if (_queue[0] != package)
                    {
                        break;
                    }
                    package.DownloadStarted = true;
                    package.DownloadAllBundles();
                }

                ulong total = 0;
                double received = 0;
                var complete = true;
                var error = package.BundleList.Count == 0;
                foreach (var bundle in package.BundleList)
                {
                    bundle.Update();
                    var size = bundle.GetBundleHeader().filesize;
                    total += size;
                    received += size * (double)bundle.DownloadProgress;
                    error |= bundle.IsError;
                    complete &= bundle.IsDone;
                }

                package.DownloadError = error;
                package.DownloadComplete = complete && !error;
                package.IsReady = package.DownloadComplete;
                package.DownloadProgress = total > 0 ? (float)(received / total) : package.DownloadComplete ? 1f : 0f;
                package.MaxDownloadProgress = Mathf.Max(package.MaxDownloadProgress, package.DownloadProgress);

                if (error || package.DownloadComplete)
                {
                    _queue.Remove(package);
                    if (package.DownloadComplete)
                    {
                        PlayerPrefsSeek.saveDownloadList();
                    }
                }
            }
        }

        /// <summary>The headers of the downloaded (complete or cached) packages, as the saved list keeps them.</summary>
        public static DownloadHeader[] GetLoadedDownloadHeaders()
        {
            return _packages.Values.Where(p => p.DownloadComplete || p.DownloadCached).Select(p => p.Header).ToArray();
        }

        /// <summary>The scene packages to list: the published ones, or all of them in developer mode.</summary>
        public static List<DownloadHeader> GetDownloadDisplayList(bool developerMode)
        {
            return _downloadHeaders.Where(h => h.package_type == DownloadPackageType.ScenePackage && (developerMode || h.published)).ToList();
        }

        public static DownloadPackage GetDownloadPackage(string name)
        {
            DownloadPackage package;
            return _packages.TryGetValue(name, out package) ? package : null;
        }

        /// <summary>
        /// A fresh package for that scene, held in place of any earlier one (whose requests are
        /// cancelled). A name no download header lists gets a scene package named after it.
        /// </summary>
        public static DownloadPackage CreateDownloadPackageWithDependencies(string name)
        {
            DownloadPackage previous;
            if (_packages.TryGetValue(name, out previous))
            {
                _queue.Remove(previous);
                previous.BundleList.ForEach(bundle => bundle.CancelRequest());
            }

            var header = _downloadHeaders.FirstOrDefault(h => h.scene_name == name)
                         ?? new DownloadHeader { scene_name = name, name = name, package_type = DownloadPackageType.ScenePackage };
            var package = BuildPackage(header);
            _packages[name] = package;
            return package;
        }

        private static DownloadPackage BuildPackage(DownloadHeader header)
        {
            var package = new DownloadPackage { Header = header };
            if (header.package_type == DownloadPackageType.ScenePackage)
            {
                AddBundle(package, SeekBundleManager.GetSceneBundleName(header.scene_name));
            }
            foreach (var dependency in header.dependencies ?? new string[0])
            {
                AddBundle(package, dependency);
            }
            package.DownloadCached = package.BundleList.Count > 0 && package.BundleList.All(bundle => bundle.IsCached());
            return package;
        }

        private static void AddBundle(DownloadPackage package, string bundleName)
        {
            if (package.BundleList.Any(bundle => bundle.GetBundleHeader().name == bundleName))
            {
                return;
            }

            BundleHeader header;
            if (!_bundleHeaders.TryGetValue(bundleName, out header))
            {
                Debug.LogError("DownloadManager: No bundle header for " + bundleName);
                return;
            }

            foreach (var dependency in header.dependencies ?? new string[0])
            {
                AddBundle(package, dependency);
            }

            var cachedBundle = new CachedSeekBundle();
            cachedBundle.SetBundleHeader(header);
            package.BundleList.Add(cachedBundle);
        }

        /// <summary>Queues the package (it keeps its place if already queued) and shows it on the download screen.</summary>
        public static void StartCachedDownload(string name, DownloadPackage package)
        {
            _packages[name] = package;
            if (!_queue.Contains(package))
            {
                _queue.Add(package);
            }

            if (_downloadScreen != null)
            {
                _downloadScreen.AddDownloadPackage(package.Header, package);
            }
        }

        /// <summary>
        /// Stops and forgets the package. The download screen is told only when it was running: a row
        /// cancelling a queued or failed download clears itself.
        /// </summary>
        public static void CancelPackageDownload(DownloadPackage package)
        {
            var running = package.DownloadStarted && !package.DownloadError && !package.DownloadComplete;
            foreach (var bundle in package.BundleList)
            {
                bundle.CancelRequest();
            }
            package.DownloadStarted = package.DownloadComplete = package.DownloadError = package.IsReady = false;
            package.DownloadProgress = 0f;
            Forget(package);
            if (running && _downloadScreen != null)
            {
                _downloadScreen.RemoveDownloadPackage(package.Header, package);
            }
        }

        /// <summary>
        /// Removes the package's files (asset bundles from the cache, data files from disk) and forgets
        /// it; the row that asks clears itself.
        /// </summary>
        public static void DeleteCachedPackage(DownloadPackage package)
        {
            foreach (var bundle in package.BundleList)
            {
                if (bundle.GetBundleHeader().filetype == BundleDataType.AssetBundle)
                {
                    bundle.ClearCachedData();
                }
                else
                {
                    bundle.RemoveDataFile();
                }
            }
            package.DownloadCached = package.DownloadComplete = package.IsReady = false;
            Forget(package);
        }

        private static void Forget(DownloadPackage package)
        {
            _queue.Remove(package);
            DownloadPackage held;
            if (_packages.TryGetValue(package.Header.scene_name, out held) && held == package)
            {
                _packages.Remove(package.Header.scene_name);
            }
            PlayerPrefsSeek.saveDownloadList();
        }

        public static void SetDownloadScreenController(DownloadScreenController controller)
        {
            _downloadScreen = controller;
        }

        public static void ClearDownloadScreenController()
        {
            _downloadScreen = null;
        }
    }
}
