using UnityEngine;

namespace QuateVia
{
    /// <summary>
    /// Shrinks the TextMesh characterSize until the rendered bounds fit inside textAreaSize, scaled
    /// by the object's lossyScale.
    /// </summary>
    [RequireComponent(typeof(TextMesh))]
    public class OneLineTextScaler : MonoBehaviour
    {
        public float scaleFactor = 0.98f;                // we'll attempt to scale the mesh down by this factor per-iteration
        public Vector2 textAreaSize = Vector2.one; // the area we need to fit inside

        private TextMesh m_textMesh;
        private Vector2 lastBounds = new Vector2();

        private Transform _transform;
        private Renderer tr;
        private float initialCharSize;

        private Vector2 lastTextArea = new Vector2();

        private void OnDrawGizmos()
        {
            var textArea = GetArea();
            UnityEngine.Gizmos.color = Color.green;
            UnityEngine.Gizmos.DrawWireCube(transform.position, new Vector3(textArea.x, textArea.y, 0));

            if (m_textMesh != null)
            {
                // tr is assigned in Awake together with m_textMesh, so checking m_textMesh also
                // covers it.
                var bounds = tr.bounds;
                UnityEngine.Gizmos.color = Color.yellow;
                UnityEngine.Gizmos.DrawWireCube(bounds.center, bounds.size);
            }
        }

        private Vector2 GetArea()
        {
            // Gizmos can be drawn in the editor before Awake has run, so the transform is cached
            // lazily here.
            if (!_transform)
            {
                _transform = transform;
            }

            var textArea = textAreaSize;
            var scale = _transform.lossyScale;

            textArea.x *= scale.x;
            textArea.y *= scale.y;

            return textArea;
        }

        private void Awake()
        {
            m_textMesh = GetComponent<TextMesh>();
            _transform = transform;
            tr = m_textMesh.GetComponent<Renderer>();
            initialCharSize = m_textMesh.characterSize;
        }

        /// <summary>
        /// Fit a text into a specified area as best it can.
        /// 
        /// Will scale a mesh down in fixed increments, testing bounds against
        /// a target area on each iteration. Will stop scaling once the target
        /// area fits, or the text is empty.
        /// </summary>
        public void ScaleToFit()
        {
            // Every fit starts again from the initial size, so shorter text can grow back.
            m_textMesh.characterSize = initialCharSize;

            var textArea = GetArea();

            int iteration = 0;

            Vector2 bounds = tr.bounds.size;
            lastBounds = bounds;

            if (bounds.x > textArea.x || bounds.y > textArea.y)
            {
                // determine how much we need to scale the font down by in order to make the text
                // smaller than the text area
                float area = ((textArea.sqrMagnitude) / (bounds.sqrMagnitude));

                // since fontSize is discrete, we want to scale down the characterSize instead 
                // (same thing but we can scale it by arbitrary amounts)
                float newSize = ((initialCharSize / m_textMesh.fontSize) * Mathf.Pow(area * area * area, 0.2f));

                // the characterSize will snap to fontSize if it is smaller, so set our characterSize
                // to the minimum to ensure that we get the size we want
                m_textMesh.characterSize = Mathf.Min(initialCharSize, newSize * m_textMesh.fontSize);

                // The first guess works out to initialCharSize * area^0.6. For example, text whose
                // diagonal is twice the area's gives area 0.25 and about 0.44 of the initial size.
                // The factor is capped at 0.99 so each pass shrinks by at least 1%.
                float factor = Mathf.Min(scaleFactor, 0.99f);

                // At most 100 passes. At a factor of 0.98 the loop can reach about 0.13 of the
                // guessed size. Bounds are read again each pass on the assumption that the
                // renderer follows characterSize.
                while (iteration++ < 100)
                {
                    bounds = tr.bounds.size;
                    lastBounds = bounds;

                    if (bounds.x <= textArea.x && bounds.y <= textArea.y)
                    {
                        break;
                    }

                    float newCharacterSize = m_textMesh.characterSize * factor;
                    if (newCharacterSize <= 0)
                    {
                        break;
                    }

                    m_textMesh.characterSize = newCharacterSize;
                }
            }

            // Stores the unscaled area, because LateUpdate compares against the unscaled value. A
            // change in lossyScale alone does not trigger a refit.
            lastTextArea = textAreaSize;
        }

        private void LateUpdate()
        {
            var textArea = textAreaSize;
            Vector2 bounds = tr.bounds.size;
            float areaDeltaX = textArea.x - lastTextArea.x;
            float areaDeltaY = textArea.y - lastTextArea.y;
            float boundsDeltaX = bounds.x - lastBounds.x;
            float boundsDeltaY = bounds.y - lastBounds.y;
            // Refits when the area or the rendered bounds move more than 0.01 on either axis
            // (0.0001 squared). ScaleToFit updates lastBounds, so a successful fit does not
            // retrigger.
            if (areaDeltaX * areaDeltaX > 0.0001f ||
                areaDeltaY * areaDeltaY > 0.0001f ||
                boundsDeltaX * boundsDeltaX > 0.0001f ||
                boundsDeltaY * boundsDeltaY > 0.0001f)
                ScaleToFit();
        }
    }
}
