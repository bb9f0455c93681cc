// Stand-in for Unity's coroutine and Invoke scheduler: runs IEnumerators across frames and honours the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal static class Coroutines
    {
        internal enum Wait { Frame, Seconds, EndOfFrame, Fixed, Custom, Routine, Async }

        internal sealed class Routine
        {
            public MonoBehaviour owner;
            public Coroutine handle;
            public IEnumerator root;
            public string name;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public Wait wait;
            public object waitOn;
            public float until;
            public int frame;
            public bool done;
        }

        sealed class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float due, repeat;
        }

        static readonly List<Routine> s_Routines = new List<Routine>();
        static readonly List<Invocation> s_Invokes = new List<Invocation>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator e, string name)
        {
            if (owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy || owner.m_GameObject.m_IsAsset)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var r = new Routine { owner = owner, root = e, name = name };
            r.handle = new Coroutine(r);
            r.stack.Push(e);
            Step(r);
            if (!r.done) s_Routines.Add(r);
            return r.handle;
        }

        // Runs the routine until it yields something to wait for, or ends.
        static void Step(Routine r)
        {
            while (!r.done)
            {
                if (r.stack.Count == 0) { r.done = true; return; }
                IEnumerator top = r.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex, r.owner); r.done = true; return; }
                if (!moved) { r.stack.Pop(); continue; }
                object y = top.Current;
                r.frame = Time.frameCount;
                r.waitOn = y;
                switch (y)
                {
                    case null: r.wait = Wait.Frame; return;
                    case WaitForSeconds w:
                        r.wait = Wait.Seconds; r.until = Time.time + w.m_Seconds; return;
                    case WaitForEndOfFrame _: r.wait = Wait.EndOfFrame; return;
                    case WaitForFixedUpdate _: r.wait = Wait.Fixed; return;
                    case CustomYieldInstruction cy:
                        bool wait;
                        try { wait = cy.keepWaiting; }
                        catch (Exception ex) { Debug.LogException(ex, r.owner); r.done = true; return; }
                        if (!wait) continue;
                        r.wait = Wait.Custom; return;
                    case Coroutine _: r.wait = Wait.Routine; return;
                    case AsyncOperation _: r.wait = Wait.Async; return;
                    case IEnumerator nested: r.stack.Push(nested); continue;
                    default: r.wait = Wait.Frame; return;
                }
            }
        }

        static bool Ready(Routine r, bool endOfFrame, bool fixedStep)
        {
            switch (r.wait)
            {
                case Wait.EndOfFrame: return endOfFrame;
                case Wait.Fixed: return fixedStep;
                case Wait.Frame: return !endOfFrame && !fixedStep && Time.frameCount > r.frame;
                case Wait.Seconds: return !endOfFrame && !fixedStep && Time.frameCount > r.frame && Time.time >= r.until;
                case Wait.Custom: return !endOfFrame && !fixedStep && Time.frameCount > r.frame && !((CustomYieldInstruction)r.waitOn).keepWaiting;
                case Wait.Routine: return !endOfFrame && !fixedStep && ((Coroutine)r.waitOn).m_Routine?.done != false;
                case Wait.Async: return !endOfFrame && !fixedStep && ((AsyncOperation)r.waitOn).isDone;
            }
            return false;
        }

        // Resumes the routines whose wait is over; called after Update, after each FixedUpdate and at the end of the frame.
        internal static void Resume(bool endOfFrame = false, bool fixedStep = false)
        {
            foreach (var r in s_Routines.ToArray())
            {
                if (r.done) continue;
                if (r.owner.m_Destroyed || !r.owner.m_GameObject.activeInHierarchy) { r.done = true; continue; }
                bool ready;
                try { ready = Ready(r, endOfFrame, fixedStep); }
                catch (Exception ex) { Debug.LogException(ex, r.owner); r.done = true; continue; }
                if (ready) Step(r);
            }
            s_Routines.RemoveAll(x => x.done);
            if (!endOfFrame && !fixedStep) RunInvokes();
        }

        internal static void Stop(MonoBehaviour owner, Coroutine c)
        {
            if (c?.m_Routine != null && c.m_Routine.owner == owner) c.m_Routine.done = true;
        }
        internal static void Stop(MonoBehaviour owner, IEnumerator e)
        {
            foreach (var r in s_Routines) if (r.owner == owner && (r.root == e || r.stack.Contains(e))) r.done = true;
        }
        internal static void Stop(MonoBehaviour owner, string name)
        {
            foreach (var r in s_Routines) if (r.owner == owner && r.name == name) r.done = true;
        }
        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var r in s_Routines) if (r.owner == owner) r.done = true;
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            s_Invokes.Add(new Invocation { owner = owner, method = method, due = Time.time + Math.Max(0f, time), repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string method) => s_Invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour owner, string method) => s_Invokes.Any(i => i.owner == owner && (method == null || i.method == method));

        static void RunInvokes()
        {
            foreach (var inv in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(inv) || inv.due > Time.time) continue;
                if (inv.owner.m_Destroyed) { s_Invokes.Remove(inv); continue; }
                if (inv.repeat > 0f) inv.due += inv.repeat; else s_Invokes.Remove(inv);
                var m = World.FindMethod(inv.owner.GetType(), inv.method, null);
                if (m == null) Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
                else World.Invoke(inv.owner, m, m.GetParameters().Length == 0 ? null : new object[] { null });
            }
        }

        internal static void Clear() { s_Routines.Clear(); s_Invokes.Clear(); }
    }
}
