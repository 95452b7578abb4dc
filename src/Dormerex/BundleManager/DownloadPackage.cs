/*
 * Groups the bundles belonging to one DownloadHeader. It starts all of their downloads together,
 * reports the first error found among them, and sums their declared sizes. The status flags and
 * progress values are public fields that this class itself never sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dormerex.BundleManager
{
    public class DownloadPackage
    {
        private static readonly bool _debug = false;

        public DownloadHeader Header;
        public List<CachedSeekBundle> BundleList = new List<CachedSeekBundle>();

        public bool IsReady;
        public bool DownloadCached;
        public bool DownloadStarted;
        public bool DownloadComplete;
        public bool DownloadError;
        public float DownloadProgress;
        public float MaxDownloadProgress;

        public void DownloadAllBundles()
        {
            if(_debug)
            {
                Debug.Log("DownloadAllBundles: [" + Header.scene_name + "] Started");
            }

            foreach(var bundle in BundleList)
            {
                if (_debug)
                {
                    Debug.Log("DownloadAllBundles: [" + Header.scene_name + "] Downloading Bundle, " + bundle.GetBundleHeader().name + ", Type - " + Header.package_type);
                }

                // Packages that are not scene packages turn off each bundle's loading indicator
                // flag before their requests start.
                if (Header.package_type != DownloadPackageType.ScenePackage)
                {
                    bundle.SetShowLoadingIndicator();
                }
                // Uses the bundle's own header URL. A bundle that already has an active request is
                // skipped.
                bundle.CreateRequest();
            }
            if (_debug)
            {
                Debug.Log("DownloadAllBundles: [" + Header.scene_name + "] Complete");
            }
        }

        public string GetErrorMessage()
        {
            // Errors are checked in list order, so only the first failing bundle's message is
            // returned. Returns an empty string when no bundle has failed.
            for (int i = 0; i < BundleList.Count; i++)
            {
                var b = BundleList[i];

                if (b.IsError)
                {
                    return b.ErrorMessage;
                }
            }

            return string.Empty;
        }

        // returns the combined file size of all the bundles
        public UInt64 GetFilesize()
        {
            // Adds each header's filesize starting from 0UL. For example, bundles of 100, 200 and
            // 50 bytes give 350. An empty list gives 0.
            var fileSize = BundleList.Aggregate(0UL, (current, bundle) => current + bundle.GetBundleHeader().filesize);
            if (_debug)
            {
                Debug.Log("GetFilesize: [" + Header.scene_name + "] Size = " + fileSize);
            }
            return fileSize;
        }
    }
}
