// Stand-in for Unity's engine: which fields Unity serializes, and Instantiate's deep copy that remaps
// references into the copied hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Gives the list of fields Unity would serialize for a type, cached per type under a lock, and
    /// deep-copies their values; Cloner copies a GameObject tree, maps each original object to its
    /// copy, and only then copies component fields so that references inside the tree point to the
    /// copies.
    /// </summary>
    internal static class Serialization
    {
        static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>Instance fields Unity serializes: public, or [SerializeField]; not [NonSerialized], readonly or const. Base classes first.</summary>
        internal static FieldInfo[] Fields(Type type)
        {
            lock (_fields)
            {
                if (_fields.TryGetValue(type, out var found)) return found;
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType) chain.Insert(0, t);
                var list = chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)
                                && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                    .ToArray();
                return _fields[type] = list;
            }
        }

        /// <summary>Unity's rule for a serializable field type; engine object references only where asked (Instantiate, prefabs).</summary>
        internal static bool IsSerializableType(Type t, bool objectRefs)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return objectRefs;
            if (typeof(Events.UnityEventBase).IsAssignableFrom(t)) return objectRefs;
            var element = t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType()
                : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
            if (element != null)
                return !element.IsArray && !(element.IsGenericType && element.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(element, objectRefs);
            if (t.IsInterface || t.IsAbstract || t.IsGenericTypeDefinition || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static object NewInstance(Type t) =>
            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        /// <summary>Copies a serialized value; references to objects of the copied hierarchy go to their copies.</summary>
        internal static object CopyValue(object v, IDictionary<Object, Object> map)
        {
            switch (v)
            {
                // A null field stays null here, while Unity's serialized copy gives a null field
                // of a plain [Serializable] class a new default instance.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var copy) ? copy : o;
                case string _: return v;
                case ValueType _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (var i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList list:
                    var l = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in list) l.Add(CopyValue(e, map));
                    return l;
                default:
                    var n = NewInstance(v.GetType());
                    CopyFields(v, n, map);
                    return n;
            }
        }

        internal static void CopyFields(object from, object to, IDictionary<Object, Object> map)
        {
            foreach (var f in Fields(from.GetType()))
                if (IsSerializableType(f.FieldType, true)) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }
    }

    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, (Vector3 pos, Quaternion rot)? place)
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                var asset = original.CloneAsset();
                asset.name = original.name + "(Clone)";
                return asset;
            }
            Engine.BeginBuild();
            try
            {
                var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
                var root = CopyTree(sourceGo._transform, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component c) Serialization.CopyFields(c, pair.Value, map);
                root.name = sourceGo.name + "(Clone)";
                var t = root._transform;
                if (place.HasValue) { t.position = place.Value.pos; t.rotation = place.Value.rot; }
                else if (parent == null || worldSpace) { t.position = sourceGo._transform.position; t.rotation = sourceGo._transform.rotation; }
                if (parent != null) t.SetParent(parent, place.HasValue || worldSpace);
                return map[original];
            }
            finally { Engine.EndBuild(); }
        }

        static GameObject CopyTree(Transform source, Dictionary<Object, Object> map)
        {
            var sg = source.gameObject;
            var g = new GameObject(sg.name, source is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            g._activeSelf = sg._activeSelf;
            g.tag = sg.tag;
            g.layer = sg.layer;
            map[sg] = g;
            map[source] = g._transform;
            foreach (var c in sg._components)
            {
                if (c._destroyed || c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                g.Attach(copy);
                map[c] = copy;
            }
            foreach (var child in source._children)
            {
                var cg = CopyTree(child, map);
                cg._transform._parent = g._transform;
                g._transform._children.Add(cg._transform);
            }
            return g;
        }
    }
}
