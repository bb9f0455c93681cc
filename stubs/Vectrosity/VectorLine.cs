// Stand-in for Vectrosity (VectorLine, VectorManager and their enums): a line keeps its points and settings and has its line object on the vector canvas; Draw works out the points drawn; width, texture, line type and joins are not rendered.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous, Discrete }
    public enum Joins { Fill, Weld, None }
    public enum Visibility { Dynamic }
    public enum Brightness { Off }

    public class VectorLine
    {
        static Canvas s_Canvas;
        static Camera s_Camera3D;

        readonly List<Vector3> m_Points = new List<Vector3>();
        readonly GameObject m_Go;
        internal Vector3[] drawnPoints = new Vector3[0];
        internal Transform drawTransform;

        public VectorLine(string name, List<Vector3> points, float width) : this(name, points, null, width, LineType.Discrete, Joins.None) { }
        public VectorLine(string name, List<Vector2> points, Texture texture, float width, LineType lineType, Joins joins)
            : this(name, points.ConvertAll(p => (Vector3)p), texture, width, lineType, joins) { }
        public VectorLine(string name, List<Vector3> points, Texture texture, float width, LineType lineType, Joins joins)
        {
            m_Points.AddRange(points);
            m_Go = new GameObject(name);
            m_Go.AddComponent<RectTransform>();
            m_Go.transform.SetParent(canvas.transform, false);
        }

        // The canvas that holds the lines (made on first use).
        public static Canvas canvas
        {
            get
            {
                if (s_Canvas == null)
                {
                    var go = new GameObject("VectorCanvas");
                    s_Canvas = go.AddComponent<Canvas>();
                    Object.DontDestroyOnLoad(go);
                }
                return s_Canvas;
            }
        }

        public static void SetCanvasCamera(Camera cam)
        {
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = cam;
        }

        public static void SetCamera3D(Camera camera) => s_Camera3D = camera;

        public Color color { get; set; } = Color.white;
        public bool continuousTexture { get; set; } = true;
        public Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public Material material { get; set; }
        public int layer { get => m_Go.layer; set => m_Go.layer = value; }
        public RectTransform rectTransform => m_Go.transform as RectTransform;

        // Transforms the points by the line's matrix (and the transform it follows) into the points drawn.
        public void Draw()
        {
            Matrix4x4 m = matrix;
            drawnPoints = m_Points.ConvertAll(p =>
            {
                var q = new Vector3(m.m00 * p.x + m.m01 * p.y + m.m02 * p.z + m.m03, m.m10 * p.x + m.m11 * p.y + m.m12 * p.z + m.m13, m.m20 * p.x + m.m21 * p.y + m.m22 * p.z + m.m23);
                return drawTransform != null ? drawTransform.TransformPoint(q) : q;
            }).ToArray();
        }
    }

    public static class VectorManager
    {
        public static bool useDraw3D;

        // The line follows the object: it is drawn in the object's space and goes when the object is destroyed.
        public static void ObjectSetup(GameObject go, VectorLine line, Visibility visibility, Brightness brightness)
        {
            line.drawTransform = go.transform;
            line.rectTransform.SetParent(go.transform, false);
            line.Draw();
        }
    }
}
