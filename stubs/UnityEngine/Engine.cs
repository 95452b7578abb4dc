// Stand-in for Unity's engine: the player loop (lifecycle, coroutines, Invoke, Destroy, scene loads) that EngineHost drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        sealed class Invocation { public MonoBehaviour Owner; public string Method; public double At; public float Repeat; }
        static readonly List<Invocation> _invokes = new List<Invocation>();
        sealed class PendingDestroy { public Object Obj; public double At; }
        static readonly List<PendingDestroy> _destroys = new List<PendingDestroy>();
        static readonly List<(int frame, Action action)> _posted = new List<(int, Action)>();
        static readonly Queue<(string name, int index, AsyncOperation op, int frame)> _sceneLoads = new Queue<(string, int, AsyncOperation, int)>();
        internal static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();

        static int _buildDepth;
        static readonly List<Component> _built = new List<Component>();
        static readonly List<GameObject> _toSync = new List<GameObject>();
        internal static bool CreatingAsset;

        internal static bool InFrame;
        internal static int FrameCount;
        internal static double Time, UnscaledTime;
        internal static float TimeScale = 1f;
        internal static Scene ActiveScene = new Scene("Untitled", -1);

        internal static void Reset()
        {
            foreach (var go in Objects)
            {
                go._destroyed = true;
                foreach (var c in go._components) c._destroyed = true;
            }
            Objects.Clear(); _behaviours.Clear(); _coroutines.Clear(); _invokes.Clear(); _destroys.Clear(); _posted.Clear();
            _sceneLoads.Clear(); SceneBuilders.Clear(); _built.Clear(); _toSync.Clear();
            _buildDepth = 0; CreatingAsset = false; InFrame = false;
            FrameCount = 0; Time = UnscaledTime = 0; TimeScale = 1f;
            ActiveScene = new Scene("Untitled", -1);
        }

        // ---- registration and activation -------------------------------------------------
        internal static void Register(GameObject go) { if (!go._isAsset) Objects.Add(go); }
        internal static void Register(Component c)
        {
            if (c._gameObject._isAsset) return;
            if (c is MonoBehaviour mb) _behaviours.Add(mb);
            _built.Add(c);
        }
        internal static IEnumerable<GameObject> SceneObjects() => Objects.Where(g => !g._destroyed).ToList();
        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (var go in SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (var c in go._components.ToList())
                    if (!c._destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        /// <summary>Objects created between BeginBuild and the outermost EndBuild are woken together, in creation order.</summary>
        internal static void BeginBuild() => _buildDepth++;
        internal static void EndBuild()
        {
            if (--_buildDepth > 0) return;
            var built = _built.ToList(); _built.Clear();
            var sync = _toSync.ToList(); _toSync.Clear();
            foreach (var c in built) SyncComponent(c);
            foreach (var go in sync) Sync(go);
        }
        internal static void Build(Action build)
        {
            BeginBuild();
            try { build(); }
            finally { EndBuild(); }
        }

        internal static void Sync(GameObject go)
        {
            if (go == null || go._isAsset) return;
            if (_buildDepth > 0) { _toSync.Add(go); return; }
            foreach (var t in go._transform.SelfAndDescendants())
                foreach (var c in t.gameObject._components.ToList()) SyncComponent(c);
        }

        /// <summary>Brings one behaviour's Awake/OnEnable/OnDisable state in line with its object.</summary>
        internal static void SyncComponent(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb._destroyed || mb._gameObject == null || mb._gameObject._isAsset) return;
            if (_buildDepth > 0) { _built.Add(mb); return; }
            if (mb._gameObject.activeInHierarchy && !mb._awoken)
            {
                mb._awoken = true;
                Call(mb, "Awake");
            }
            var active = !mb._destroyed && mb._gameObject.activeInHierarchy;
            var want = active && mb.enabled;
            if (want && !mb._enabledCalled) { mb._enabledCalled = true; Call(mb, "OnEnable"); }
            else if (!want && mb._enabledCalled) { mb._enabledCalled = false; Call(mb, "OnDisable"); }
            if (!active) StopCoroutines(mb, co => true);
        }

        // ---- reflection calls -----------------------------------------------------------
        static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            var key = (type, name, parameters);
            if (_methods.TryGetValue(key, out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(Component); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == parameters && !x.IsGenericMethodDefinition);
            return _methods[key] = m;
        }

        internal static object Call(Component target, MethodInfo m, object[] args)
        {
            try
            {
                var result = m.Invoke(target, args);
                if (result is IEnumerator e && target is MonoBehaviour mb) return StartCoroutine(mb, e);
                return result;
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }
        internal static void Call(MonoBehaviour mb, string name)
        {
            var m = FindMethod(mb.GetType(), name, 0);
            if (m != null) Call(mb, m, null);
        }

        /// <summary>Like SendMessage: calls that method (no argument or one) on every component of the object that has it.</summary>
        internal static void Send(GameObject go, string name, object arg)
        {
            foreach (var c in go._components.ToList())
            {
                if (c._destroyed) continue;
                var m1 = FindMethod(c.GetType(), name, 1);
                var m0 = FindMethod(c.GetType(), name, 0);
                // When no component has the method, nothing is logged here, unlike Unity's
                // SendMessage, which by default logs an error that the message has no receiver.
                if (arg != null && m1 != null) Call(c, m1, new[] { arg });
                else if (m0 != null) Call(c, m0, null);
                else if (m1 != null) Call(c, m1, new object[] { null });
            }
        }

        // ---- coroutines -----------------------------------------------------------------
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("Coroutine couldn't be started: routine is null"); return null; }
            if (!mb || !mb._gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{mb?.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { Owner = mb };
            co.Stack.Push(routine);
            _coroutines.Add(co);
            Advance(co);
            return co;
        }

        static bool Alive(Coroutine co) => !co.Owner._destroyed && co.Owner._gameObject.activeInHierarchy;

        static void Advance(Coroutine co)
        {
            while (!co.Done)
            {
                if (!Alive(co)) { Finish(co); return; }
                var top = co.Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (co.Done) return;
                if (!more)
                {
                    co.Stack.Pop();
                    if (co.Stack.Count == 0) { Finish(co); ResumeWaitersOf(co); return; }
                    continue;
                }
                var y = top.Current;
                if (y is CustomYieldInstruction cy) { if (!cy.keepWaiting) continue; }
                else if (y is IEnumerator nested) { co.Stack.Push(nested); continue; }
                else if (y is Coroutine other) { if (other.Done) continue; }
                else if (y is WaitForSeconds w) co.WaitUntil = Time + w.Seconds;
                co.Wait = y;
                co.WaitFrame = FrameCount;
                return;
            }
        }

        static void Finish(Coroutine co) { co.Done = true; _coroutines.Remove(co); }

        static void ResumeWaitersOf(Coroutine done)
        {
            foreach (var co in _coroutines.ToList())
                if (!co.Done && ReferenceEquals(co.Wait, done)) { co.Wait = null; Advance(co); }
        }

        static bool Ready(Coroutine co)
        {
            switch (co.Wait)
            {
                case null: return true;
                case WaitForEndOfFrame _: return false;
                case WaitForSeconds _: return Time >= co.WaitUntil - 1e-7;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                case Coroutine other: return other.Done;
                default: return true;
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var co in _coroutines.ToList())
            {
                if (co.Done) continue;
                var ready = endOfFrame ? co.Wait is WaitForEndOfFrame : co.WaitFrame < FrameCount && Ready(co);
                if (ready) { co.Wait = null; Advance(co); }
            }
        }

        internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> which)
        {
            foreach (var co in _coroutines.ToList())
                if (ReferenceEquals(co.Owner, mb) && which(co)) Finish(co);
        }

        // ---- Invoke ---------------------------------------------------------------------
        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat)
        {
            if (FindMethod(mb.GetType(), method, 0) == null) { Debug.LogError($"Trying to Invoke method: {mb.GetType().Name}.{method} couldn't be called."); return; }
            _invokes.Add(new Invocation { Owner = mb, Method = method, At = Time + time, Repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour mb, string method) =>
            _invokes.RemoveAll(i => ReferenceEquals(i.Owner, mb) && (method == null || i.Method == method));

        static void RunInvokes()
        {
            foreach (var inv in _invokes.ToList())
            {
                if (!_invokes.Contains(inv) || Time < inv.At - 1e-7) continue;
                if (inv.Owner._destroyed || inv.Repeat <= 0) _invokes.Remove(inv);
                else inv.At += inv.Repeat;
                if (!inv.Owner._destroyed) Call(inv.Owner, inv.Method);
            }
        }

        /// <summary>Runs an action in the next frame, after Update (video prepared, location service running ...).</summary>
        internal static void Post(Action action) => _posted.Add((FrameCount, action));

        // ---- Destroy --------------------------------------------------------------------
        internal static void DestroyLater(Object obj, float t) => _destroys.Add(new PendingDestroy { Obj = obj, At = Time + t });

        internal static void DestroyNow(Object obj, bool immediate)
        {
            if (obj._destroyed) return;
            switch (obj)
            {
                case GameObject go: DestroyObject(go); break;
                case Transform _: Debug.LogError("Can't destroy Transform component. Destroy the GameObject instead."); break;
                case Component c:
                    if (c is MonoBehaviour mb) Unwind(new[] { mb });
                    c._gameObject._components.Remove(c);
                    c._destroyed = true;
                    break;
                default: obj._destroyed = true; break;
            }
        }

        static void DestroyObject(GameObject go)
        {
            if (go._isAsset) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
            var all = go._transform.SelfAndDescendants().Select(t => t.gameObject).ToList();
            Unwind(all.SelectMany(g => g._components.OfType<MonoBehaviour>()).ToList());
            if (go._destroyed) return;
            go._transform._parent?._children.Remove(go._transform);
            foreach (var g in all)
            {
                g._destroyed = true;
                foreach (var c in g._components) c._destroyed = true;
            }
            Objects.RemoveAll(g => g._destroyed);
        }

        /// <summary>OnDisable for the enabled ones, then OnDestroy for the awoken ones; their coroutines and invokes end.</summary>
        static void Unwind(IList<MonoBehaviour> list)
        {
            foreach (var mb in list)
                if (mb._enabledCalled) { mb._enabledCalled = false; Call(mb, "OnDisable"); }
            foreach (var mb in list)
            {
                StopCoroutines(mb, co => true);
                CancelInvoke(mb, null);
                if (mb._awoken && !mb._destroyed) { mb._awoken = false; Call(mb, "OnDestroy"); }
            }
        }

        static void RunDestroys()
        {
            for (var guard = 0; guard < 100; guard++)
            {
                var due = _destroys.Where(d => Time >= d.At - 1e-7).ToList();
                if (due.Count == 0) return;
                _destroys.RemoveAll(d => due.Contains(d));
                foreach (var d in due) DestroyNow(d.Obj, false);
            }
        }

        // ---- scenes ---------------------------------------------------------------------
        /// <summary>A request from the host between frames (a tap ...) belongs to the next frame, as input does.</summary>
        internal static void RequestSceneLoad(string name, int index, AsyncOperation op) => _sceneLoads.Enqueue((name, index, op, InFrame ? FrameCount : FrameCount + 1));

        /// <summary>LoadScene loads at the end of the frame that asked; an async load completes at the end of the next frame.</summary>
        static void RunSceneLoads()
        {
            while (_sceneLoads.Count > 0 && (_sceneLoads.Peek().op == null || _sceneLoads.Peek().frame < FrameCount))
            {
                var (name, index, op, _) = _sceneLoads.Dequeue();
                foreach (var go in SceneObjects())
                    if (go._transform._parent == null && !go._dontDestroyOnLoad) DestroyNow(go, true);
                ActiveScene = new Scene(name, index);
                if (SceneBuilders.TryGetValue(name, out var build))
                    try { Build(build); } catch (Exception e) { Debug.LogException(e); }
                if (op != null) Guard(op.Complete);
                SceneManager.RaiseSceneLoaded(ActiveScene);
            }
        }

        // ---- the frame ------------------------------------------------------------------
        internal static void Frame()
        {
            // Pending web requests are waited on before the frame, so they complete within
            // simulated frames, unlike Unity, whose frames never block on a web request.
            Networking.WebRequests.WaitForPending();
            RunSceneLoads();
            InFrame = true;
            try
            {
                FrameCount++;
                UnscaledTime += EngineHost.FrameTime;
                // Time advances by the fixed EngineHost.FrameTime each frame, whatever real time
                // passed, unlike Unity, where deltaTime follows the real frame duration.
                Time += EngineHost.FrameTime * TimeScale;
                Input.BeginFrame();

                foreach (var mb in _behaviours.ToList())
                    if (!mb._destroyed && !mb._started && mb._awoken && mb.isActiveAndEnabled) { mb._started = true; Call(mb, "Start"); }
                // No FixedUpdate step or physics runs in this loop, unlike Unity's, which calls
                // FixedUpdate at a fixed rate alongside Update.
                CallAll("Update");
                ResumeCoroutines(false);
                foreach (var p in _posted.Where(p => p.frame < FrameCount).ToList()) { _posted.Remove(p); Guard(p.action); }
                RunInvokes();
                CallAll("LateUpdate");
                // OnGUI is called once per frame here, unlike Unity, which calls it at least once
                // per GUI event, such as Layout and Repaint.
                CallAll("OnGUI");
                EngineHost.PressGuiButton = null;
                ResumeCoroutines(true);
                RunDestroys();
                RunSceneLoads();
                _behaviours.RemoveAll(b => b._destroyed);
            }
            finally
            {
                Input.EndFrame();
                InFrame = false;
            }
        }

        static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static void CallAll(string name)
        {
            foreach (var mb in _behaviours.ToList())
                if (!mb._destroyed && mb._started && mb.isActiveAndEnabled)
                {
                    var m = FindMethod(mb.GetType(), name, 0);
                    if (m != null) Call(mb, m, null);
                }
        }
    }
}
