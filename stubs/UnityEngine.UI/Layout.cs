// Stand-in for UnityEngine.UI's layout components (layout groups, LayoutElement, ContentSizeFitter, LayoutRebuilder): they hold their settings; layout is not computed. CanvasScaler computes the canvas scale factor as Unity does.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour { }

    public static class LayoutRebuilder
    {
        // Layout is not computed by the stand-in.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    [RequireComponent(typeof(Canvas)), ExecuteInEditMode, DisallowMultipleComponent]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        public enum Unit { Centimeters = 0, Millimeters = 1, Inches = 2, Points = 3, Picas = 4 }

        [SerializeField] protected ScaleMode m_UiScaleMode;
        [SerializeField] protected float m_ScaleFactor = 1f;
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] protected ScreenMatchMode m_ScreenMatchMode;
        [SerializeField] protected float m_MatchWidthOrHeight;
        [SerializeField] protected Unit m_PhysicalUnit = Unit.Points;
        [SerializeField] protected float m_FallbackScreenDPI = 96f;
        [SerializeField] protected float m_DefaultSpriteDPI = 96f;
        Canvas m_Canvas;

        protected CanvasScaler() { }

        protected override void OnEnable() { m_Canvas = GetComponent<Canvas>(); Handle(); }
        protected override void OnDisable() { SetScaleFactor(1f); }
        protected virtual void Update() => Handle();

        protected virtual void Handle()
        {
            // A world-space canvas is left as it is here; Unity gives it a dynamic pixels-per-unit
            // instead.
            if (m_Canvas == null || !m_Canvas.isRootCanvas || m_Canvas.renderMode == RenderMode.WorldSpace) return;
            switch (m_UiScaleMode)
            {
                case ScaleMode.ConstantPixelSize: HandleConstantPixelSize(); break;
                case ScaleMode.ScaleWithScreenSize: HandleScaleWithScreenSize(); break;
                case ScaleMode.ConstantPhysicalSize: HandleConstantPhysicalSize(); break;
            }
        }

        protected virtual void HandleConstantPixelSize() => SetScaleFactor(m_ScaleFactor);

        protected virtual void HandleScaleWithScreenSize()
        {
            var screen = new Vector2(Screen.width, Screen.height);
            float s;
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.Expand: s = Math.Min(screen.x / m_ReferenceResolution.x, screen.y / m_ReferenceResolution.y); break;
                case ScreenMatchMode.Shrink: s = Math.Max(screen.x / m_ReferenceResolution.x, screen.y / m_ReferenceResolution.y); break;
                default:
                    float lw = (float)Math.Log(screen.x / m_ReferenceResolution.x, 2), lh = (float)Math.Log(screen.y / m_ReferenceResolution.y, 2);
                    s = (float)Math.Pow(2, Mathf.Lerp(lw, lh, m_MatchWidthOrHeight));
                    break;
            }
            SetScaleFactor(s);
        }

        protected virtual void HandleConstantPhysicalSize()
        {
            float dpi = Screen.dpi > 0 ? Screen.dpi : m_FallbackScreenDPI;
            float target = m_PhysicalUnit switch { Unit.Centimeters => 2.54f, Unit.Millimeters => 25.4f, Unit.Inches => 1f, Unit.Points => 72f, _ => 6f };
            SetScaleFactor(dpi / target);
        }

        protected void SetScaleFactor(float factor)
        {
            // Only the scale factor is set; Unity also sets the canvas' reference pixels per unit,
            // which for a constant physical size depends on m_DefaultSpriteDPI.
            if (m_Canvas != null && m_Canvas.scaleFactor != factor) m_Canvas.scaleFactor = factor;
        }
    }
}
