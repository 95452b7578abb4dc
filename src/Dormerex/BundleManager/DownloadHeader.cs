using System;
using UnityEngine;

namespace Dormerex.BundleManager
{
    //class to store the 'local values' - typically stored inside of JSON
    [Serializable]
    public class DownloadHeader
    {
        /// <summary>
        /// Fields keep their snake_case names so that name-based JSON serializers match the stored
        /// keys.
        /// </summary>
        public string scene_name;
        public string name;
        public string subtitle;
        public string description;
        public string loading_background;
        public string thumbnail;
        public DownloadPackageType package_type;
        public bool published;
        public string[] platforms;
        public string[] dependencies;
        public bool stored_history;
    }
}
