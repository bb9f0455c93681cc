// Stand-in for Unity's prefab assets: Resources.Load reads a prefab from a "<name>.prefab" file that holds a plain JSON
// description of its objects, their components and the field values the code reads, and nothing more.
//
// Format (JSON; comments and trailing commas allowed):
//   object    = { "name": "Child" (a child's name; the root takes the file's name), "active": false (default true),
//                 "tag": "GameController", "layer": 5, "components": [ component, ... ], "children": [ object, ... ] }
//   component = { "$type": "Button", "field or property": value, ... }
//               $type is a class name, namespace-qualified when the short name is not unique ("QuateVia.ui.Foo"). A component that the
//               object already has (its transform, or one added by an earlier component's [RequireComponent]) is described, not added again.
//               Game classes take their public and [SerializeField] fields; engine classes also their public properties
//               ("sizeDelta", "text", "color", "onClick"...). "Transform"/"RectTransform" set the object's own transform.
//   value     = a number, string, bool or null; an enum by name ("A, B" for flags) or number;
//               a vector, quaternion, colour or rect as a number array ([x, y, z], [r, g, b, a], [x, y, width, height]);
//               an array or list as a JSON array; a [Serializable] class or struct as an object of its fields;
//               { "$ref": "Child/Grandchild" }: an object inside this prefab by path from the root ("" is the root), given
//                 as the field's type asks (GameObject, Transform or that component); "$type" picks another component;
//               { "$asset": "path" }: another resource, loaded with Resources.Load as the field's type (or "$type");
//               for a UnityEvent: an array of persistent listeners
//                 [ { "$ref": "path", "$type": "Component", "method": "Name", "arg": value (optional fixed argument) } ].
// A ScriptableObject asset ("<name>.json") is one JSON object of its fields, given as in a component ($ref aside).
// How to add a prefab: put "<Name>.prefab" under Resources (in the folder the code's path names), holding the
// components the code gets from it and the fields it reads; a field left out keeps the value the class gives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    internal static class Prefabs
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        static JsonObject Parse(string json) => (JsonObject)JsonNode.Parse(json, null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });

        // Builds the prefab asset (a GameObject that is never live; Instantiate makes live copies).
        internal static GameObject Load(string json, string name)
        {
            JsonObject node = Parse(json);
            var values = new List<(Component, JsonObject)>();
            GameObject root = Build(node, name, null, values);
            foreach (var (component, fields) in values)
                foreach (var field in fields)
                    if (field.Key != "$type") SetMember(component, field.Key, field.Value, root);
            return root;
        }

        // A ScriptableObject asset ("<name>.json"): its serialized fields, given as in a component.
        internal static void Fill(ScriptableObject asset, string json)
        {
            foreach (var field in Parse(json)) SetMember(asset, field.Key, field.Value, null);
        }

        static GameObject Build(JsonObject node, string name, Transform parent, List<(Component, JsonObject)> values)
        {
            var go = new GameObject((string)node["name"] ?? name, true);
            if (parent != null) go.transform.SetParent(parent, false);
            go.m_ActiveSelf = (bool?)node["active"] ?? true;
            if (node["tag"] != null) go.tag = (string)node["tag"];
            if (node["layer"] != null) go.layer = (int)node["layer"];
            foreach (JsonObject c in node["components"]?.AsArray() ?? new JsonArray())
            {
                // the object's own transform, or one that an earlier component's [RequireComponent] added, is described, not added again
                Type type = FindType((string)c["$type"], typeof(Component));
                Component component = go.m_Components.FirstOrDefault(x => x.GetType() == type && !values.Any(v => v.Item1 == x)) ?? go.AddComponent(type);
                values.Add((component, c));
            }
            foreach (JsonObject child in node["children"]?.AsArray() ?? new JsonArray()) Build(child, "GameObject", go.transform, values);
            return go;
        }

        static Type FindType(string name, Type baseType)
        {
            if (s_Types.TryGetValue(name, out var known)) return known;
            var found = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .Where(t => baseType.IsAssignableFrom(t) && (t.FullName == name || t.Name == name)).ToList();
            if (found.Count > 1) found = found.Where(t => t.FullName == name).ToList();
            if (found.Count != 1) throw new ArgumentException("Prefab: " + (found.Count == 0 ? "no" : "more than one") + " type " + name);
            return s_Types[name] = found[0];
        }

        // A serialized field of a game class; for engine classes also a private field or a public property.
        static void SetMember(object target, string name, JsonNode value, GameObject root)
        {
            for (Type t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                FieldInfo f = t.GetField(name, Members);
                if (f != null && (engine || f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
                {
                    f.SetValue(target, Convert(value, f.FieldType, f.GetValue(target), root));
                    return;
                }
                PropertyInfo p = engine ? t.GetProperty(name, Members & ~BindingFlags.NonPublic) : null;
                if (p != null && (p.CanWrite || typeof(Events.UnityEventBase).IsAssignableFrom(p.PropertyType)))
                {
                    object v = Convert(value, p.PropertyType, p.GetValue(target), root);
                    if (p.CanWrite) p.SetValue(target, v);
                    return;
                }
            }
            throw new ArgumentException("Prefab: " + target.GetType().Name + " has no serialized field " + name);
        }

        static object Convert(JsonNode node, Type type, object existing, GameObject root)
        {
            if (node == null) return null;
            if (typeof(Object).IsAssignableFrom(type)) return Reference((JsonObject)node, type, root);
            if (typeof(Events.UnityEventBase).IsAssignableFrom(type))
            {
                var e = (Events.UnityEventBase)(existing ?? Activator.CreateInstance(type, true));
                foreach (JsonObject call in node.AsArray())
                    e.AddPersistentListener(Reference(call, typeof(Object), root), (string)call["method"],
                        call.ContainsKey("arg") ? new[] { Argument(call, root) } : null);
                return e;
            }
            if (type.IsEnum) return node.GetValueKind() == JsonValueKind.String ? Enum.Parse(type, (string)node, true) : Enum.ToObject(type, (long)node);
            if (type.IsPrimitive || type == typeof(string)) return node.Deserialize(type);
            if (node is JsonArray array)
            {
                Type element = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
                if (element == null)
                {
                    // a vector, colour, quaternion or rect from its numbers
                    ConstructorInfo ctor = type.GetConstructors().First(c => c.GetParameters().Length == array.Count && c.GetParameters().All(p => p.ParameterType.IsPrimitive));
                    return ctor.Invoke(ctor.GetParameters().Select((p, i) => array[i].Deserialize(p.ParameterType)).ToArray());
                }
                var items = array.Select(item => Convert(item, element, null, root)).ToList();
                if (type.IsArray)
                {
                    var a = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                    return a;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items) list.Add(item);
                return list;
            }
            object obj = existing ?? Activator.CreateInstance(type, true);
            foreach (var field in (JsonObject)node) SetMember(obj, field.Key, field.Value, root);
            return obj;
        }

        // A fixed argument of a persistent listener: an object reference, or a plain value.
        static object Argument(JsonObject call, GameObject root)
        {
            JsonNode arg = call["arg"];
            if (arg is JsonObject o) return Reference(o, typeof(Object), root);
            return arg?.GetValueKind() switch { JsonValueKind.String => (string)arg, JsonValueKind.True or JsonValueKind.False => (bool)arg, null => null, _ => (object)(float)arg };
        }

        static Object Reference(JsonObject node, Type type, GameObject root)
        {
            if (node["$type"] != null) type = FindType((string)node["$type"], typeof(Object));
            if (node["$asset"] != null) return Resources.Load((string)node["$asset"], type);
            string path = (string)node["$ref"];
            Transform t = string.IsNullOrEmpty(path) ? root.transform : root.transform.Find(path);
            if (t == null) throw new ArgumentException("Prefab " + root.name + ": no object " + path);
            if (type == typeof(GameObject) || type == typeof(Object)) return t.gameObject;
            return t.GetComponent(type) ?? throw new ArgumentException("Prefab " + root.name + ": no " + type.Name + " on " + path);
        }
    }
}
