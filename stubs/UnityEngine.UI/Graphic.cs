// Stand-in for UnityEngine.UI's graphics (Graphic, MaskableGraphic, Image, RawImage, Text, Mask) and GraphicRaycaster (screen-point hit tests on RectTransforms); nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        [SerializeField] Material m_Material;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        static Material s_DefaultGraphicMaterial;
        public static Material defaultGraphicMaterial => s_DefaultGraphicMaterial ??= new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
        public virtual Material defaultMaterial => defaultGraphicMaterial;
        // Unity gives the default material while none is set.
        public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set => m_Material = value; }
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();
        /// <summary>
        /// Here this is the sibling index among the parent's children; Unity's depth is the canvas
        /// renderer's absolute draw depth, -1 when not drawn.
        /// </summary>
        public int depth => transform.GetSiblingIndex();

        public virtual void SetNativeSize() { }
        /// <summary>
        /// Sets the alpha at once, ignoring duration and ignoreTimeScale, where Unity fades over
        /// the duration.
        /// </summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer?.SetAlpha(alpha);
        /// <summary>
        /// Always true here, where Unity checks raycast filters and CanvasGroups on the graphic and
        /// its parents; RaycastAll makes those checks itself.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) => true;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Type type { get; set; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public bool preserveAspect { get; set; }
        public override Texture mainTexture => sprite?.texture;
        public override void SetNativeSize()
        {
            Sprite s = sprite;
            // Uses the sprite rect's pixel size whatever the type; Unity scales it by pixels per
            // unit and does this only for Simple and Filled images.
            if (s != null && rectTransform != null) rectTransform.sizeDelta = s.rect.size;
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public override Texture mainTexture => texture;
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        // Estimated from the font size (no font engine): 0.55 em per character, 1.2 em per line.
        public float preferredWidth => (text.Split('\n').Max(l => l.Length)) * fontSize * 0.55f;
        public float preferredHeight => text.Split('\n').Length * fontSize * 1.2f;
    }

    public class Mask : UIBehaviour
    {
        public Graphic graphic => GetComponent<Graphic>();
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
        // The raycast-target graphics under a screen point on live screen-space canvases, topmost first
        // (higher canvas sorting order first, then later in the hierarchy first).
        internal static List<Graphic> RaycastAll(Vector2 screenPoint)
        {
            var hits = new List<(int order, int index, Graphic g)>();
            int index = 0;
            foreach (var raycaster in Object.FindObjectsOfType<GraphicRaycaster>())
            {
                if (!raycaster.isActiveAndEnabled) continue;
                var canvas = raycaster.GetComponent<Canvas>();
                if (canvas == null || !canvas.enabled) continue;
                Camera cam = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
                foreach (var g in raycaster.GetComponentsInChildren<Graphic>())
                {
                    index++;
                    if (!g.raycastTarget || !g.isActiveAndEnabled || g.rectTransform == null) continue;
                    if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, screenPoint, cam)) continue;
                    if (!g.Raycast(screenPoint, cam)) continue;
                    if (g.GetComponentsInParent<CanvasGroup>().Any(cg => !cg.blocksRaycasts)) continue;
                    var filters = g.GetComponents<Component>().OfType<ICanvasRaycastFilter>();
                    if (filters.Any(f => !f.IsRaycastLocationValid(screenPoint, cam))) continue;
                    hits.Add((canvas.sortingOrder, index, g));
                }
            }
            return hits.OrderByDescending(h => h.order).ThenByDescending(h => h.index).Select(h => h.g).ToList();
        }
    }
}
