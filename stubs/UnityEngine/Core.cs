// Stand-in for Unity's engine: Application, PlayerPrefs, Time, Debug, Screen, SystemInfo, Handheld, Input and the
// device services (location, compass, gyro), GUILayout, the inspector attributes and JsonUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11
    }

    public static class Application
    {
        static string _persistentDataPath;
        /// <summary>
        /// Always Android in this stub, unlike Unity, which reports the platform the player
        /// actually runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// The URL is only recorded for the host to check; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => EngineHost.OpenedUrls.Add(url);

        /// <summary>UNITY_PERSISTENT_DATA_PATH if set, else a fresh temp folder made at each EngineHost.Reset.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (_persistentDataPath == null)
                {
                    var env = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                    _persistentDataPath = string.IsNullOrEmpty(env)
                        ? Path.Combine(Path.GetTempPath(), "unity-data-" + Guid.NewGuid().ToString("N"))
                        : Path.GetFullPath(env);
                    Directory.CreateDirectory(_persistentDataPath);
                }
                return _persistentDataPath;
            }
        }

        internal static void ResetState()
        {
            // a temp folder made here goes with the reset; a folder named by the environment stays
            if (_persistentDataPath != null && string.IsNullOrEmpty(Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")))
                try { Directory.Delete(_persistentDataPath, true); } catch (Exception) { }
            _persistentDataPath = null;
            targetFrameRate = -1;
        }
    }

    /// <summary>In memory, written through to PlayerPrefs.json under persistentDataPath on each change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> _values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var p in JObject.Parse(File.ReadAllText(FilePath)).Properties())
                        _values[p.Name] = p.Value.Type == JTokenType.Integer ? p.Value.Value<int>()
                            : p.Value.Type == JTokenType.Float ? p.Value.Value<float>() : (object)p.Value.Value<string>();
                return _values;
            }
        }

        internal static void Reload() { _values = null; }
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
        /// <summary>
        /// Each set writes the whole file at once, whereas Unity holds changes in memory until Save
        /// is called or the application quits.
        /// </summary>
        static void Set(string key, object value) { Values[key] = value; Save(); }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
    }

    /// <summary>Simulated time: each frame moves it by EngineHost.FrameTime (scaled by timeScale).</summary>
    public static class Time
    {
        public static float time => (float)Engine.Time;
        public static float deltaTime => EngineHost.FrameTime * Engine.TimeScale;
        public static float timeScale { get => Engine.TimeScale; set => Engine.TimeScale = Math.Max(0, value); }
    }

    /// <summary>Records to EngineHost.Logs (errors also to EngineHost.Errors); prints only when UNITY_LOG_TO_CONSOLE is set.</summary>
    public static class Debug
    {
        static void Write(string kind, string text)
        {
            lock (EngineHost.Logs)
            {
                EngineHost.Logs.Add(text);
                if (kind != null && kind != "Warning") EngineHost.Errors.Add(text);
            }
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("UNITY_LOG_TO_CONSOLE")))
                Console.WriteLine(kind == null ? text : kind + ": " + text);
        }
        static string Text(object message) => message?.ToString() ?? "Null";
        public static void Log(object message) => Write(null, Text(message));
        public static void LogWarning(object message) => Write("Warning", Text(message));
        public static void LogError(object message) => Write("Error", Text(message));
        public static void LogException(Exception exception) => Write("Exception", exception.ToString());
    }

    public static class Screen
    {
        public static int width => EngineHost.ScreenWidth;
        public static int height => EngineHost.ScreenHeight;
    }

    public static class SystemInfo
    {
        public static bool supportsGyroscope => EngineHost.SupportsGyroscope;
    }

    public static class Handheld
    {
        /// <summary>
        /// Only counts calls for the host; nothing vibrates, unlike Unity on a handheld device.
        /// </summary>
        public static void Vibrate() => EngineHost.VibrateCount++;
    }

    public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }

    public struct LocationInfo
    {
        public float latitude { get; internal set; }
        public float longitude { get; internal set; }
    }

    /// <summary>Start goes Initializing, then Running on the next frame (Failed when the host turned location off).</summary>
    public class LocationService
    {
        LocationInfo _data;
        public bool isEnabledByUser => EngineHost.LocationEnabledByUser;
        public LocationServiceStatus status { get; private set; }
        public LocationInfo lastData => _data;
        public void Start() => Start(10f, 10f);
        /// <summary>
        /// Both arguments are ignored here, while Unity passes them on to the device's location
        /// service.
        /// </summary>
        public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters)
        {
            if (status == LocationServiceStatus.Running) return;
            status = LocationServiceStatus.Initializing;
            Engine.Post(() => { if (status == LocationServiceStatus.Initializing) status = isEnabledByUser ? LocationServiceStatus.Running : LocationServiceStatus.Failed; });
        }
        internal void Set(double latitude, double longitude)
        {
            _data.latitude = (float)latitude; _data.longitude = (float)longitude;
        }
    }

    public class Compass
    {
        public bool enabled { get; set; }
        public float trueHeading { get; private set; }
        internal void Set(float degrees) => trueHeading = Mathf.Repeat(degrees, 360f);
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        public Quaternion attitude { get; internal set; } = Quaternion.identity;
    }

    /// <summary>Mouse, location, compass and gyro as the host hands them in (EngineHost.SetMouse/SetLocation/...).</summary>
    public static class Input
    {
        static bool _downPending, _down;
        public static Vector3 mousePosition { get; private set; }
        public static LocationService location { get; private set; } = new LocationService();
        public static Compass compass { get; private set; } = new Compass();
        public static Gyroscope gyro { get; private set; } = new Gyroscope();

        /// <summary>
        /// Only button 0 can ever report a press in this stub; Unity also reports the right and
        /// middle buttons (1 and 2).
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && (_down || !Engine.InFrame && _downPending);

        internal static void SetMouse(Vector3 position, bool down)
        {
            mousePosition = position;
            if (down) _downPending = true;
        }
        internal static void BeginFrame() { _down = _downPending; _downPending = false; }
        internal static void EndFrame() { _down = false; }
        internal static void ResetState()
        {
            _downPending = _down = false;
            mousePosition = Vector3.zero;
            location = new LocationService(); compass = new Compass(); gyro = new Gyroscope();
        }
    }

    public sealed class GUILayoutOption { }

    public class GUILayout
    {
        /// <summary>True once when the host has set EngineHost.PressGuiButton to this text.</summary>
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            if (EngineHost.PressGuiButton != text) return false;
            EngineHost.PressGuiButton = null;
            return true;
        }
        /// <summary>
        /// The width and height are dropped, so the option sets no size, unlike Unity's layout
        /// options, which carry the value into the layout.
        /// </summary>
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
    }

    // ---- inspector attributes --------------------------------------------------------------
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute { }
    /// <summary>
    /// Header, Tooltip, Space and TextArea drop their arguments here; Unity keeps them in public
    /// fields such as header, tooltip and height.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public class SpaceAttribute : PropertyAttribute { public SpaceAttribute(float height) { } }
    public class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        /// <summary>
        /// Only the one-type constructor exists here; Unity's RequireComponent also takes two or
        /// three types.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }

    /// <summary>Unity's JSON: the public and [SerializeField] fields of [Serializable] types, no properties, through Newtonsoft.Json.</summary>
    public static class JsonUtility
    {
        sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                Serialization.Fields(objectType).Where(f => Serialization.IsSerializableType(f.FieldType, false)).Cast<MemberInfo>().ToList();
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnly(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type) =>
            string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject(json, type, Settings);
    }
}
