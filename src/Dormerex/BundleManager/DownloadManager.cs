using System.Collections.Generic;

namespace Dormerex.BundleManager
{
    /// <summary>
    /// Keeps the bundle and download headers, the download packages and the queue of running downloads,
    /// and reports to the download screen.
    /// </summary>
    public class DownloadManager
    {
        public static void LoadBundleHeaderData()
        {
        }

        public static void LoadDownloadHeaderData()
        {
        }

        public static void LoadDownloadList()
        {
        }

        public static void LoadAppBundles()
        {
        }

        public static void Update()
        {
        }

        public static DownloadHeader[] GetLoadedDownloadHeaders()
        {
            return default;
        }

        public static List<DownloadHeader> GetDownloadDisplayList(bool developerMode)
        {
            return default;
        }

        public static DownloadPackage GetDownloadPackage(string name)
        {
            return default;
        }

        public static DownloadPackage CreateDownloadPackageWithDependencies(string name)
        {
            return default;
        }

        public static void StartCachedDownload(string name, DownloadPackage package)
        {
        }

        public static void CancelPackageDownload(DownloadPackage package)
        {
        }

        public static void DeleteCachedPackage(DownloadPackage package)
        {
        }

        public static void SetDownloadScreenController(DownloadScreenController controller)
        {
        }

        public static void ClearDownloadScreenController()
        {
        }
    }
}
