// Stand-in for Unity's engine: UnityWebRequest, its handlers, WWW, Caching, AssetBundle and Hash128, over one HttpClient.
// UNITY_HOST_MAP (read at each request) points fixed hosts at this machine: "host=http://127.0.0.1:PORT,other=...";
// scheme, host and port are replaced, path and query kept. An asset bundle is a zip archive of files in the
// Resources formats (see Resources.cs); downloaded bundles are cached under persistentDataPath/BundleCache/<name>/<hash>.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    internal static class WebRequests
    {
        internal static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler { UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };
        static readonly List<Task> _pending = new List<Task>();

        internal static void Track(Task t) { lock (_pending) _pending.Add(t); }
        internal static void Clear() { lock (_pending) _pending.Clear(); }

        /// <summary>Waits (real time, at most 30 s per request) until every pending request has completed.</summary>
        internal static void WaitForPending()
        {
            if (!EngineHost.WaitForWebRequests) return;
            List<Task> tasks;
            lock (_pending) { tasks = _pending.ToList(); _pending.Clear(); }
            foreach (var t in tasks)
                try { t.Wait(TimeSpan.FromSeconds(30)); } catch (Exception) { }
        }

        internal static Uri Map(string url)
        {
            var uri = new Uri(url);
            var map = Environment.GetEnvironmentVariable("UNITY_HOST_MAP");
            if (string.IsNullOrEmpty(map)) return uri;
            foreach (var pair in map.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = pair.Split('=', 2);
                if (kv.Length == 2 && string.Equals(kv[0].Trim(), uri.Host, StringComparison.OrdinalIgnoreCase))
                {
                    var to = new Uri(kv[1].Trim());
                    return new UriBuilder(uri) { Scheme = to.Scheme, Host = to.Host, Port = to.Port }.Uri;
                }
            }
            return uri;
        }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD";

        readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> _responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly CancellationTokenSource _abort = new CancellationTokenSource();
        volatile bool _done, _networkError, _sent;
        long _received, _length = -1;
        UnityWebRequestAsyncOperation _op;

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone => _done;
        public bool isNetworkError => _done && _networkError;
        public bool isHttpError => _done && !_networkError && responseCode >= 400;
        /// <summary>1 for a request that succeeded; otherwise (still running or failed) the part of the body received.</summary>
        public float downloadProgress => _done && error == null ? 1f : _length > 0 ? Math.Min(1f, (float)Interlocked.Read(ref _received) / _length) : 0f;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
        public static UnityWebRequest GetAssetBundle(string uri) => GetAssetBundle(uri, 0);
        public static UnityWebRequest GetAssetBundle(string uri, uint crc) =>
            new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerAssetBundle(uri, crc), null);
        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc) =>
            new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerAssetBundle(uri, hash, crc), null);

        public void SetRequestHeader(string name, string value) => _requestHeaders[name] = value;
        public string GetResponseHeader(string name) { lock (_responseHeaders) return _responseHeaders.TryGetValue(name, out var v) ? v : null; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_sent) throw new InvalidOperationException("UnityWebRequest has already been sent; its method cannot be called again");
            _sent = true;
            _op = new UnityWebRequestAsyncOperation(this);
            WebRequests.Track(Task.Run(Run));
            return _op;
        }

        public void Abort()
        {
            if (_done) return;
            _abort.Cancel();
            if (!_sent) { _networkError = true; error = "Request aborted"; _done = true; }
        }

        async Task Run()
        {
            try
            {
                if (downloadHandler is DownloadHandlerAssetBundle ab && ab.TryCached())
                {
                    responseCode = 200;
                    return;
                }
                var msg = new HttpRequestMessage(new HttpMethod(method), WebRequests.Map(url));
                if (uploadHandler != null)
                {
                    msg.Content = new ByteArrayContent(uploadHandler.data ?? Array.Empty<byte>());
                    if (uploadHandler.contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                }
                foreach (var h in _requestHeaders)
                {
                    if (!h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)) { msg.Headers.TryAddWithoutValidation(h.Key, h.Value); continue; }
                    msg.Content ??= new ByteArrayContent(Array.Empty<byte>());
                    msg.Content.Headers.Remove(h.Key);
                    msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                using var cts = CancellationTokenSource.CreateLinkedTokenSource(_abort.Token);
                if (timeout > 0) cts.CancelAfter(TimeSpan.FromSeconds(timeout));
                using var resp = await WebRequests.Client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, cts.Token);
                responseCode = (long)resp.StatusCode;
                lock (_responseHeaders)
                    foreach (var h in resp.Headers.Concat(resp.Content.Headers)) _responseHeaders[h.Key] = string.Join(", ", h.Value);
                _length = resp.Content.Headers.ContentLength ?? -1;
                if (downloadHandler != null && method != kHttpVerbHEAD)
                {
                    using var body = await resp.Content.ReadAsStreamAsync(cts.Token);
                    var buf = new byte[16384];
                    int n;
                    while ((n = await body.ReadAsync(buf, 0, buf.Length, cts.Token)) > 0)
                    {
                        downloadHandler.Receive(buf, n);
                        Interlocked.Add(ref _received, n);
                    }
                }
                if (responseCode >= 400) error = $"HTTP/1.1 {responseCode} {resp.ReasonPhrase}";
                else downloadHandler?.Complete();
            }
            catch (OperationCanceledException)
            {
                _networkError = true;
                error = _abort.IsCancellationRequested ? "Request aborted" : "Request timeout";
                downloadHandler?.Aborted();
            }
            catch (Exception e)
            {
                _networkError = true;
                error = e is HttpRequestException ? "Cannot connect to destination host" : e.Message;
                downloadHandler?.Aborted();
            }
            finally
            {
                downloadHandler?.Close();
                _done = true;
            }
        }

        public void Dispose()
        {
            Abort();
            downloadHandler?.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public UnityWebRequest webRequest { get; }
        internal override bool IsDone() => webRequest.isDone;
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, false);
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; contentType = "application/octet-stream"; }
    }

    public abstract class DownloadHandler : IDisposable
    {
        public byte[] data => GetData();
        public string text => GetText();
        protected virtual byte[] GetData() => null;
        protected virtual string GetText() { var d = GetData(); return d == null ? null : System.Text.Encoding.UTF8.GetString(d); }
        internal virtual void Receive(byte[] buffer, int count) { }
        internal virtual void Complete() { }
        internal virtual void Aborted() { }
        internal virtual void Close() { }
        public virtual void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
        readonly MemoryStream _buffer = new MemoryStream();
        protected override byte[] GetData() { lock (_buffer) return _buffer.ToArray(); }
        internal override void Receive(byte[] buffer, int count) { lock (_buffer) _buffer.Write(buffer, 0, count); }
    }

    /// <summary>Writes the body to a file (its folder is created); removeFileOnAbort deletes it when the request fails.</summary>
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string _path;
        FileStream _file;
        public bool removeFileOnAbort { get; set; }
        public DownloadHandlerFile(string path) { _path = path; }
        internal override void Receive(byte[] buffer, int count)
        {
            if (_file == null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
                _file = new FileStream(_path, FileMode.Create, FileAccess.Write);
            }
            _file.Write(buffer, 0, count);
        }
        internal override void Complete()
        {
            if (_file == null) File.WriteAllBytes(_path, Array.Empty<byte>());
            Close();
        }
        internal override void Aborted()
        {
            Close();
            if (removeFileOnAbort && File.Exists(_path)) File.Delete(_path);
        }
        internal override void Close() { _file?.Dispose(); _file = null; }
        public override void Dispose() => Close();
    }

    public sealed class DownloadHandlerTexture : DownloadHandlerBuffer
    {
        /// <summary>
        /// readable is ignored in this stub; in Unity it decides whether the texture's pixels stay
        /// readable from script.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }
        public Texture2D texture { get; private set; }
        internal override void Complete()
        {
            var t = new Texture2D(2, 2);
            if (t.LoadImage(GetData())) texture = t;
        }
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    /// <summary>The bundle comes from the cache when its url and hash are cached; a download with a hash is cached.</summary>
    public sealed class DownloadHandlerAssetBundle : DownloadHandlerBuffer
    {
        readonly string _url;
        readonly Hash128? _hash;
        /// <summary>
        /// crc is ignored here and in the next constructor; in Unity a nonzero crc is compared with
        /// the downloaded bundle's checksum, and a mismatch stops the bundle from loading.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, uint crc) { _url = url; }
        public DownloadHandlerAssetBundle(string url, Hash128 hash, uint crc) { _url = url; _hash = hash; }
        public AssetBundle assetBundle { get; private set; }

        internal bool TryCached()
        {
            if (!_hash.HasValue || !Caching.IsVersionCached(_url, _hash.Value)) return false;
            assetBundle = AssetBundle.FromBytes(Caching.Read(_url, _hash.Value), _url);
            return true;
        }
        internal override void Complete()
        {
            var bytes = GetData();
            assetBundle = AssetBundle.FromBytes(bytes, _url);
            if (assetBundle != null && _hash.HasValue) Caching.Store(_url, _hash.Value, bytes);
        }
        public static AssetBundle GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
    }
}

namespace UnityEngine
{
    [Serializable]
    public struct Hash128 : IEquatable<Hash128>
    {
        readonly ulong _hi, _lo;
        public Hash128(ulong hi, ulong lo) { _hi = hi; _lo = lo; }
        /// <summary>Up to 32 hex digits; anything unparsable gives the all-zero (invalid) hash.</summary>
        public static Hash128 Parse(string hashString)
        {
            var s = (hashString ?? "").Trim().ToLowerInvariant();
            if (s.Length == 0 || s.Length > 32 || !s.All(Uri.IsHexDigit)) return default;
            s = s.PadRight(32, '0');
            return new Hash128(Convert.ToUInt64(s.Substring(0, 16), 16), Convert.ToUInt64(s.Substring(16), 16));
        }
        public override string ToString() => _hi.ToString("x16") + _lo.ToString("x16");
        public bool Equals(Hash128 o) => _hi == o._hi && _lo == o._lo;
        public override bool Equals(object o) => o is Hash128 h && Equals(h);
        public override int GetHashCode() => HashCode.Combine(_hi, _lo);
    }

    /// <summary>Downloaded bundles under persistentDataPath/BundleCache/&lt;bundle name&gt;/&lt;hash&gt;; the name is the url's last path segment.</summary>
    public static class Caching
    {
        public static bool ready => true;
        static string Root => Path.Combine(Application.persistentDataPath, "BundleCache");
        static string NameOf(string url) => Path.GetFileName(new Uri(url).AbsolutePath);
        static string FileOf(string url, Hash128 hash) => Path.Combine(Root, NameOf(url), hash.ToString());
        public static bool IsVersionCached(string url, Hash128 hash) => File.Exists(FileOf(url, hash));
        public static bool ClearAllCachedVersions(string assetBundleName)
        {
            var dir = Path.Combine(Root, assetBundleName);
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            return true;
        }
        internal static void Store(string url, Hash128 hash, byte[] bytes)
        {
            var f = FileOf(url, hash);
            Directory.CreateDirectory(Path.GetDirectoryName(f));
            File.WriteAllBytes(f, bytes);
        }
        internal static byte[] Read(string url, Hash128 hash) => File.ReadAllBytes(FileOf(url, hash));
    }

    /// <summary>A zip archive of asset files in the Resources formats; LoadAsset finds one by file name.</summary>
    public sealed class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly List<AssetBundle> _loadedBundles = new List<AssetBundle>();
        AssetBundle() { }

        /// <summary>The scenes of the bundles not yet unloaded: a bundle's "&lt;Name&gt;.unity" entries.</summary>
        internal static List<string> LoadedSceneNames()
        {
            lock (_loadedBundles) return _loadedBundles.SelectMany(b => b._files.Keys)
                .Where(k => k.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)).Select(Path.GetFileNameWithoutExtension).ToList();
        }
        internal static void ResetState() { lock (_loadedBundles) _loadedBundles.Clear(); }

        internal static AssetBundle FromBytes(byte[] data, string url)
        {
            try
            {
                var bundle = new AssetBundle { name = Path.GetFileName(new Uri(url).AbsolutePath) };
                using var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read);
                foreach (var e in zip.Entries.Where(e => e.Name.Length > 0))
                {
                    using var s = e.Open();
                    var ms = new MemoryStream();
                    s.CopyTo(ms);
                    bundle._files[e.FullName] = ms.ToArray();
                }
                lock (_loadedBundles) _loadedBundles.Add(bundle);
                return bundle;
            }
            catch (InvalidDataException)
            {
                Debug.LogError($"The AssetBundle '{url}' could not be loaded: not an asset bundle archive.");
                return null;
            }
        }

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
        public Object LoadAsset(string name, Type type)
        {
            if (_destroyed) return null;
            var key = Find(name, type);
            if (key == null) return null;
            if (!_loaded.TryGetValue(key, out var asset) || !asset)
                asset = _loaded[key] = Assets.Read(_files[key], Path.GetExtension(key).ToLowerInvariant(), Path.GetFileNameWithoutExtension(key));
            return type == typeof(Sprite) && asset is Texture2D tex ? Assets.SpriteOf(tex) : Assets.As(asset, type);
        }

        string Find(string name, Type type)
        {
            var exts = Assets.ExtensionsFor(type);
            var wanted = Path.GetFileNameWithoutExtension(name);
            return _files.Keys.FirstOrDefault(k => string.Equals(Path.GetFileNameWithoutExtension(k), wanted, StringComparison.OrdinalIgnoreCase)
                                                   && exts.Contains(Path.GetExtension(k).ToLowerInvariant()));
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var o in _loaded.Values) if (o) o._destroyed = true;
            _loaded.Clear();
            lock (_loadedBundles) _loadedBundles.Remove(this);
            _destroyed = true;
        }
    }

    /// <summary>Old download API over UnityWebRequest: yield it until isDone.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest _request;
        public WWW(string url)
        {
            this.url = url;
            _request = UnityWebRequest.Get(url);
            _request.SendWebRequest();
        }
        public string url { get; }
        public override bool keepWaiting => !isDone;
        public bool isDone => _request.isDone;
        /// <summary>Null when it worked; else the network error or "404 Not Found" for an HTTP error.</summary>
        public string error => !isDone ? null : _request.isNetworkError ? _request.error
            : _request.isHttpError ? _request.error?.Replace("HTTP/1.1 ", "") : null;
        public byte[] bytes => isDone ? _request.downloadHandler.data ?? Array.Empty<byte>() : Array.Empty<byte>();
        public void LoadImageIntoTexture(Texture2D texture) { if (!texture.LoadImage(bytes)) Debug.LogError("LoadImageIntoTexture: could not decode the image"); }
        public AudioClip GetAudioClipCompressed() => MakeClip();

        /// <summary>Length from a WAV header when there is one, else the bytes at 128 kbit/s.</summary>
        AudioClip MakeClip()
        {
            var b = bytes;
            float length = b.Length / 16000f;
            if (b.Length >= 44 && System.Text.Encoding.ASCII.GetString(b, 0, 4) == "RIFF" && System.Text.Encoding.ASCII.GetString(b, 8, 4) == "WAVE")
            {
                int channels = 1, rate = 44100, bits = 16;
                for (var p = 12; p + 8 <= b.Length;)
                {
                    var id = System.Text.Encoding.ASCII.GetString(b, p, 4);
                    var size = BitConverter.ToInt32(b, p + 4);
                    if (id == "fmt ") { channels = BitConverter.ToInt16(b, p + 10); rate = BitConverter.ToInt32(b, p + 12); bits = BitConverter.ToInt16(b, p + 22); }
                    if (id == "data") { length = (float)Math.Min(size, b.Length - p - 8) / Math.Max(1, rate * channels * bits / 8); break; }
                    p += 8 + size + (size & 1);
                }
            }
            return new AudioClip(Path.GetFileNameWithoutExtension(new Uri(url).AbsolutePath), length);
        }

        public void Dispose() => _request.Dispose();
    }
}
