/*
 * Shows a card's title, description and picture in a panel placed beside an inventory slot, then
 * shifts the panel back inside the rendering camera's view if it would stick out. On desktop the
 * panel is anchored by its right-middle pivot and ignores raycasts. On mobile it sits above the
 * slot and closes when clicked. Passing a null target or item hides it.
 */
namespace QuateVia
{
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class TooltipPanel : MonoBehaviour, IPointerClickHandler
    {
        public TMPro.TextMeshProUGUI title;
        public TMPro.TextMeshProUGUI description;
        public Image picture;
        public Camera renderingCamera;

        private RectTransform _transform;

        /// <summary>
        /// Shared scratch buffer for GetWorldCorners, reused by every panel and call.
        /// </summary>
        private static Vector3[] corners = new Vector3[4];

        private void Start()
        {
            if (_transform == null)
            {
                _transform = GetComponent<RectTransform>();
            }
            if (!Game.IsMobile) {
                // Right-middle pivot lets the desktop placement put the panel's right edge next to
                // the slot.
                _transform.pivot = new Vector2(1f, 0.5f);
                GetComponent<CanvasGroup>().blocksRaycasts = false;
            }

            // A research setting can hide the description text entirely.
            if (QuateVia.game.GameSettings.researchSettings.hideItemDescription)
                description.enabled = false;
        }

        public void ShowItemTooltip(RectTransform tr, InventoryItem item)
        {
            if (tr == null || item == null)
            {
                gameObject.SetActive(false);
                return;
            }

            title.text = item.Card.TranslatedTitle;
            description.text = item.Card.TranslatedDescription;
            picture.sprite = item.Card.picture;

            if (_transform == null)
            {
                _transform = GetComponent<RectTransform>();
            }

            tr.GetWorldCorners(corners);
            // The slot's height is read before the buffer is overwritten by the panel's own
            // corners, and it sets both offsets. Mobile raises the panel by one slot height.
            // Desktop moves it left by half a height.
            float height = corners[2].y - corners[0].y;
            _transform.position = new Vector3(
                tr.position.x + (Game.IsMobile ? 0 : -height * 0.5f),
                tr.position.y + (Game.IsMobile ? height : 0),
                _transform.position.z);

            if (renderingCamera != null)
            {
                // Visible half-extents of an orthographic camera. The clamp compares against ±hx
                // and ±hy, which treats the view as centred on world x and y of zero.
                float hy = renderingCamera.orthographicSize, hx = renderingCamera.aspect * hy;

                //corners[0] = bottom left
                //corners[2] = top right
                _transform.GetWorldCorners(corners);

                float left = corners[0].x, right = corners[2].x;
                float bottom = corners[0].y, top = corners[2].y;
                float xCorrect = 0;
                float yCorrect = 0;
                if (left < -hx)
                    xCorrect = -hx - left;
                else if (right > hx)
                    xCorrect = hx - right;

                if (bottom < -hy)
                {
                    yCorrect = -hy - bottom;
                }
                else if (top > hy)
                {
                    // Overflowing the top moves the panel down by the overflow plus one slot
                    // height. For example, hy = 5, top = 5.5 and height = 1 give yCorrect = -1.5.
                    yCorrect = hy - top;
                    yCorrect -= height;
                }

                _transform.position = _transform.position + new Vector3(xCorrect, yCorrect, 0);
            }

            gameObject.SetActive(true);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            gameObject.SetActive(false);
        }
    }
}
