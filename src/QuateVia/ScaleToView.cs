/*
 * Resizes this object every physics step to cover the full view of targetCamera at the object's
 * own depth. In MESH mode it scales the transform so the shared mesh's bounds match the visible
 * width and height. In COLLIDER2D mode it sets a BoxCollider2D's size to an orthographic camera's
 * view. The needed component is looked up lazily on first use, and nothing happens while no camera
 * is set.
 */
using System;
using UnityEngine;

namespace QuateVia
{
    public class ScaleToView : MonoBehaviour
    {
        public Camera targetCamera;
        public ScaleTargetType targetType;

        private Mesh m_mesh;
        private BoxCollider2D m_collider2d;

        public enum ScaleTargetType
        {
            MESH,
            COLLIDER2D
        }

        private void Awake()
        {
        }

        private void FixedUpdate()
        {
            if (targetCamera != null)
            {
                // Depth from camera to object, so the viewport corners are projected onto the
                // plane the object sits on.
                var distance = transform.position.z - targetCamera.transform.position.z;

                var bottomLeft = targetCamera.ViewportToWorldPoint(new Vector3(0.0f, 0.0f, distance));
                var topRight = targetCamera.ViewportToWorldPoint(new Vector3(1.0f, 1.0f, distance));

                switch (targetType)
                {
                    case ScaleTargetType.MESH:
                        {
                            if (m_mesh == null)
                            {
                                m_mesh = GetComponent<MeshFilter>().sharedMesh;
                            }

                            var viewBounds = m_mesh.bounds;
                            // Scale is visible extent divided by mesh extent. A view 20 units wide
                            // over a mesh 10 units wide gives scaleX = 2. Z scale is forced to 1.
                            var scaleX = (topRight.x - bottomLeft.x) / viewBounds.size.x;
                            var scaleY = (topRight.y - bottomLeft.y) / viewBounds.size.y;
                            transform.localScale = new Vector3(scaleX, scaleY, 1);
                            break;
                        }

                    case ScaleTargetType.COLLIDER2D:
                        {
                            if (m_collider2d == null)
                            {
                                m_collider2d = GetComponent<BoxCollider2D>();
                            }

                            if (targetCamera.orthographic)
                            {
                                // Full orthographic view size: height is twice orthographicSize,
                                // and width is the height times aspect. For example, size 5 with
                                // aspect 1.6 gives 16 x 10.
                                var size = new Vector2(targetCamera.orthographicSize * 2.0f * targetCamera.aspect, targetCamera.orthographicSize * 2.0f);
                                m_collider2d.size = size;
                            }
                            else
                            {
                                UnityEngine.Debug.LogWarning("Not implemented...");
                            }
                        }
                        break;

                    default:
                        // Reached only for enum values outside the two listed modes.
                        throw new NotImplementedException();
                }
            }
        }
    }
}
