// Stand-in for Unity's engine: yield instructions, Coroutine and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        volatile bool _done;
        public bool isDone => IsDone();
        /// <summary>
        /// A handler added after Complete has run is never called here, unlike Unity, which calls a
        /// handler registered after the operation completed right away.
        /// </summary>
        public event Action<AsyncOperation> completed;
        internal virtual bool IsDone() => _done;
        internal void Complete() { _done = true; completed?.Invoke(this); }
    }

    /// <summary>A running coroutine: a stack of nested IEnumerators and what the top one waits on.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Wait;
        internal int WaitFrame;
        internal double WaitUntil;
        internal bool Done;
        internal Coroutine() { }
    }
}
