// Stand-in for Unity's Instantiate: copies a GameObject hierarchy with its components and serialized fields, re-pointing inner references at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly s_Engine = typeof(Object).Assembly;

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                Object copy = CopyAsset(original);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(srcGo, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component src && !(src is Transform)) { CopyFields(src, (Component)pair.Value, map); CreateSerializedFields(pair.Value, 0); }
            clone.name = srcGo.name + "(Clone)";

            // Place it: keep the original's world pose unless a parent (local pose) or an explicit pose is given.
            Transform st = srcGo.transform, ct = clone.transform;
            Vector3 wp = st.position; Quaternion wr = st.rotation;
            World.RemoveRoot(ct);
            clone.m_SceneHandle = SceneManagement.SceneManager.ActiveHandle;
            if (parent != null) { ct.m_Parent = parent; parent.m_Children.Add(ct); }
            else World.AddRoot(ct);
            if (position.HasValue) { ct.position = position.Value; ct.rotation = rotation.Value; }
            else if (parent == null || worldSpace) { ct.position = wp; ct.rotation = wr; }

            foreach (var t in World.SelfAndDescendants(ct).ToList())
                foreach (var mb in t.m_GameObject.m_Components.OfType<MonoBehaviour>().ToList())
                    World.s_Behaviours.Add(mb);
            World.ActivationChanged(clone, false);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer, hideFlags = src.hideFlags };
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            Transform st = src.transform;
            Transform ct = go.transform;
            if (st is RectTransform) ct = World.AddComponent(go, typeof(RectTransform)) as Transform;
            CopyEngineFields(st, ct, typeof(Transform));
            map[st] = ct;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = go;
                go.m_Components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in st.m_Children)
            {
                GameObject cc = CloneTree(child.m_GameObject, map);
                World.RemoveRoot(cc.transform);
                cc.transform.m_Parent = ct;
                ct.m_Children.Add(cc.transform);
            }
            return go;
        }

        // An asset copy (material, texture, ScriptableObject...): its own arrays and tables, and for game classes what Unity serializes.
        static Object CopyAsset(Object original)
        {
            Object copy = original.ShallowCopy();
            var empty = new Dictionary<Object, Object>();
            for (Type t = original.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                bool engine = t.Assembly == s_Engine;
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    object v = f.GetValue(original);
                    if (engine)
                    {
                        if (v is Array a) f.SetValue(copy, a.Clone());
                        else if (v is IDictionary d && f.FieldType.IsGenericType) f.SetValue(copy, Activator.CreateInstance(v.GetType(), d));
                    }
                    else if (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType, 0))
                        f.SetValue(copy, CopyValue(v, empty, 0));
                }
            }
            return copy;
        }

        // Transform state held by the stand-in (local pose, RectTransform layout values).
        static void CopyEngineFields(object src, object dst, Type stopAt)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly) f.SetValue(dst, f.GetValue(src));
        }

        // Copies what Unity serializes: the engine's own component state, and public or [SerializeField] fields of game classes.
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                bool engine = t.Assembly == s_Engine;
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || f.IsLiteral) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engine && (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true) || !Serializable(f.FieldType, 0))) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
                }
            }
        }

        // Unity's serializer gives each serialized field of a [Serializable] class type an instance, and each serialized
        // list or array an empty one (AddComponent, Instantiate).
        internal static void CreateSerializedFields(object obj, int depth)
        {
            for (Type t = obj.GetType(); t != null && t != typeof(object) && t.Assembly != s_Engine; t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    Type ft = f.FieldType;
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false) || !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    bool serializedClass = ft.IsClass && !ft.IsAbstract && !ft.IsArray && !ft.IsGenericType && ft.IsDefined(typeof(SerializableAttribute), false)
                        && ft.Assembly != typeof(object).Assembly && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft);
                    bool list = ft.IsArray || ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>);
                    if (!serializedClass && !(list && Serializable(ft, 0))) continue;
                    object value = f.GetValue(obj);
                    if (value == null)
                    {
                        value = ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0)
                            : ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                            ? Activator.CreateInstance(ft, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(ft);
                        f.SetValue(obj, value);
                    }
                    if (depth < 7 && serializedClass) CreateSerializedFields(value, depth + 1);
                }
        }

        // Unity's rule of what a field may hold to be serialized.
        static bool Serializable(Type t, int depth)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.Assembly == s_Engine) return true;
            if (depth > 0) { if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return false; }
            else if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType(), 1);
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0], 1);
            // Here a generic [Serializable] class counts as not serializable, so fields of such
            // types are never copied or created. Current Unity serializes them.
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t);
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Events.UnityEventBase e: return e.CloneForInstance(o => o != null && map.TryGetValue(o, out var m) ? m : o);
                case Array a:
                    {
                        var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                        for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                        return copy;
                    }
            }
            Type type = v.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v) list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            // Here a [Serializable] class instance is copied only if its type has a public
            // parameterless constructor and fewer than 8 levels enclose it. Otherwise the clone
            // gets the very same instance as the original, so changes made through one show in the
            // other. Unity's serializer gives the clone its own separate object.
            if (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && depth < 8 && type.Assembly != typeof(object).Assembly && type.GetConstructor(Type.EmptyTypes) != null)
            {
                object copy = Activator.CreateInstance(type);
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(Fields))
                        if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && !f.IsLiteral) f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
                return copy;
            }
            return v;
        }
    }
}
