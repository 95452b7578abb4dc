/*
 * Describes one downloadable file: its name, URL, type, size in bytes and dependency names. The
 * crc and hash are used when requesting asset bundles and checking the cache.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Dormerex.BundleManager
{
    [Serializable]
    public class BundleHeader
    {
        public string               name;
        public string               url;
        public BundleDataType       filetype;
        public uint                 crc;        //asset bundle specific
        public string               hash;       //asset bundle specific
        public ulong                filesize;
        public string[]             dependencies;
    }

}
