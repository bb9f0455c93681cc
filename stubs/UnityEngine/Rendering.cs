// Stand-in for UnityEngine's rendering objects (Sprite, Material, Shader, Mesh, renderers, TextMesh, Light, Font): they hold the values set on them; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Bounds bounds
        {
            get
            {
                Vector2 size = rect.size / pixelsPerUnit;
                Vector2 center = (rect.size * 0.5f - pivot) / pixelsPerUnit;
                return new Bounds(center, new Vector3(size.x, size.y, 0f));
            }
        }

        // pivot is normalized (0..1) as in Unity's Sprite.Create; the property reports it in pixels.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit > 0 ? pixelsPerUnit : 100f, name = texture != null ? texture.name : "" };
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        /// <summary>
        /// Any name gives a new Shader in this stub, unlike Unity, which returns null when no
        /// shader has that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name)
        {
            lock (s_Ids) { if (!s_Ids.TryGetValue(name, out int id)) s_Ids[name] = id = s_Ids.Count + 1; return id; }
        }
        internal static string NameOf(int id) { lock (s_Ids) return s_Ids.FirstOrDefault(p => p.Value == id).Key ?? "#" + id; }
        public int renderQueue { get; set; } = 2000;
    }

    // Shader properties held by name.
    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
        public void Clear() => m_Values.Clear();
        public void SetColor(string name, Color value) => m_Values[name] = value;
        public void SetColor(int id, Color value) => m_Values[Shader.NameOf(id)] = value;
        public void SetFloat(string name, float value) => m_Values[name] = value;
        public void SetFloat(int id, float value) => m_Values[Shader.NameOf(id)] = value;
        public void SetTexture(string name, Texture value) => m_Values[name] = value;
        public Color GetColor(string name) => m_Values.TryGetValue(name, out var v) && v is Color c ? c : default;
        public float GetFloat(string name) => m_Values.TryGetValue(name, out var v) && v is float f ? f : 0f;
    }

    public class Material : Object
    {
        Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source) { CopyPropertiesFromMaterial(source); shader = source.shader; name = source.name; }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => Get("_MainTex_ST_Offset", Vector2.zero); set => m_Values["_MainTex_ST_Offset"] = value; }
        public Vector2 mainTextureScale { get => Get("_MainTex_ST_Scale", Vector2.one); set => m_Values["_MainTex_ST_Scale"] = value; }

        T Get<T>(string name, T fallback) => m_Values.TryGetValue(name, out var v) && v is T t ? t : fallback;
        public void SetColor(string name, Color value) => m_Values[name] = value;
        public void SetColor(int id, Color value) => SetColor(Shader.NameOf(id), value);
        public Color GetColor(string name) => Get(name, name == "_Color" ? Color.white : default(Color));
        public Color GetColor(int id) => GetColor(Shader.NameOf(id));
        public void SetFloat(string name, float value) => m_Values[name] = value;
        public void SetFloat(int id, float value) => SetFloat(Shader.NameOf(id), value);
        public float GetFloat(string name) => Get(name, 0f);
        public float GetFloat(int id) => GetFloat(Shader.NameOf(id));
        public void SetInt(string name, int value) => m_Values[name] = (float)value;
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetTexture(string name, Texture value) => m_Values[name] = value;
        public void SetTexture(int id, Texture value) => SetTexture(Shader.NameOf(id), value);
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public void CopyPropertiesFromMaterial(Material mat) { if (mat != null) m_Values = new Dictionary<string, object>(mat.m_Values); }
    }

    public sealed class Mesh : Object
    {
        // As in Unity, the arrays handed out are copies.
        Vector3[] m_Vertices = new Vector3[0];
        Vector2[] m_Uv = new Vector2[0];
        Color[] m_Colors = new Color[0];
        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])m_Uv.Clone(); set => m_Uv = (Vector2[])value.Clone(); }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = (Color[])value.Clone(); }
        public Color32[] colors32 { get => colors.Select(c => (Color32)c).ToArray(); set => colors = value.Select(c => (Color)c).ToArray(); }
        public int vertexCount => m_Vertices.Length;
        public Bounds bounds { get; set; }
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void Clear() { m_Vertices = new Vector3[0]; m_Uv = new Vector2[0]; m_Colors = new Color[0]; }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        public Mesh sharedMesh { get; set; }
        // Unity hands out an instance of the shared mesh on first access.
        public Mesh mesh
        {
            get { if (m_Mesh == null) { m_Mesh = sharedMesh != null ? (Mesh)Object.Instantiate(sharedMesh) : new Mesh(); sharedMesh = m_Mesh; } return m_Mesh; }
            set { m_Mesh = value; sharedMesh = value; }
        }
    }

    public abstract class Renderer : Component
    {
        Material[] m_Materials = { new Material((Shader)null) { name = "Default-Material" } };
        bool m_Instanced;

        public bool enabled { get; set; } = true;
        /// <summary>
        /// This stub checks only that the renderer is enabled and its object is active; Unity
        /// reports whether any camera actually sees the renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject != null && gameObject.activeInHierarchy;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        // material/materials give this renderer its own copies, as Unity does; the shared ones do not.
        public Material material
        {
            get { Instance(); return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { m_Materials = new[] { value }; m_Instanced = true; }
        }
        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { m_Materials = new[] { value }; m_Instanced = false; }
        }
        public Material[] materials { get { Instance(); return (Material[])m_Materials.Clone(); } set { m_Materials = (Material[])value.Clone(); m_Instanced = true; } }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set { m_Materials = (Material[])value.Clone(); m_Instanced = false; } }
        void Instance()
        {
            if (m_Instanced) return;
            m_Instanced = true;
            m_Materials = m_Materials.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
        }

        MaterialPropertyBlock m_Block;
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            m_Block = new MaterialPropertyBlock();
            if (properties != null) foreach (var p in properties.m_Values) m_Block.m_Values[p.Key] = p.Value;
        }
    }

    public sealed class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null) return base.bounds;
                Bounds b = mesh.bounds;
                // This box is the mesh bounds moved to the object and scaled by lossyScale,
                // ignoring rotation; Unity's renderer bounds is the world-space axis-aligned box
                // that encloses the rotated mesh, so it grows when the object turns.
                return new Bounds(transform.TransformPoint(b.center), Vector3.Scale(b.size, transform.lossyScale));
            }
        }
    }

    public sealed class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> m_BlendShapes = new Dictionary<int, float>();
        public void SetBlendShapeWeight(int index, float value) => m_BlendShapes[index] = value;
        public float GetBlendShapeWeight(int index) => m_BlendShapes.TryGetValue(index, out float value) ? value : 0f;
        public Mesh sharedMesh { get; set; }
        public Transform rootBone { get; set; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; }
        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                Bounds b = sprite.bounds;
                Vector3 s = transform.lossyScale;
                // This box ignores rotation as well; Unity encloses the rotated sprite in a
                // world-aligned box.
                return new Bounds(transform.TransformPoint(b.center), new Vector3(Math.Abs(b.size.x * s.x), Math.Abs(b.size.y * s.y), Math.Abs(b.size.z * s.z)));
            }
        }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[2];
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, Math.Max(0, value)); }
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        public Vector3 GetPosition(int index) => m_Positions[index];
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetVertexCount(int count) => positionCount = count;
    }

    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum TextAlignment { Left = 0, Center = 1, Right = 2 }
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material { get; set; }
        public int fontSize { get; set; }
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public float characterSize { get; set; } = 1f;
        public float offsetZ { get; set; }
        public bool richText { get; set; } = true;
        public Color color { get; set; } = Color.white;
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
    }

    // Legacy on-screen text component (Unity 4/5).
    public sealed class GUIText : Behaviour
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool richText { get; set; } = true;
        public Color color { get; set; } = Color.white;
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
    }

    // Terrain settings are held; nothing is drawn.
    public sealed class Terrain : Behaviour
    {
        public int treeMaximumFullLODCount { get; set; } = 50;
        public float treeBillboardDistance { get; set; } = 50f;
    }

    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
    }
}

namespace UnityEngine.Rendering
{
    // Renderer shadow setting (the game imports this namespace).
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}
