// Stand-in for Unity's engine: UnityEvent and UnityAction (runtime listeners, and persistent calls that prefabs
// declare and Instantiate copies), and the EventSystems handler interfaces and event data.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>A call set in the inspector (here: in a prefab file): a method by name on a target object.</summary>
    [Serializable]
    internal class PersistentCall
    {
        [SerializeField] internal Object target;
        [SerializeField] internal string method;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        protected readonly List<Delegate> m_Calls = new List<Delegate>();

        /// <summary>Removes the listeners added from code (as in Unity, not the persistent ones).</summary>
        public void RemoveAllListeners() => m_Calls.Clear();

        protected void InvokePersistent(params object[] args)
        {
            foreach (var p in m_PersistentCalls.ToList())
            {
                if (!p.target) continue;
                var t = p.target.GetType();
                var m = t.GetMethods().FirstOrDefault(x => x.Name == p.method && x.GetParameters().Length == args.Length)
                        ?? t.GetMethod(p.method, Type.EmptyTypes);
                if (m == null) { Debug.LogError($"Method {p.method} not found on {t.Name}"); continue; }
                try { m.Invoke(p.target, m.GetParameters().Length == 0 ? null : args); }
                catch (System.Reflection.TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => m_Calls.Add(call);
        public void Invoke() { InvokePersistent(); foreach (UnityAction c in m_Calls.ToList()) c(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => m_Calls.Add(call);
        public void Invoke(T0 arg0) { InvokePersistent(arg0); foreach (UnityAction<T0> c in m_Calls.ToList()) c(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour { }

    public abstract class BaseRaycaster : UIBehaviour { }

    public abstract class AbstractEventData { }

    public class BaseEventData : AbstractEventData
    {
        /// <summary>
        /// The event system argument is dropped in this stub, whereas Unity keeps it so the event
        /// data can reach that system's selected object and input module.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        /// <summary>
        /// Carries no pointer state in this stub; Unity's class holds the position, pressed button,
        /// click count and press target.
        /// </summary>
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
}
