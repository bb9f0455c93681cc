// Stand-in for TextMesh Pro (TMPro): text components holding their values, with a simple fixed-advance layout (0.55 em per character, 1.2 em per line) that fills textInfo (characters, words, lines, pages, vertex colours); nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196
    }
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }
    public enum TextRenderFlags { DontRender = 0, Render = 255 }
    [Flags] public enum TMP_VertexDataUpdateFlags { None = 0, Vertices = 1, Uv0 = 2, Uv2 = 4, Uv4 = 8, Colors32 = 16, All = 255 }
    public enum TextContainerAnchors { TopLeft = 0, Top = 1, TopRight = 2, Left = 3, Middle = 4, Right = 5, BottomLeft = 6, Bottom = 7, BottomRight = 8, Custom = 9 }

    public class TMP_FontAsset : ScriptableObject
    {
        public Material material { get; set; }
    }

    public struct Extents
    {
        public Vector2 min, max;
        public Extents(Vector2 min, Vector2 max) { this.min = min; this.max = max; }
    }

    public struct TMP_Vertex
    {
        public Vector3 position;
        public Vector2 uv;
        public Color32 color;
    }

    public struct TMP_CharacterInfo
    {
        public TMP_Vertex vertex_BL, vertex_TL, vertex_TR, vertex_BR;
        public char character;
        public int index, lineNumber, pageNumber, vertexIndex, materialReferenceIndex;
        public bool isVisible;
        public Vector3 bottomLeft, topLeft, topRight, bottomRight, origin;
        public float xAdvance, ascender, baseLine, descender, pointSize, scale;
        public Color32 color;
    }

    public struct TMP_LineInfo
    {
        public int characterCount, visibleCharacterCount, spaceCount, wordCount;
        public int firstCharacterIndex, firstVisibleCharacterIndex, lastCharacterIndex;
        public float length, lineHeight, ascender, baseline, descender, maxAdvance, width;
        public Extents lineExtents;
    }

    public struct TMP_WordInfo
    {
        public TMP_Text textComponent;
        public int firstCharacterIndex, lastCharacterIndex, characterCount;
        public string GetWord()
        {
            var sb = new StringBuilder();
            for (int i = firstCharacterIndex; i <= lastCharacterIndex; i++) sb.Append(textComponent.textInfo.characterInfo[i].character);
            return sb.ToString();
        }
    }

    public struct TMP_MeshInfo
    {
        public Mesh mesh;
        public int vertexCount;
        public Vector3[] vertices;
        public Color32[] colors32;
    }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount, spaceCount, wordCount, lineCount, pageCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_WordInfo[] wordInfo = new TMP_WordInfo[0];
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
        public TMP_MeshInfo[] meshInfo = { new TMP_MeshInfo { vertices = new Vector3[0], colors32 = new Color32[0] } };
        public TMP_TextInfo() { }
        public TMP_TextInfo(TMP_Text textComponent) { this.textComponent = textComponent; }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        TMP_TextInfo m_Info;
        string m_LaidOut;
        Rect m_LaidOutRect;
        float m_LaidOutSize;
        TextRendererProxy m_Renderer;

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public TMP_FontAsset font { get; set; }
        public virtual Material fontMaterial { get; set; } = new Material((Shader)null) { name = "TMP Material" };
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        /// <summary>
        /// Neither auto-sizing setting is read by the layout, so text is always laid out at
        /// fontSize. TextMesh Pro with enableAutoSizing shrinks the size towards fontSizeMin until
        /// the text fits.
        /// </summary>
        public bool enableAutoSizing { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping { get; set; } = true;
        /// <summary>
        /// Only Page changes the layout here, by splitting the lines into pages. Ellipsis, Truncate
        /// and Masking cut nothing, so every character stays in textInfo with its usual isVisible,
        /// unlike TextMesh Pro.
        /// </summary>
        public TextOverflowModes overflowMode { get; set; }
        public TextOverflowModes OverflowMode { get => overflowMode; set => overflowMode = value; }
        /// <summary>
        /// pageToDisplay and maxVisibleLines are never read. Characters on other pages or past the
        /// line limit stay visible in textInfo, whereas TextMesh Pro hides them.
        /// </summary>
        public int pageToDisplay { get; set; } = 1;
        public int maxVisibleLines { get; set; } = 99999;
        public bool richText { get; set; } = true;
        public Vector4 margin { get; set; }
        public float characterSpacing { get; set; }
        public float lineSpacing { get; set; }
        public bool isOverlay { get; set; }
        public TextRenderFlags renderMode { get; set; } = TextRenderFlags.Render;
        public float alpha { get => color.a; set { Color c = color; c.a = value; color = c; } }

        // The legacy Component.renderer: reports visibility of this text.
        public Renderer renderer { get { m_Renderer ??= new TextRendererProxy(this); m_Renderer.enabled = enabled; return m_Renderer; } }
        sealed class TextRendererProxy : Renderer
        {
            readonly TMP_Text m_Text;
            public TextRendererProxy(TMP_Text t) { m_Text = t; m_GameObject = t.gameObject; }
            public override Bounds bounds => m_Text.bounds;
        }

        /// <summary>
        /// This getter lays the text out again only when the text, the margin-reduced rect or
        /// fontSize changed. A change to alignment, wrapping, overflow mode or spacing alone leaves
        /// stale info. In TextMesh Pro the property returns the info from the last mesh generation,
        /// and ForceMeshUpdate refreshes it.
        /// </summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                Rect r = LayoutRect;
                if (m_Info == null || m_LaidOut != m_Text || m_LaidOutRect != r || m_LaidOutSize != fontSize) ForceMeshUpdate();
                return m_Info;
            }
        }

        public void SetText(string text) => this.text = text;
        public void SetText(string text, float arg0) => SetText(text, new[] { arg0 });
        public void SetText(string text, float arg0, float arg1) => SetText(text, new[] { arg0, arg1 });
        public void SetText(string text, float arg0, float arg1, float arg2) => SetText(text, new[] { arg0, arg1, arg2 });
        public void SetText(StringBuilder text) => this.text = text?.ToString();
        // TMP's format: {0} for a value, {0:2} for two decimals.
        void SetText(string format, float[] args)
        {
            this.text = Regex.Replace(format ?? "", @"\{(\d)(?::(\d))?\}", m =>
            {
                int i = m.Groups[1].Value[0] - '0';
                if (i >= args.Length) return m.Value;
                return m.Groups[2].Success ? args[i].ToString("F" + m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture) : args[i].ToString(System.Globalization.CultureInfo.InvariantCulture);
            });
        }

        /// <summary>
        /// Both overloads do nothing here. TextMesh Pro copies changed vertex positions and colours
        /// from meshInfo to the mesh, so edits made to meshInfo are never shown by this stub.
        /// </summary>
        public void UpdateVertexData() { }
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }

        public Bounds bounds
        {
            get
            {
                var info = textInfo;
                var vis = info.characterInfo.Take(info.characterCount).Where(c => c.isVisible).ToList();
                if (vis.Count == 0) return new Bounds(Vector3.zero, Vector3.zero);
                var b = new Bounds(vis[0].bottomLeft, Vector3.zero);
                foreach (var c in vis) { b.Encapsulate(c.bottomLeft); b.Encapsulate(c.topRight); }
                return b;
            }
        }

        /// <summary>
        /// Every character gets the same advance, e.g. 36 * 0.55 = 19.8 at the default size.
        /// TextMesh Pro takes each glyph's advance from the font asset.
        /// </summary>
        float Advance => fontSize * 0.55f + characterSpacing * fontSize * 0.01f;
        float LineHeight => fontSize * 1.2f + lineSpacing * fontSize * 0.01f;
        Rect LayoutRect
        {
            get
            {
                Rect r = rectTransform != null ? rectTransform.rect : new Rect(0, 0, 0, 0);
                return new Rect(r.x + margin.x, r.y + margin.w, r.width - margin.x - margin.z, r.height - margin.y - margin.w);
            }
        }

        public Vector2 GetPreferredValues() => GetPreferredValues(m_Text, 0f, 0f);
        public Vector2 GetPreferredValues(string text) => GetPreferredValues(text, 0f, 0f);
        public Vector2 GetPreferredValues(float width, float height) => GetPreferredValues(m_Text, width, height);
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            string plain = Plain(text);
            var lines = Wrap(plain, width > 0f && enableWordWrapping ? width : float.PositiveInfinity);
            float w = lines.Count == 0 ? 0f : lines.Max(l => Trailing(plain, l) * Advance);
            return new Vector2(w, Math.Max(1, lines.Count) * LineHeight);
        }
        public float preferredWidth => GetPreferredValues().x;
        public float preferredHeight => GetPreferredValues(LayoutRect.width, 0f).y;

        string Plain(string s) => richText ? Regex.Replace(s ?? "", @"<[/#]?[a-zA-Z0-9=""'#.%\-+ ]*>", "") : s ?? "";
        static int Trailing(string s, (int start, int end) line)
        {
            int end = line.end;
            while (end > line.start && char.IsWhiteSpace(s[end - 1])) end--;
            return end - line.start;
        }

        // Splits into lines [start, end) at newlines and, within maxWidth, before words that do not fit.
        List<(int start, int end)> Wrap(string s, float maxWidth)
        {
            var lines = new List<(int, int)>();
            int start = 0, lastBreak = -1;
            float adv = Advance;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\n') { lines.Add((start, i + 1)); start = i + 1; lastBreak = -1; continue; }
                if (char.IsWhiteSpace(s[i])) { lastBreak = i + 1; continue; }
                if ((i - start + 1) * adv > maxWidth + 0.001f && i > start)
                {
                    int cut = lastBreak > start ? lastBreak : i;
                    lines.Add((start, cut));
                    start = cut;
                    lastBreak = -1;
                }
            }
            if (start < s.Length || lines.Count == 0 || s.EndsWith("\n")) lines.Add((start, s.Length));
            return lines;
        }

        // Lays the text out and fills textInfo.
        public void ForceMeshUpdate() => ForceMeshUpdate(false);
        /// <summary>
        /// ignoreActiveState is not read, so layout runs whether or not the object is active.
        /// TextMesh Pro skips an inactive object unless the flag is set.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState)
        {
            string plain = Plain(m_Text);
            Rect r = LayoutRect;
            m_LaidOut = m_Text; m_LaidOutRect = r; m_LaidOutSize = fontSize;
            float adv = Advance, lh = LineHeight, asc = fontSize * 0.8f, desc = -fontSize * 0.2f;
            var lines = Wrap(plain, enableWordWrapping && r.width > 0f ? r.width : float.PositiveInfinity);
            int linesPerPage = overflowMode == TextOverflowModes.Page && r.height > 0f ? Math.Max(1, (int)(r.height / lh)) : int.MaxValue;
            int align = (int)alignment;
            var info = new TMP_TextInfo(this)
            {
                characterCount = plain.Length,
                characterInfo = new TMP_CharacterInfo[plain.Length],
                lineCount = lines.Count,
                lineInfo = new TMP_LineInfo[lines.Count],
                pageCount = lines.Count == 0 ? 1 : (lines.Count - 1) / Math.Min(linesPerPage, lines.Count) + 1,
            };
            int visible = 0;
            for (int li = 0; li < lines.Count; li++)
            {
                var (start, end) = lines[li];
                int page = li / linesPerPage, lineOnPage = li % linesPerPage;
                int pageLines = Math.Min(linesPerPage, lines.Count - page * Math.Min(linesPerPage, lines.Count));
                float width = Trailing(plain, lines[li]) * adv;
                // Only bit 2 (centre) and bit 4 (right) are tested. The Justified options (bit 8)
                // therefore lay out as left-aligned lines, without the spread across the width
                // that TextMesh Pro gives them.
                float x0 = (align & 2) != 0 ? r.center.x - width / 2f : (align & 4) != 0 ? r.xMax - width : r.xMin;
                float total = pageLines * lh;
                // Only top (256) and bottom (1024) are tested. Baseline, Midline and Capline
                // (2048, 4096, 8192) fall to centring the block like Middle, whereas TextMesh Pro
                // places them by the text's baseline, midline or cap line.
                float top = (align & 256) != 0 ? r.yMax : (align & 1024) != 0 ? r.yMin + total : r.center.y + total / 2f;
                float baseline = top - asc - lineOnPage * lh;
                for (int i = start; i < end; i++)
                {
                    char c = plain[i];
                    float x = x0 + (i - start) * adv;
                    bool vis = !char.IsWhiteSpace(c);
                    info.characterInfo[i] = new TMP_CharacterInfo
                    {
                        character = c, index = i, lineNumber = li, pageNumber = page, isVisible = vis,
                        vertexIndex = vis ? visible * 4 : 0, materialReferenceIndex = 0, color = color, pointSize = fontSize, scale = 1f,
                        origin = new Vector3(x, baseline), xAdvance = x + adv, ascender = baseline + asc, baseLine = baseline, descender = baseline + desc,
                        bottomLeft = new Vector3(x, baseline + desc), topLeft = new Vector3(x, baseline + asc),
                        topRight = new Vector3(x + adv, baseline + asc), bottomRight = new Vector3(x + adv, baseline + desc),
                    };
                    ref var ci = ref info.characterInfo[i];
                    ci.vertex_BL = new TMP_Vertex { position = ci.bottomLeft, color = color };
                    ci.vertex_TL = new TMP_Vertex { position = ci.topLeft, color = color };
                    ci.vertex_TR = new TMP_Vertex { position = ci.topRight, color = color };
                    ci.vertex_BR = new TMP_Vertex { position = ci.bottomRight, color = color };
                    if (vis) visible++;
                    if (c == ' ') info.spaceCount++;
                }
                var chars = Enumerable.Range(start, end - start).ToList();
                var vischars = chars.Where(i => info.characterInfo[i].isVisible).ToList();
                info.lineInfo[li] = new TMP_LineInfo
                {
                    characterCount = end - start, visibleCharacterCount = vischars.Count, spaceCount = chars.Count(i => plain[i] == ' '),
                    firstCharacterIndex = start, lastCharacterIndex = Math.Max(start, end - 1),
                    length = width, width = r.width, lineHeight = lh, ascender = baseline + asc, baseline = baseline, descender = baseline + desc, maxAdvance = width,
                    lineExtents = new Extents(new Vector2(x0, baseline + desc), new Vector2(x0 + width, baseline + asc)),
                };
            }
            var words = new List<TMP_WordInfo>();
            for (int i = 0; i < plain.Length; i++)
            {
                if (!IsWordChar(plain[i])) continue;
                int s = i;
                while (i + 1 < plain.Length && (IsWordChar(plain[i + 1]) || plain[i + 1] == '\'' && i + 2 < plain.Length && IsWordChar(plain[i + 2]))) i++;
                words.Add(new TMP_WordInfo { textComponent = this, firstCharacterIndex = s, lastCharacterIndex = i, characterCount = i - s + 1 });
            }
            info.wordInfo = words.ToArray();
            info.wordCount = words.Count;
            var colors = Enumerable.Repeat((Color32)color, visible * 4).ToArray();
            var verts = new Vector3[visible * 4];
            foreach (var ci in info.characterInfo.Where(c => c.isVisible))
            {
                verts[ci.vertexIndex] = ci.bottomLeft; verts[ci.vertexIndex + 1] = ci.topLeft; verts[ci.vertexIndex + 2] = ci.topRight; verts[ci.vertexIndex + 3] = ci.bottomRight;
            }
            info.meshInfo = new[] { new TMP_MeshInfo { vertexCount = visible * 4, vertices = verts, colors32 = colors, mesh = new Mesh { vertices = verts } } };
            for (int li = 0; li < info.lineCount; li++)
            {
                var l = info.lineInfo[li];
                l.wordCount = words.Count(w => w.firstCharacterIndex >= l.firstCharacterIndex && w.firstCharacterIndex <= l.lastCharacterIndex);
                info.lineInfo[li] = l;
            }
            m_Info = info;
        }

        static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '-' || c == '\u00AD';
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class TextContainer : UIBehaviour
    {
        public TextContainerAnchors anchorPosition { get; set; } = TextContainerAnchors.Middle;
        public float width { get; set; } = 20f;
        public float height { get; set; } = 5f;
        public Rect rect => new Rect(-width / 2f, -height / 2f, width, height);
    }

    public static class TMP_TextUtilities
    {
        static Vector3 ToLocal(TMP_Text text, Vector3 screenPosition, Camera camera)
        {
            Vector3 world = camera != null ? camera.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, text.transform.position.z - camera.transform.position.z)) : screenPosition;
            return text.transform.InverseTransformPoint(world);
        }

        // Index of the word nearest to the screen position (-1 if the text has no words).
        public static int FindNearestWord(TMP_Text text, Vector3 position, Camera camera)
        {
            var info = text.textInfo;
            Vector3 p = ToLocal(text, position, camera);
            int best = -1;
            float bestDist = float.PositiveInfinity;
            for (int w = 0; w < info.wordCount; w++)
            {
                var word = info.wordInfo[w];
                for (int i = word.firstCharacterIndex; i <= word.lastCharacterIndex; i++)
                {
                    var c = info.characterInfo[i];
                    float dx = Math.Max(Math.Max(c.bottomLeft.x - p.x, p.x - c.topRight.x), 0f);
                    float dy = Math.Max(Math.Max(c.bottomLeft.y - p.y, p.y - c.topRight.y), 0f);
                    float d = dx * dx + dy * dy;
                    if (d < bestDist) { bestDist = d; best = w; }
                }
            }
            return best;
        }
    }
}
