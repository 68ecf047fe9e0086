// Stand-in for UnityEngine (core): coroutines and the yield instructions the game uses.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Fixed, EndOfFrame }
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        Wait phase;
        Func<bool> ready;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner; root = routine;
            stack.Push(routine);
        }

        internal bool Ready(Wait p) => p == phase && (ready == null || ready());

        // Runs the routine until it yields something that waits.
        internal void Advance()
        {
            while (!done)
            {
                if (!owner || !owner.gameObject.activeInHierarchy) { done = true; return; }
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                if (Schedule(top.Current)) return;
            }
        }

        bool Schedule(object y)
        {
            phase = Wait.Frame;
            switch (y)
            {
                case IEnumerator nested: stack.Push(nested); return false;
                case WaitForSeconds w: { double at = Time.timeD + w.seconds; ready = () => Time.timeD + 1e-6 >= at; return true; }
                case WaitForFixedUpdate _: phase = Wait.Fixed; ready = null; return true;
                case WaitForEndOfFrame _: phase = Wait.EndOfFrame; ready = null; return true;
                case Coroutine c: ready = () => c.done; return !c.done;
                case AsyncOperation op: ready = () => op.isDone; return !op.isDone;
                default: { int f = Time.frameCount; ready = () => Time.frameCount > f; return true; }
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly double until;
        public WaitForSecondsRealtime(float time) => until = Time.unscaledTimeD + time;
        public override bool keepWaiting => Time.unscaledTimeD + 1e-6 < until;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }
        /// <summary>
        /// Progress only jumps from 0 to 1 when Finish runs, while Unity reports values in between
        /// during a load.
        /// </summary>
        public float progress => isDone ? 1 : 0;
        public event Action<AsyncOperation> completed;
        internal void Finish() { isDone = true; completed?.Invoke(this); }
    }
}
