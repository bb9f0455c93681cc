// Stand-in for UnityEngine's immediate-mode GUI (GUI, GUIStyle, GUISkin, GUIContent, GUIUtility) and Gizmos: OnGUI is called once a frame, but nothing is drawn and controls report no interaction.
using System;

namespace UnityEngine
{
    public class GUIContent
    {
        public string text { get; set; } = "";
        public Texture image { get; set; }
        public string tooltip { get; set; } = "";
        public GUIContent() { }
        public GUIContent(string text) { this.text = text ?? ""; }
        public GUIContent(string text, Texture image) { this.text = text ?? ""; this.image = image; }
        public GUIContent(Texture image) { this.image = image; }
        public static GUIContent none => new GUIContent();
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }

    [System.Serializable]
    public class RectOffset
    {
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    public class GUIStyle
    {
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();
        public GUIStyle() { }
        /// <summary>
        /// Only font, size, alignment, rich text and the normal state are copied. border and
        /// padding come out as fresh zero offsets rather than the other style's values, unlike
        /// Unity's copy constructor, which copies the whole style.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            font = other.font; fontSize = other.fontSize; alignment = other.alignment; richText = other.richText;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
        }

        public Font font { get; set; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public bool richText { get; set; } = true;
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public static GUIStyle none => new GUIStyle();

        // Text is not laid out by a font engine: the size is estimated from the font size (0.55 em per character, 1.2 em per line).
        public Vector2 CalcSize(GUIContent content)
        {
            float size = fontSize > 0 ? fontSize : 13f;
            string[] lines = (content?.text ?? "").Split('\n');
            int longest = 0;
            foreach (var l in lines) longest = Math.Max(longest, l.Length);
            return new Vector2((float)Math.Ceiling(longest * size * 0.55f), (float)Math.Ceiling(lines.Length * size * 1.2f));
        }
    }

    public sealed class GUISkin : Object
    {
        public Font font { get; set; }
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static GUISkin skin { get; set; } = new GUISkin();

        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, GUIContent content) { }
        public static bool Button(Rect position, string text) => false;
        public static void DrawTexture(Rect position, Texture image) { }

        // Calls OnGUI on the live, started behaviours once a frame (the frame loop calls this).
        internal static void RunOnGUI()
        {
            World.Broadcast("OnGUI", b => b.m_Started && b.m_Enabled);
            matrix = Matrix4x4.identity;
            color = Color.white;
        }
    }

    public static class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            var p = new Vector3(pivotPoint.x, pivotPoint.y, 0f);
            GUI.matrix = Matrix4x4.Translate(p) * Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, 0, angle), Vector3.one) * Matrix4x4.Translate(-p) * GUI.matrix;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
