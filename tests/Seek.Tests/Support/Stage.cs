using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Seek.Tests
{
    /// <summary>Every test starts as a fresh launch: a fresh engine and the app's and plugins' statics as loaded.</summary>
    public abstract class EngineTest : IDisposable
    {
        static List<(FieldInfo Field, object Value, bool Empty)> _statics;

        protected EngineTest()
        {
            EngineHost.Reset();
            // The app's build list, the launch scene first; the experiences' scenes come in bundles.
            EngineHost.SceneNames.AddRange(new[] { "Welcome", "SignIn", "FeedScene", "ProfileScene", "EditProfileScreen", "ViewFollowers", "SettingsScene",
                "StashScreen", "ShopScene", "MapScene", "HubSceneBRIVIRA", "DownloadScreen", "NewPost", "AvatarEditor", "My Portal", "scene_brivira_reward" });
            _statics ??= new[] { typeof(Utils.PlayerPrefsSeek).Assembly, typeof(PlayerPrefsX).Assembly }
                .SelectMany(a => a.GetTypes()).Where(t => !t.ContainsGenericParameters)
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsLiteral).Select(f => f.GetValue(null) is var v
                    ? (f, v, v is System.Collections.ICollection c && c.Count == 0 && !(v is Array)) : default).ToList();
            foreach (var (field, value, empty) in _statics)
            {
                if (!field.IsInitOnly) field.SetValue(null, empty ? Activator.CreateInstance(value.GetType()) : value);
                else if (empty) { (value as System.Collections.IList)?.Clear(); (value as System.Collections.IDictionary)?.Clear(); }
            }
        }

        public virtual void Dispose() { }
    }

    /// <summary>
    /// The host's part that a scene would hold: creates a controller, the objects its serialized
    /// fields name, and runs its lifecycle once the build ends.
    /// </summary>
    public static class Stage
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// A GameObject holding T; each empty serialized field of a GameObject, Transform or
        /// component type gets a child named after the field holding that component. setup runs
        /// before Awake, as the inspector's values would.
        /// </summary>
        public static T Make<T>(Action<T> setup = null, Transform parent = null, string name = null) where T : Component
        {
            T made = null;
            EngineHost.Build(() =>
            {
                var go = Go(name ?? typeof(T).Name, parent);
                made = go.AddComponent<T>();
                Fill(made);
                setup?.Invoke(made);
            });
            return made;
        }

        /// <summary>Gives each empty serialized object field of target a child object of its type.</summary>
        public static void Fill(object target)
        {
            var parent = (target as Component)?.transform;
            foreach (var f in AllFields(target.GetType()))
            {
                if (f.GetValue(target) != null || !Serialized(f)) continue;
                var child = Create(f.FieldType, f.Name, parent);
                if (child != null) f.SetValue(target, child);
            }
        }

        static object Create(Type type, string name, Transform parent)
        {
            if (type == typeof(GameObject)) return Go(name, parent);
            if (type == typeof(Transform) || type == typeof(RectTransform)) return Go(name, parent).transform;
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract) return null;
            return Go(name, parent).AddComponent(type);
        }

        static bool Serialized(FieldInfo f) =>
            !f.IsStatic && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)));

        static IEnumerable<FieldInfo> AllFields(Type t)
        {
            for (; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields | BindingFlags.DeclaredOnly)) yield return f;
        }

        public static GameObject Go(string name, Transform parent = null)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        public static T Add<T>(string name, Transform parent = null) where T : Component =>
            Go(name, parent).AddComponent<T>();

        /// <summary>A screen-space canvas, which the dialogs and the loading indicator look for.</summary>
        public static Canvas Canvas() => Add<Canvas>("Canvas");

        /// <summary>Reads a field (public or private, also of a base class).</summary>
        public static T Get<T>(this object target, string field) => (T)FindField(target.GetType(), field).GetValue(target);

        public static void Set(this object target, string field, object value) =>
            FindField(target.GetType(), field).SetValue(target, value);

        /// <summary>Calls a method as the engine or a button would (public or private).</summary>
        public static object Call(this object target, string method, params object[] args)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethods(Fields | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
                if (m != null) return m.Invoke(target, args);
            }
            throw new MissingMethodException(target.GetType().Name, method);
        }

        static FieldInfo FindField(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, Fields | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            throw new MissingFieldException(type.Name, name);
        }

        /// <summary>Presses a button of the open dialog, as the user would, and runs a second of frames.</summary>
        public static void AnswerDialog(string button = "ButtonOne")
        {
            GameObject.Find("Dialog(Clone)/Panel/" + button).GetComponent<Button>().onClick.Invoke();
            EngineHost.RunFor(1);
        }

        /// <summary>The texts of every active Text under root, for reading what a screen shows.</summary>
        public static string[] Texts(GameObject root) =>
            root.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
    }
}
