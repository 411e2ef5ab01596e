// Stand-in for the Unity engine (UnityEngine): coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Update, FixedUpdate, EndOfFrame }
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new();
        internal readonly IEnumerator Root;
        internal bool done;
        Func<bool> waiting;
        Phase phase = Phase.Update;
        int frameYielded = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; Root = routine; stack.Push(routine); }

        internal static void RunAll(Phase phase)
        {
            foreach (var b in Engine.behaviours.ToArray())
                if (!b.destroyed)
                    foreach (var c in b.coroutines.ToArray())
                        if (!c.done && c.phase == phase && (phase != Phase.Update || c.frameYielded != Time.frameCount)) c.Advance();
        }

        internal void Advance()
        {
            if (waiting != null) { if (waiting()) return; waiting = null; }
            phase = Phase.Update;
            while (!done && stack.Count > 0)
            {
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(); return; }
                if (done) return;
                if (!moved) { stack.Pop(); continue; }
                var y = top.Current;
                frameYielded = Time.frameCount;
                switch (y)
                {
                    case null: waiting = null; return;
                    case WaitForSeconds w: { float until = Time.time + w.seconds; waiting = () => Time.time < until; return; }
                    case WaitForEndOfFrame: phase = Phase.EndOfFrame; return;
                    case WaitForFixedUpdate: phase = Phase.FixedUpdate; return;
                    case Coroutine other: waiting = () => !other.done; return;
                    case CustomYieldInstruction cy: if (cy.keepWaiting) { waiting = () => cy.keepWaiting; return; } continue;
                    case IEnumerator nested: stack.Push(nested); continue;
                    default: return;
                }
            }
            if (stack.Count == 0) Finish();
        }
        void Finish() { done = true; owner.coroutines.Remove(this); }
    }
}
