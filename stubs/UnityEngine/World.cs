// Stand-in for the Unity engine's object registry: live objects, component life cycle (Awake/OnEnable/OnDisable/OnDestroy), destruction and messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class World
    {
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<Transform> s_Roots = new List<Transform>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Object> s_DestroyQueue = new List<Object>();
        static readonly List<KeyValuePair<Object, float>> s_DelayedDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();

        internal static void Register(GameObject go) { s_Objects.Add(go); s_Roots.Add(go.transform); }
        internal static void AddRoot(Transform t) { if (!t.m_GameObject.m_IsAsset && !t.m_Destroyed && !s_Roots.Contains(t)) s_Roots.Add(t); }
        internal static void RemoveRoot(Transform t) => s_Roots.Remove(t);
        internal static List<Transform> Roots(int sceneHandle) => s_Roots.Where(t => t.m_GameObject.m_SceneHandle == sceneHandle && !t.m_Destroyed).ToList();
        internal static int RootIndex(Transform t) => Roots(t.m_GameObject.m_SceneHandle).IndexOf(t);
        internal static void SetRootIndex(Transform t, int index)
        {
            var same = Roots(t.m_GameObject.m_SceneHandle);
            same.Remove(t);
            index = Math.Max(0, Math.Min(index, same.Count));
            s_Roots.Remove(t);
            int at = index < same.Count ? s_Roots.IndexOf(same[index]) : (same.Count > 0 ? s_Roots.IndexOf(same[same.Count - 1]) + 1 : s_Roots.Count);
            s_Roots.Insert(at, t);
        }

        internal static List<GameObject> LiveObjects() => s_Objects.Where(g => !g.m_Destroyed).ToList();

        internal static IEnumerable<Transform> SelfAndDescendants(Transform t)
        {
            yield return t;
            foreach (var c in t.m_Children.ToArray())
                foreach (var d in SelfAndDescendants(c)) yield return d;
        }

        internal static IEnumerable<Component> InChildren(GameObject go, Type type, bool includeInactive)
        {
            foreach (var t in SelfAndDescendants(go.transform))
            {
                if (!includeInactive && !t.m_GameObject.activeInHierarchy) continue;
                foreach (var c in t.m_GameObject.m_Components.ToArray())
                    if (type.IsInstanceOfType(c) && !c.m_Destroyed) yield return c;
            }
        }

        internal static IEnumerable<Component> InParent(GameObject go, Type type, bool includeInactive)
        {
            for (Transform t = go.transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.m_GameObject.activeInHierarchy) continue;
                foreach (var c in t.m_GameObject.m_Components.ToArray())
                    if (type.IsInstanceOfType(c) && !c.m_Destroyed) yield return c;
            }
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (var go in LiveObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (var c in go.m_Components.ToArray())
                    if (type.IsInstanceOfType(c) && !c.m_Destroyed) yield return c;
            }
        }

        // ---- components ----

        internal static Component AddComponent(GameObject go, Type type)
        {
            // A destroyed GameObject raises NullReferenceException in this stub, unlike Unity,
            // which raises MissingReferenceException for an object that has been destroyed.
            if (go == null || go.m_Destroyed) throw new NullReferenceException("AddComponent on a destroyed GameObject");
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent: '" + type + "' is not a component type that can be added.");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.transform is RectTransform)) return ReplaceTransform(go);
                return go.transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && !t.IsAbstract && go.GetComponent(t) == null) AddComponent(go, t);
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && go.GetComponent(type) != null)
            {
                Debug.LogError("Can't add component '" + type.Name + "' to " + go.name + " because such a component is already added to the game object!");
                return null;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = go;
            go.m_Components.Add(c);
            Cloner.CreateSerializedFields(c, 0);
            c.Added();
            if (c is MonoBehaviour mb && !go.m_IsAsset)
            {
                s_Behaviours.Add(mb);
                if (go.IsLive) Awaken(mb);
            }
            return c;
        }

        // Unity swaps a GameObject's Transform for a RectTransform when one is added (UI objects).
        static RectTransform ReplaceTransform(GameObject go)
        {
            Transform old = go.transform;
            var rt = new RectTransform();
            rt.m_GameObject = go;
            rt.m_Parent = old.m_Parent;
            rt.m_Children = old.m_Children;
            foreach (var c in rt.m_Children) c.m_Parent = rt;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            else { int i = s_Roots.IndexOf(old); if (i >= 0) s_Roots[i] = rt; }
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_LocalPosition = old.m_LocalPosition;
            go.m_Components[0] = rt;
            old.m_Destroyed = true;
            return rt;
        }

        internal static void Awaken(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Call(mb, "Awake");
            }
            if (mb.m_Enabled && !mb.m_EnableCalled && !mb.m_Destroyed && mb.m_GameObject.IsLive)
            {
                mb.m_EnableCalled = true;
                Call(mb, "OnEnable");
            }
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_EnableCalled) return;
            mb.m_EnableCalled = false;
            Call(mb, "OnDisable");
        }

        internal static void ActivationChanged(GameObject go, bool wasLive)
        {
            bool live = go.IsLive;
            if (live == wasLive) return;
            var behaviours = SelfAndDescendants(go.transform).SelectMany(t => t.m_GameObject.m_Components.OfType<MonoBehaviour>()).ToList();
            foreach (var mb in behaviours)
            {
                if (mb.m_Destroyed) continue;
                if (live) { if (mb.m_GameObject.IsLive) Awaken(mb); }
                else if (!mb.m_GameObject.IsLive) { Disable(mb); Coroutines.StopAll(mb); }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.m_Destroyed || !mb.m_GameObject.IsLive) return;
            if (mb.m_Enabled) Awaken(mb);
            else Disable(mb);
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object obj)
        {
            if (obj.m_DestroyQueued) return;
            obj.m_DestroyQueued = true;
            s_DestroyQueue.Add(obj);
        }

        internal static void DestroyLater(Object obj, float time) => s_DelayedDestroy.Add(new KeyValuePair<Object, float>(obj, time));

        internal static void FlushDestroys()
        {
            for (int i = s_DelayedDestroy.Count - 1; i >= 0; i--)
                if (s_DelayedDestroy[i].Value <= Time.time)
                {
                    var o = s_DelayedDestroy[i].Key;
                    s_DelayedDestroy.RemoveAt(i);
                    if (o) QueueDestroy(o);
                }
            for (int guard = 0; s_DestroyQueue.Count > 0 && guard < 100; guard++)
            {
                var batch = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform _: Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); break;
                case Component c: DestroyComponent(c); break;
                default: obj.m_Destroyed = true; break;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            var all = SelfAndDescendants(go.transform).ToList();
            var behaviours = all.SelectMany(t => t.m_GameObject.m_Components.OfType<MonoBehaviour>()).ToList();
            foreach (var mb in behaviours) { Disable(mb); Coroutines.StopAll(mb); Coroutines.CancelInvoke(mb, null); }
            foreach (var mb in behaviours) if (mb.m_Awoken && !mb.m_Destroyed) Call(mb, "OnDestroy");
            Transform root = go.transform;
            if (root.m_Parent != null) root.m_Parent.m_Children.Remove(root);
            else s_Roots.Remove(root);
            foreach (var t in all)
            {
                var g = t.m_GameObject;
                foreach (var c in g.m_Components) c.m_Destroyed = true;
                g.m_Destroyed = true;
                s_Objects.Remove(g);
            }
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Disable(mb);
                Coroutines.StopAll(mb);
                Coroutines.CancelInvoke(mb, null);
                if (mb.m_Awoken) Call(mb, "OnDestroy");
                s_Behaviours.Remove(mb);
            }
            c.m_GameObject?.m_Components.Remove(c);
            c.m_Destroyed = true;
        }

        // Destroys every object (used when the world is reset).
        internal static void DestroyAll()
        {
            foreach (var go in s_Objects.ToArray()) if (!go.m_Destroyed && go.transform.m_Parent == null) DestroyNow(go);
            foreach (var go in s_Objects.ToArray()) DestroyNow(go);
            s_Objects.Clear();
            s_Roots.Clear();
            s_Behaviours.Clear();
            s_DestroyQueue.Clear();
            s_DelayedDestroy.Clear();
        }

        // ---- messages ----

        internal static MethodInfo Message(Type type, string name)
        {
            if (s_Messages.TryGetValue((type, name), out var m)) return m;
            m = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 0 && !x.IsGenericMethodDefinition);
            s_Messages[(type, name)] = m;
            return m;
        }

        internal static bool Has(MonoBehaviour mb, string name) => Message(mb.GetType(), name) != null;

        // Calls a message such as Awake or Update, logging (not throwing) what it throws, as Unity does.
        internal static void Call(MonoBehaviour mb, string name)
        {
            MethodInfo m = Message(mb.GetType(), name);
            if (m == null) return;
            object result = Invoke(mb, m, null);
            if (result is IEnumerator routine && !mb.m_Destroyed) Coroutines.Start(mb, routine, name);
        }

        // Raises an engine event (scene loaded, quitting...), logging what its handlers throw, as Unity does.
        internal static void Safe(Action raise)
        {
            try { raise(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static object Invoke(Object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
            catch (Exception e) { Debug.LogException(e, target); }
            return null;
        }

        internal static MethodInfo FindMethod(Type type, string name, object arg)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                var candidates = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(x => x.Name == name && !x.IsGenericMethodDefinition).ToList();
                var one = candidates.FirstOrDefault(x => x.GetParameters().Length == 1 && (arg == null ? !x.GetParameters()[0].ParameterType.IsValueType : x.GetParameters()[0].ParameterType.IsInstanceOfType(arg)));
                var none = candidates.FirstOrDefault(x => x.GetParameters().Length == 0);
                var m = arg != null ? one ?? none : none ?? one;
                if (m != null) return m;
            }
            return null;
        }

        internal static bool SendMessage(GameObject go, string name, object value)
        {
            if (go == null || !go.activeInHierarchy) return false;
            bool any = false;
            foreach (var mb in go.m_Components.OfType<MonoBehaviour>().ToArray())
            {
                if (mb.m_Destroyed) continue;
                var m = FindMethod(mb.GetType(), name, value);
                if (m == null) continue;
                any = true;
                Invoke(mb, m, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            return any;
        }

        // Sends a message to every live behaviour (Update, OnApplicationQuit, ...), in creation order.
        internal static void Broadcast(string name, Func<MonoBehaviour, bool> when)
        {
            foreach (var mb in s_Behaviours.ToArray())
            {
                if (mb.m_Destroyed || !mb.m_GameObject.IsLive || !when(mb)) continue;
                if (Message(mb.GetType(), name) != null) Call(mb, name);
            }
        }

        internal static void BroadcastWithArg(string name, object arg)
        {
            foreach (var mb in s_Behaviours.ToArray())
            {
                if (mb.m_Destroyed || !mb.m_GameObject.IsLive) continue;
                var m = FindMethod(mb.GetType(), name, arg);
                if (m != null) Invoke(mb, m, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
        }
    }
}
