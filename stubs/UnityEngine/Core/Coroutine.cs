// Stand-in for the engine's coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class YieldInstruction { }
    public sealed partial class WaitForEndOfFrame : YieldInstruction { }
    public sealed partial class WaitForFixedUpdate : YieldInstruction { }
    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }
    public partial class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        /// <summary>
        /// The deadline is fixed when the instance is made, so yielding the same instance again
        /// does not wait again; Unity's version starts timing at the first check and rearms once it
        /// finishes.
        /// </summary>
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }
    public sealed partial class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }
    public sealed partial class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public partial class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; protected internal set; }
        /// <summary>
        /// Progress here is only 0 or 1, while Unity reports values in between as an operation
        /// runs.
        /// </summary>
        public virtual float progress { get { return isDone ? 1f : 0f; } }
        public int priority { get; set; }
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly IEnumerator Root;
        internal bool done;
        object wait;
        float resumeAt;
        int stepFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            Root = routine;
            stack.Push(routine);
        }

        bool Ready(PlayerLoop.Phase phase)
        {
            switch (wait)
            {
                case WaitForEndOfFrame _: return phase == PlayerLoop.Phase.EndOfFrame;
                case WaitForFixedUpdate _: return phase == PlayerLoop.Phase.FixedUpdate;
            }
            if (phase != PlayerLoop.Phase.Update || Time.frameCount <= stepFrame) return false;
            switch (wait)
            {
                case WaitForSeconds _: return Time.time >= resumeAt;
                case Coroutine c: return c.done;
                case CustomYieldInstruction y: return !y.keepWaiting;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        internal void Step(PlayerLoop.Phase phase, bool first)
        {
            if (done || (!first && !Ready(phase))) return;
            if (owner.destroyed) { done = true; return; }
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); done = true; return; }
                if (!moved) { stack.Pop(); continue; }
                var current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction)) { stack.Push(nested); continue; }
                wait = current;
                if (current is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                stepFrame = Time.frameCount;
                return;
            }
            done = true;
        }
    }
}
