// Stand-in for UnityEngine's Resources, TextAsset and ScriptableObject: assets are read from the folders in StandIn.Folders.ResourceRoots
// (prefabs from "<name>.prefab" JSON descriptions, see Prefabs.cs; a component type loads that component of the prefab, null if it has
// none); a typed load of missing art (sprites, textures, sounds, prefabs, materials, fonts...) is a blank placeholder named after the
// path; a missing text or data asset, and an untyped load of anything missing, is null, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text => DecodeText(m_Bytes);
        public byte[] bytes => m_Bytes;
        public override string ToString() => text;

        static string DecodeText(byte[] b)
        {
            if (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF) return Encoding.UTF8.GetString(b, 3, b.Length - 3);
            if (b.Length >= 2 && b[0] == 0xFF && b[1] == 0xFE) return Encoding.Unicode.GetString(b, 2, b.Length - 2);
            return Encoding.UTF8.GetString(b);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(string className) =>
            CreateInstance(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null));
        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract) return null;
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            so.SendMessage("Awake");
            so.SendMessage("OnEnable");
            return so;
        }

        internal void SendMessage(string message)
        {
            MethodInfo m = World.FindMethod(GetType(), message, null);
            if (m != null && m.GetParameters().Length == 0) World.Invoke(this, m, null);
        }
    }

    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();
        static readonly string[] TextExt = { ".txt", ".xml", ".json", ".bytes", ".csv", ".html", ".htm", ".yaml", ".fnt", ".md" };
        static readonly string[] ImageExt = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".bmp", ".gif", ".tif", ".tiff", ".exr" };
        static readonly string[] AudioExt = { ".wav", ".ogg", ".mp3", ".aif", ".aiff", ".flac" };

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance ?? typeof(Object);
            if (path == null) return null;
            path = path.Replace('\\', '/').Trim('/');
            if (s_Cache.TryGetValue((path.ToLowerInvariant(), type), out var cached) && cached) return cached;
            Object asset = Find(path, type);
            if (asset == null && typeof(Component).IsAssignableFrom(type) && Load(path, typeof(GameObject)) is GameObject prefab)
            {
                asset = prefab.GetComponent(type);
                if (asset == null && Find(path, typeof(GameObject)) != null) return null; // a prefab without that component, as in Unity
            }
            if (asset == null && type != typeof(Object)) asset = Placeholder(path, type);
            if (asset != null) s_Cache[(path.ToLowerInvariant(), type)] = asset;
            return asset;
        }

        /// <summary>
        /// Here it only drops this object's entries from the load cache, so a later Load builds a
        /// fresh object; Unity frees the asset's memory instead.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var key in s_Cache.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToList()) s_Cache.Remove(key);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // The operation is finished before it is returned and nothing is released, whereas
            // Unity unloads unreferenced assets over later frames.
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        internal static void ClearCache() => s_Cache.Clear();

        // The first file under a resource root whose path without extension matches (case-insensitively) and whose kind fits the type.
        static Object Find(string path, Type type)
        {
            foreach (string root in Folders.ResourceRoots)
            {
                string dirFound = FindDir(root, Path.GetDirectoryName(path));
                if (dirFound == null) continue;
                string stem = Path.GetFileName(path);
                foreach (string file in Directory.GetFiles(dirFound).OrderBy(f => f, StringComparer.Ordinal))
                {
                    if (!string.Equals(Path.GetFileNameWithoutExtension(file), stem, StringComparison.OrdinalIgnoreCase)) continue;
                    if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                    Object asset = FromFile(file, stem, type);
                    if (asset != null) return asset;
                }
            }
            return null;
        }

        static string FindDir(string root, string relative)
        {
            if (!Directory.Exists(root)) return null;
            string dir = root;
            foreach (string part in (relative ?? "").Split('/', '\\').Where(p => p.Length > 0))
            {
                string next = Directory.GetDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
                if (next == null) return null;
                dir = next;
            }
            return dir;
        }

        static Object FromFile(string file, string name, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            byte[] bytes = File.ReadAllBytes(file);
            if (type == typeof(TextAsset)) return new TextAsset(bytes) { name = name };
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return ext == ".json" || ext == ".asset" ? FromJson(type, Encoding.UTF8.GetString(bytes), name) : null;
            if (TextExt.Contains(ext)) return type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(bytes) { name = name } : null;
            if (ImageExt.Contains(ext))
            {
                var tex = new Texture2D(2, 2) { name = name };
                if (!tex.LoadImage(bytes)) tex.Resize(64, 64);
                if (type == typeof(Sprite)) return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                return type.IsAssignableFrom(typeof(Texture2D)) ? tex : null;
            }
            if (AudioExt.Contains(ext)) return type.IsAssignableFrom(typeof(AudioClip)) ? AudioClip.FromFile(name, bytes) : null;
            if ((ext == ".ttf" || ext == ".otf") && type.IsAssignableFrom(typeof(Font))) return new Font(name);
            if (ext == ".mat" && type.IsAssignableFrom(typeof(Material))) return new Material((Shader)null) { name = name };
            if (ext == ".prefab") return type.IsAssignableFrom(typeof(GameObject)) ? Prefabs.Load(Encoding.UTF8.GetString(bytes), name) : null;
            return null;
        }

        // A blank stand-in for art that is not here; null for text and data assets.
        static Object Placeholder(string path, Type type)
        {
            string name = path.Contains('/') ? path.Substring(path.LastIndexOf('/') + 1) : path;
            if (type == typeof(TextAsset) || typeof(ScriptableObject).IsAssignableFrom(type)) return null;
            if (type == typeof(Sprite))
            {
                var tex = new Texture2D(64, 64) { name = name };
                var s = Sprite.Create(tex, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
                s.name = name;
                return s;
            }
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(64, 64) { name = name };
            if (type == typeof(AudioClip)) return AudioClip.Silent(name, 1f);
            if (type == typeof(Material)) return new Material((Shader)null) { name = name };
            if (type == typeof(Font)) return new Font(name);
            if (type == typeof(Mesh)) return new Mesh { name = name };
            if (type == typeof(RuntimeAnimatorController)) return new RuntimeAnimatorController { name = name };
            if (type == typeof(AnimationClip)) return new AnimationClip { name = name };
            if (type == typeof(GameObject) || type == typeof(Object)) return new GameObject(name, true);
            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
            {
                var go = new GameObject(name, true);
                return go.AddComponent(type);
            }
            return null;
        }

        static Object FromJson(Type type, string json, string name)
        {
            var so = ScriptableObject.CreateInstance(type);
            so.name = name;
            try { Prefabs.Fill(so, json); }
            catch (Exception e) { Debug.LogWarning("Resources: could not read " + name + ": " + e.Message); }
            return so;
        }
    }
}
