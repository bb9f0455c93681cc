// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent(s) whose listeners AddListener/RemoveListener/Invoke really call.
// Persistent listeners (set in a prefab: a target object's method by name, with a fixed argument or the event's own) are called first,
// and an instantiated copy keeps them, pointed at the copy's own objects; runtime listeners are not copied, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_Calls = new List<Delegate>();
        readonly List<(Object target, string method, object[] argument)> m_PersistentCalls = new List<(Object, string, object[])>();

        private protected void Add(Delegate d) { if (d != null) m_Calls.Add(d); }
        private protected void Remove(Delegate d) { int i = m_Calls.LastIndexOf(d); if (i >= 0) m_Calls.RemoveAt(i); }
        private protected Delegate[] Calls => m_Calls.ToArray();

        public void RemoveAllListeners() => m_Calls.Clear();
        public int GetPersistentEventCount() => m_PersistentCalls.Count;

        // A persistent listener: target.method(argument), or target.method(the event's arguments) when argument is null.
        internal void AddPersistentListener(Object target, string method, object[] argument) => m_PersistentCalls.Add((target, method, argument));

        // A copy for an instantiated object: the persistent listeners, their targets mapped to the copies (runtime listeners are not copied).
        internal UnityEventBase CloneForInstance(Func<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var (target, method, argument) in m_PersistentCalls) copy.m_PersistentCalls.Add((map(target), method, argument));
            return copy;
        }

        private protected void InvokePersistent(params object[] args)
        {
            foreach (var (target, method, argument) in m_PersistentCalls.ToArray())
            {
                if (!target) continue;
                object[] values = argument ?? args;
                MethodInfo m = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == values.Length) ?? target.GetType().GetMethod(method, Type.EmptyTypes);
                if (m == null) { Debug.LogError("UnityEvent: " + target.GetType().Name + " has no method " + method); continue; }
                ParameterInfo[] ps = m.GetParameters();
                object[] callArgs = ps.Select((p, i) => values[i] is IConvertible c && p.ParameterType.IsPrimitive ? Convert.ChangeType(c, p.ParameterType) : values[i]).ToArray();
                try { m.Invoke(target, ps.Length == 0 ? null : callArgs); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { InvokePersistent(); foreach (UnityAction c in Calls) c(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { InvokePersistent(arg0); foreach (UnityAction<T0> c in Calls) c(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) { InvokePersistent(arg0, arg1); foreach (UnityAction<T0, T1> c in Calls) c(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { InvokePersistent(arg0, arg1, arg2); foreach (UnityAction<T0, T1, T2> c in Calls) c(arg0, arg1, arg2); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) { InvokePersistent(arg0, arg1, arg2, arg3); foreach (UnityAction<T0, T1, T2, T3> c in Calls) c(arg0, arg1, arg2, arg3); }
    }
}

namespace UnityEditor.Events
{
    // Stand-in for the Unity editor's UnityEventTools: sets a persistent listener, as a scene's or prefab's wiring is
    // set in the editor (tests use it for what a scene holds). The target is the listener's object, which must be a UnityEngine.Object.
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEngine.Events.UnityEvent unityEvent, UnityEngine.Events.UnityAction call) =>
            unityEvent.AddPersistentListener((UnityEngine.Object)call.Target, call.Method.Name, null);
        public static void AddPersistentListener<T0>(UnityEngine.Events.UnityEvent<T0> unityEvent, UnityEngine.Events.UnityAction<T0> call) =>
            unityEvent.AddPersistentListener((UnityEngine.Object)call.Target, call.Method.Name, null);
        public static void AddVoidPersistentListener(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Events.UnityAction call) =>
            unityEvent.AddPersistentListener((UnityEngine.Object)call.Target, call.Method.Name, new object[0]);
        public static void AddIntPersistentListener(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Events.UnityAction<int> call, int argument) =>
            unityEvent.AddPersistentListener((UnityEngine.Object)call.Target, call.Method.Name, new object[] { argument });
    }
}
