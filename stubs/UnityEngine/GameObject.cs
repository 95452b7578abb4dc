// Stand-in for Unity's engine: GameObject (components, active state, tags, Find, SendMessage).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only DontRequireReceiver exists in this stub; Unity's enum also has RequireReceiver, with
    /// the value 0.
    /// </summary>
    public enum SendMessageOptions { DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true, _dontDestroyOnLoad, _isAsset;
        string _tag = "Untagged";

        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _isAsset = Engine.CreatingAsset;
            Engine.BeginBuild();
            try
            {
                var rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
                _transform = rect ? new RectTransform() : new Transform();
                Attach(_transform);
                Engine.Register(this);
                foreach (var t in components)
                    if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
            }
            finally { Engine.EndBuild(); }
        }

        internal void Attach(Component c)
        {
            c._gameObject = this;
            _components.Add(c);
            Engine.Register(c);
        }

        public Transform transform => _transform;
        /// <summary>
        /// Any int is stored as the layer in this stub; Unity accepts only layers 0 to 31 and logs
        /// an error for others.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
        /// not defined in the tag manager.
        /// </summary>
        public string tag { get => _tag; set => _tag = value; }
        public bool CompareTag(string tag) => _tag == tag;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (_transform._parent == null || _transform._parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            Engine.Sync(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform))
            {
                if (!(_transform is RectTransform)) _transform.ReplaceWith(new RectTransform());
                return _transform;
            }
            if (typeof(Transform).IsAssignableFrom(componentType)) return _transform;
            Engine.BeginBuild();
            try
            {
                foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                    if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
                if (componentType.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
                {
                    Debug.LogError($"Can't add component '{componentType.Name}' to {name} because it disallows multiple components");
                    return null;
                }
                var c = (Component)Activator.CreateInstance(componentType, true);
                Attach(c);
                return c;
            }
            finally { Engine.EndBuild(); }
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => _components.FirstOrDefault(c => !c._destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => _components.Where(c => !c._destroyed && c is T).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => _components.Where(c => !c._destroyed && type.IsInstanceOfType(c)).ToArray();

        internal IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (var c in GetComponents(type)) yield return c;
            foreach (var child in _transform._children.ToList())
                foreach (var c in child.gameObject.InChildren(type, includeInactive)) yield return c;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => InChildren(typeof(T), includeInactive).Cast<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        public Component GetComponentInParent(Type type)
        {
            for (var t = _transform; t != null; t = t._parent)
                if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent(type) is Component c) return c;
            return null;
        }

        /// <summary>First active object with that name; "a/b" walks a path ("/a/b" from a root).</summary>
        public static GameObject Find(string name)
        {
            var parts = name.Split('/');
            var rooted = name.StartsWith("/");
            var segs = parts.Where(p => p.Length > 0).ToArray();
            if (segs.Length == 0) return null;
            foreach (var go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy || go.name != segs[^1]) continue;
                var t = go._transform;
                var ok = true;
                for (int i = segs.Length - 2; i >= 0 && ok; i--)
                {
                    t = t._parent;
                    ok = t != null && t.name == segs[i];
                }
                if (ok && (!rooted || t._parent == null)) return go;
            }
            return null;
        }
        /// <summary>Calls that method on every component of this object that has it.</summary>
        public void SendMessage(string methodName, SendMessageOptions options) => Engine.Send(this, methodName, null);
        /// <summary>
        /// A tag that no object carries gives null here and an empty array below, while Unity
        /// throws for a tag that is not defined in the tag manager.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Engine.SceneObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
    }
}
