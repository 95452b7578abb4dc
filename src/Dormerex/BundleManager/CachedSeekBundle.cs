using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;

namespace Dormerex.BundleManager
{
    /// <summary>
    /// Wraps one download described by a BundleHeader. The owner must call Update regularly to poll
    /// it. Asset bundles go through Unity's Caching, and video files are written under
    /// persistentDataPath.
    /// </summary>
    public class CachedSeekBundle
    {
        private BundleHeader _header;
        private UnityWebRequest _request;
        private AssetBundle _bundle;
        private string _fileLocation;
        private string _fileHash;
        private bool _showLoadingIndicator;

        private static readonly bool _debug = false;

        //----------------------------------------------------
        //Public Methods
        //----------------------------------------------------
        public bool IsError
        {
            get;
            private set;
        }

        public string ErrorMessage
        {
            get;
            private set;
        }

        public bool IsDone
        {
            get;
            private set;
        }

        public float DownloadProgress
        {
            get;
            private set;
        }

        // update is called from an owner reference such as
        // async task manager - this allows the subpart to self-manage whatever
        // it needs to do each cycle
        // examples:
        //      - poll request to see if data has returned
        //      - keep track of download progress of data. (also 
        // can use this to call any callback functions your site with
        // progress updates.
        public void Update()
        {
            // Handle the request
            if (_request != null)
            {
                // Update general request states
                IsError = _request.isHttpError || _request.isNetworkError;
                ErrorMessage = _request.error;
                IsDone = _request.isDone;
                DownloadProgress = _request.downloadProgress;

                // On error the request is kept, so IsError and ErrorMessage go on being refreshed
                // from it.
                if (!IsError && IsDone)
                {
                    // The bundle is taken from the request only once.
                    if (_bundle == null)
                    {
                        LoadBundleData();
                    }
                    // After this _request is null, so later Update calls leave IsDone and
                    // DownloadProgress at their last values.
                    CloseRequest();
                }
            }
        }

        // This is a helper in cases you have dynamically created
        // a bundle header (this isn't used for 'cached bundles' because those
        // have fixed urls)
        public void SetBundleHeader(BundleHeader header)
        {
            _header = header;
        }

        public BundleHeader GetBundleHeader()
        {
            return _header;
        }

        // Create a request using the url - useful if you need to dynamically
        // create a url at start time (aws url could include 'version' number, etc)
        public void CreateRequest()
        {
            // Requires a header to have been set, because its url is read here.
            CreateRequest(_header.url);
        }

        // Create a request using both a url and a bundle header
        public void CreateRequest(string url, BundleHeader header = null)
        {
            // Check if an existing request already exists
            if (_request != null)
            {
                // Only one request at a time. Calls made while one is still held are ignored.
                if (_debug)
                {
                    Debug.Log("CachedSeekBundle.CreateRequest: Active request already exists - skipping.");
                }
                return;
            }

            // Set the header if provided
            if (header != null)
            {
                if (_debug)
                {
                    Debug.Log("CachedSeekBundle.CreateRequest: Setting header.");
                }
                _header = header;
            }

            // Check if we have a bundle header
            if (_header != null)
            {
                switch(_header.filetype)
                {
                    case BundleDataType.AssetBundle:
                        _request = CreateAssetBundleRequest(url, _header);
                        break;
                    case BundleDataType.VideoFile:
                        _request = CreateDataFileRequest(url, _header);
                        break;
                    default:
                        _request = UnityWebRequest.Get(url);
                        break;
                }
            }
            else
            {
                _request = UnityWebRequest.Get(url);
            }

            // Null also means the stored video already matches its hash. In that case IsDone is
            // already true and no loading indicator is shown.
            if(_request == null)
            {
                Debug.LogWarning("CachedSeekBundle.CreateRequest: Aborting, unable to create request.");
                return;
            }

            if(_debug)
            {
                Debug.Log("CachedSeekBundle.CreateRequest: [" + _header.name + "] Starting download.");
            }

            _request.SendWebRequest();

            // Show the loading indicator if enabled
            if (_showLoadingIndicator)
            {
                if(_debug)
                {
                    Debug.Log("CachedSeekBundle.CreateRequest: ShowLoadingIndicator - " + _header.name);
                }
                // Paired with the Dismiss in CloseRequest, which keeps the indicator's reference
                // count balanced.
                LoadingIndicator.Show();
            }
        }

        public UnityWebRequest CreateAssetBundleRequest(string url, BundleHeader header = null)
        {
            if (header == null)
            {
                return UnityWebRequest.GetAssetBundle(url);
            }
            // header.hash must parse as a Hash128 hex string. Unity keys its cache by url and hash
            // and checks the crc on download.
            return UnityWebRequest.GetAssetBundle(url, Hash128.Parse(header.hash), header.crc);
        }

        public UnityWebRequest CreateDataFileRequest(string url, BundleHeader header)
        {
            if (header == null)
            {
                Debug.LogError("CachedSeekBundle.CreateDataFileRequest: Unable to download, header not defined for file: " + url);
                return null;
            }

            // Bundle names may contain '/', so the folders for that path are created first.
            var fileLocation = GetDataFileLocation();
            var fileDirectoryPath = Path.GetDirectoryName(fileLocation);
            if (!Directory.Exists(fileDirectoryPath))
            {
                Directory.CreateDirectory(fileDirectoryPath);
            }

            if (_debug)
            {
                Debug.Log("CachedSeekBundle.CreateDataFileRequest: [" + header.name + "] Downloading file to location - " + fileLocation);
            }

            // Check to see if file already exists
            if (File.Exists(fileLocation))
            {
                if (_debug)
                {
                    Debug.Log("CachedSeekBundle.CreateDataFileRequest: [" + header.name + "] File already exists in location.");
                }
                // Reads the whole file to compute its MD5 before deciding.
                if (IsCached())
                {
                    if (_debug)
                    {
                        Debug.Log("CachedSeekBundle.CreateDataFileRequest: [" + header.name + "] Existing file matches hash, skipping download.");
                    }
                    IsDone = true;
                    DownloadProgress = 1.0f;
                    return null;
                }
                // A file that does not match is deleted so the new download writes a complete
                // copy.
                File.Delete(fileLocation);
                if (_debug)
                {
                    Debug.Log("CachedSeekBundle.CreateDataFileRequest: [" + header.name + "] Deleting existing file and re-downloading");
                }
            }

            var webRequest = UnityWebRequest.Get(url);
            // using the downloadhandlerfile automatically writes downloaded buffer to storage
            var downloadHandler = new DownloadHandlerFile(fileLocation);
            // A partial file is removed if the request is aborted, including when it is disposed
            // before it finishes.
            downloadHandler.removeFileOnAbort = true;
            webRequest.downloadHandler = downloadHandler;

            // Cleared so the next IsCached check hashes the newly written file instead of reusing
            // the old result.
            _fileHash = null;
            if (_debug)
            {
                Debug.Log("CachedSeekBundle.CreateDataFileRequest: [" + header.name + "] Request created.");
            }
            return webRequest;
        }

        public void CancelRequest()
        {
            // Reset cached request values
            IsDone = false;
            IsError = false;
            ErrorMessage = null;
            DownloadProgress = 0.0f;

            UnloadBundleData();
            CloseRequest();
        }

        private void CloseRequest()
        {
            if (_request == null)
            {
                return;
            }

            // Disposing an unfinished request aborts it.
            _request.Dispose();
            _request = null;

            // Dismiss the loading indicator if enabled
            if (_showLoadingIndicator)
            {
                if (_debug)
                {
                    Debug.Log("CachedSeekBundle.CreateRequest: DismissLoadingIndicator - " + _header.name);
                }
                LoadingIndicator.Dismiss();
            }
        }

        private void LoadBundleData()
        {
            if (_header.filetype != BundleDataType.AssetBundle)
            {
                return;
            }
            // Only valid on a finished request that was created with GetAssetBundle.
            _bundle = DownloadHandlerAssetBundle.GetContent(_request);
        }

        public void UnloadBundleData(bool unloadAllLoadedObjects = true)
        {
            if (_bundle == null)
            {
                return;
            }
            // With true, objects already loaded from the bundle are destroyed as well.
            _bundle.Unload(unloadAllLoadedObjects);
        }

        public bool IsCached()
        {
            switch(_header.filetype)
            {
                case BundleDataType.AssetBundle:
                    return IsAssetBundleCached();
                case BundleDataType.VideoFile:
                    return IsDataFileCached();
                default:
                    return false;
            }
        }

        private bool IsAssetBundleCached()
        {
            // True only if Unity's cache holds this url at this exact hash.
            return Caching.IsVersionCached(_header.url, Hash128.Parse(_header.hash));
        }

        private bool IsDataFileCached()
        {
            // NOTE: This check is a bit of an abuse since its compared against the lowercase md5
            //       in the hash - but it works with minimal code

            // Check if we have the file hash - if so just use it
            if (!string.IsNullOrEmpty(_fileHash))
            {
                // Case-sensitive comparison, so header.hash must be 32 lowercase hex characters.
                return _fileHash.Equals(_header.hash);
            }

            // Make sure the file exists and we have a hash
            var fileLocation = GetDataFileLocation();
            if (!File.Exists(fileLocation))
            {
                return false;
            }

            // NOTE: Since the file exists, we need to calculate the hash of the data and compare to the desired hash.
            // It is important to note, that this does have to load the entire video file into memory to perform this check.
            byte[] fileData = File.ReadAllBytes(fileLocation);
            // Stored so later checks skip reading the file again.
            _fileHash = CalculateMD5(fileData);

            return _fileHash.Equals(_header.hash);
        }

        public void ClearCachedData()
        {
            CancelRequest();
            // Clears cached versions by the name after the last '/'.
            Caching.ClearAllCachedVersions(GetBundleBaseName(_header));
        }

        public void RemoveDataFile()
        {
            CancelRequest();
            var location = GetDataFileLocation();
            // NOTE: This is expecting the GetFileLocation to be based on the name of the bundle metadata, not the url to the file
            if (File.Exists(location))
            {
                // The path comes from the header name plus the url's extension, so a file saved
                // under an earlier name is not found here.
                File.Delete(location);
            }
        }

        // Called by external polls for pagination.
        // The loading indicator is currently kept disabled for these downloads.
        public void SetShowLoadingIndicator()
        {
            _showLoadingIndicator = false;
        }

        // Returns /Application.persistentDataPath/{NAME_OF_BUNDLE}.extension
        private string GetDataFileLocation()
        {
            // Fixed on first use, so later header changes do not move the file. The name
            // "videos/intro" with a url ending "intro.mp4" gives
            // persistentDataPath/videos/intro.mp4.
            if (string.IsNullOrEmpty(_fileLocation))
            {
                _fileLocation = Application.persistentDataPath + "/" + 
                    _header.name + Path.GetExtension(_header.url);
            }
            return _fileLocation;
        }

        /// <summary>
        /// NOTE: I tried this approach to trying to get the ETag from the server, but
        ///   never seemed to get back the tag regardless of which server or header I tried.
        /// </summary>
        private string GetDataFileHash(string url)
        {
            var webRequest = UnityWebRequest.Head(url);
            {
                webRequest.SendWebRequest();
                while(!webRequest.isDone && !webRequest.isHttpError && !webRequest.isNetworkError)
                {
                }

                if(webRequest.isHttpError || webRequest.isNetworkError)
                {
                    Debug.LogError("CachedSeekBundle.GetDataFileHash: Unable to download video file (" + url + "). Error - " + webRequest.error);
                    webRequest.Dispose();
                    return string.Empty;
                }

                var etag = webRequest.GetResponseHeader("ETag");
                webRequest.Dispose();

                return etag;
            }
        }

        private string CalculateMD5(byte[] data)
        {
            byte[] hashBytes;
            using (MD5 md5 = MD5.Create())
            {
                hashBytes = md5.ComputeHash(data);
            }

            // The bytes AB 01 become "AB-01" and then "ab01". An MD5 gives 32 such characters.
            return BitConverter.ToString(hashBytes).Replace("-", string.Empty).ToLowerInvariant(); 
        }


        //==================================
        // Helper Functions
        //==================================
        // Load any asset from a bundle (not unique to the GetAllAssets function)
        public T LoadAsset<T>(string assetName) where T : UnityEngine.Object
        {
            // Null until an asset bundle download has loaded, and always null for video files.
            if (_bundle == null)
            {
                return null;
            }
            return _bundle.LoadAsset<T>(assetName);
        }

        // Private Methods
        private string GetBundleBaseName(BundleHeader header)
        {
            // "clips/intro" gives "intro". For a video with a url ending ".mp4" it gives
            // "intro.mp4".
            var split = header.name.Split('/');

            string baseName = split[split.Length - 1];
            if (header.filetype == BundleDataType.VideoFile)
            {
                baseName += Path.GetExtension(header.url);
            }
            return baseName;
        }
    }
}
