// Stand-in for UnityEngine's RectTransform and RectTransformUtility: anchors, pivot, size and the resulting rect.
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100f, 100f), m_Pivot = new Vector2(0.5f, 0.5f);
        [NonSerialized] Vector2? m_NotifiedSize;    // the size last told to OnRectTransformDimensionsChange

        internal RectTransform() { }

        // The parent's rect; a root canvas (screen space) covers the screen.
        Rect ParentRect
        {
            get
            {
                if (m_Parent is RectTransform p) return p.rect;
                var canvas = m_GameObject?.GetComponent<Canvas>();
                if (canvas != null && canvas.renderMode != RenderMode.WorldSpace)
                {
                    float s = canvas.scaleFactor > 0f ? canvas.scaleFactor : 1f;
                    return new Rect(-Screen.width / s / 2f, -Screen.height / s / 2f, Screen.width / s, Screen.height / s);
                }
                return new Rect(0, 0, 0, 0);
            }
        }

        Vector2 Size
        {
            get
            {
                if (m_Parent == null && m_GameObject?.GetComponent<Canvas>() is Canvas c && c.renderMode != RenderMode.WorldSpace) return ParentRect.size;
                return Vector2.Scale(ParentRect.size, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
            }
        }

        Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 a = m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot);
                return pr.position + Vector2.Scale(pr.size, a);
            }
        }

        public Rect rect { get { Vector2 s = Size; return new Rect(-m_Pivot.x * s.x, -m_Pivot.y * s.y, s.x, s.y); } }

        public Vector2 anchorMin { get => m_AnchorMin; set => Keep(() => m_AnchorMin = value); }
        public Vector2 anchorMax { get => m_AnchorMax; set => Keep(() => m_AnchorMax = value); }
        public Vector2 pivot { get => m_Pivot; set => Keep(() => m_Pivot = value); }
        public Vector2 sizeDelta { get => m_SizeDelta; set { m_SizeDelta = value; DimensionsChanged(); } }

        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorReference;
            set { Vector2 p = AnchorReference + value; localPosition = new Vector3(p.x, p.y, localPosition.z); }
        }
        public Vector3 anchoredPosition3D
        {
            get { Vector2 a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
            set { anchoredPosition = value; localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                Vector2 d = value - offsetMin;
                Vector2 ap = anchoredPosition;
                m_SizeDelta -= d;
                anchoredPosition = ap + Vector2.Scale(d, Vector2.one - m_Pivot);
                DimensionsChanged();
            }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                Vector2 d = value - offsetMax;
                Vector2 ap = anchoredPosition;
                m_SizeDelta += d;
                anchoredPosition = ap + Vector2.Scale(d, m_Pivot);
                DimensionsChanged();
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 sd = m_SizeDelta;
            sd[i] = size - ParentRect.size[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
            sizeDelta = sd;
        }

        public void GetLocalCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin);
            corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax);
            corners[3] = new Vector3(r.xMax, r.yMin);
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }

        // Changing anchors or pivot keeps the anchored position, as Unity's inspector-less API does.
        void Keep(Action change)
        {
            Vector2 ap = anchoredPosition;
            change();
            anchoredPosition = ap;
            DimensionsChanged();
        }

        internal override void OnParentChanged() => DimensionsChanged();

        // Unity tells the components only when the size has really changed.
        void DimensionsChanged()
        {
            if (m_GameObject == null || !m_GameObject.IsLive || m_NotifiedSize == Size) return;
            m_NotifiedSize = Size;
            foreach (var mb in m_GameObject.GetComponents<MonoBehaviour>())
                if (mb.m_Awoken && mb.isActiveAndEnabled) World.Call(mb, "OnRectTransformDimensionsChange");
        }
    }

    public static class RectTransformUtility
    {
        static Vector3 ScreenToWorld(Camera cam, Vector2 screenPoint, float z) =>
            cam == null ? new Vector3(screenPoint.x, screenPoint.y, z) : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, cam.transform.InverseTransformPoint(new Vector3(0, 0, z)).z));

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world = ScreenToWorld(cam, screenPoint, rect.position.z);
            localPoint = rect.InverseTransformPoint(world);
            // This stub always returns true, even with a camera; Unity returns false when the ray
            // through the screen point misses the rectangle's plane.
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local);
            return rect.rect.Contains(local);
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
    }
}
