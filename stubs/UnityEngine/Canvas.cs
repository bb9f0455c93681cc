// Stand-in for UnityEngine's Canvas, CanvasGroup and CanvasRenderer: hold their settings; a screen-space canvas is laid over the screen.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        RenderMode m_RenderMode;
        float m_ScaleFactor = 1f;

        public RenderMode renderMode { get => m_RenderMode; set { m_RenderMode = value; Place(); } }
        public float scaleFactor { get => m_ScaleFactor; set { m_ScaleFactor = value > 0f ? value : 1f; Place(); } }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public bool pixelPerfect { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        /// <summary>
        /// The name and the ID are separate here, so setting one leaves the other unchanged,
        /// whereas in Unity both name the same sorting layer.
        /// </summary>
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;

        // Layout is not rebuilt, so there is nothing to bring up to date.
        public static void ForceUpdateCanvases() { }

        // An overlay canvas spans the screen in pixels, its centre at the screen's centre.
        internal override void Added() => Place();
        void Place()
        {
            if (m_RenderMode != RenderMode.ScreenSpaceOverlay || transform == null || transform.parent != null) return;
            transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            transform.localScale = new Vector3(m_ScaleFactor, m_ScaleFactor, m_ScaleFactor);
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        Color m_Color = Color.white;
        float m_Alpha = 1f;
        public Color GetColor() => m_Color;
        public void SetColor(Color color) => m_Color = color;
        public float GetAlpha() => m_Alpha;
        public void SetAlpha(float alpha) => m_Alpha = alpha;
        /// <summary>
        /// Does nothing in this stub, whereas Unity clears the renderer's geometry.
        /// </summary>
        public void Clear() { }
    }
}
