// Stand-in for Unity's engine: EngineHost is the part Unity's player plays - it drives frames, loads scenes,
// hands in device state and records what the app did (logs, opened URLs, vibrations). Tests and the example use it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>The build list: the scenes SceneManager may load by name, and LoadScene(i) loads the i-th.</summary>
        public static List<string> SceneNames = new List<string>();
        public static readonly List<string> OpenedUrls = new List<string>();
        public static readonly List<string> Logs = new List<string>();
        public static readonly List<string> Errors = new List<string>();
        /// <summary>Before each frame, wait (in real time, bounded) until every pending web request has completed.</summary>
        public static bool WaitForWebRequests = true;
        public static float FrameTime = 1f / 30f;

        // devices
        public static List<WebCamDevice> WebCamDevices = new List<WebCamDevice>();
        public static int VibrateCount;
        public static int ScreenWidth = 1080, ScreenHeight = 1920;
        public static bool LocationEnabledByUser = true;
        public static bool SupportsGyroscope = true;
        /// <summary>A tap on the OnGUI button with this text in the next frame: GUILayout.Button returns true for it once.</summary>
        public static string PressGuiButton;

        /// <summary>Destroys everything (without callbacks) and puts every piece of engine state back to its start.</summary>
        public static void Reset()
        {
            Engine.Reset();
            SceneNames = new List<string>();
            lock (Logs) { Logs.Clear(); Errors.Clear(); }
            OpenedUrls.Clear();
            WaitForWebRequests = true;
            FrameTime = 1f / 30f;
            WebCamDevices = new List<WebCamDevice>();
            VibrateCount = 0;
            ScreenWidth = 1080; ScreenHeight = 1920;
            LocationEnabledByUser = true;
            SupportsGyroscope = true;
            PressGuiButton = null;
            Random.InitState(0);
            Application.ResetState();
            PlayerPrefs.Reload();
            Input.ResetState();
            WebCamTexture.ResetState();
            AudioListener.pause = false; AudioListener.volume = 1f;
            Resources.ClearCache();
            Networking.WebRequests.Clear();
            AssetBundle.ResetState();
            SceneManagement.SceneManager.ResetState();
        }

        public static void Step(int frames = 1) { for (var i = 0; i < frames; i++) Engine.Frame(); }

        /// <summary>Steps frames until that much (unscaled) simulated time has passed.</summary>
        public static void RunFor(float seconds)
        {
            var end = Engine.UnscaledTime + seconds;
            while (Engine.UnscaledTime < end - 1e-6) Engine.Frame();
        }

        /// <summary>Steps frames until the condition holds (checked before each frame); false when maxSeconds passed first.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 60f)
        {
            var end = Engine.UnscaledTime + maxSeconds;
            while (!condition())
            {
                if (Engine.UnscaledTime >= end - 1e-6) return false;
                Engine.Frame();
            }
            return true;
        }

        /// <summary>Runs build; what it creates gets Awake/OnEnable only after it returns, in creation order, like a loaded scene.</summary>
        public static void Build(Action build) => Engine.Build(build);

        /// <summary>What a scene holds: SceneManager.LoadScene(name) runs this inside Build.</summary>
        public static void RegisterScene(string name, Action build) => Engine.SceneBuilders[name] = build;

        public static void SetLocation(double latitude, double longitude) => Input.location.Set(latitude, longitude);
        public static void SetHeading(float degrees) => Input.compass.Set(degrees);
        public static void SetGyro(Quaternion attitude) => Input.gyro.attitude = attitude;
        /// <summary>down=true makes GetMouseButtonDown(0) true for the next frame only.</summary>
        public static void SetMouse(Vector3 position, bool down) => Input.SetMouse(position, down);
        /// <summary>The camera's next frame, turned by rotationAngle (clockwise degrees) and maybe mirrored vertically, as the device reports it.</summary>
        public static void PushWebCamFrame(Color32[] pixels, int width, int height, int rotationAngle = 0, bool verticallyMirrored = false) =>
            WebCamTexture.PushFrame(pixels, width, height, rotationAngle, verticallyMirrored);

        /// <summary>Like SendMessage: calls that method (OnMouseDown, OnCollisionEnter ...) on every component of the object that has it.</summary>
        public static void Send(GameObject target, string message, object arg = null) => Engine.Send(target, message, arg);
    }
}
