using UnityEngine;
using UnityEngine.UI;

/**
 * Adds an extra detail sprite to a card icon.
 * The details will be displayed on top of the card icon.
 */
[RequireComponent(typeof(Card))]
public class CardIconDetail : MonoBehaviour
{

    public Sprite detailSprite;
    public Color detailSpriteColor = Color.white;

    /**
     * Creates a detail sprite object under the given game object and
     * gives it the relevant sprite.
     */
    public static void ApplyDetailSprite(SpriteRenderer cardSprite, GameObject card)
    {

        // Cleanup any possible earlier details (important in editor so
        // that the details do not remain there forever)
        var earlierDetail = cardSprite.transform.FindChild("Detail Sprite");
        if (earlierDetail)
        {
            // Destroy only takes effect at the end of the frame, so a second call in the same
            // frame would still find this child.
            Destroy(earlierDetail.gameObject);
        }

        var detailHolder = card.GetComponent<CardIconDetail>();

        // Card has no details sprite
        if (!detailHolder)
        {
            return;
        }

        // Create detail sprite object
        var detailGo = new GameObject("Detail Sprite", typeof (SpriteRenderer));

        // Same layer as the actual icon
        detailGo.layer = cardSprite.gameObject.layer;

        var detailSpriteRenderer = detailGo.GetComponent<SpriteRenderer>();
        detailSpriteRenderer.sprite = detailHolder.detailSprite;
        detailSpriteRenderer.color = detailHolder.detailSpriteColor;
        detailSpriteRenderer.sortingLayerID = cardSprite.sortingLayerID;
        // One above the icon's order in the same sorting layer, so the detail draws over the icon.
        detailSpriteRenderer.sortingOrder = cardSprite.sortingOrder + 1;

        // Parenting happens first so that the scale and position set next are relative to the
        // icon, with the detail centred on it.
        detailGo.transform.parent = cardSprite.gameObject.transform;
        detailGo.transform.localScale = cardSprite.gameObject.transform.localScale;
        detailGo.transform.localPosition = Vector3.zero;

        var scaler = detailGo.AddComponent<RelativeScaler>();
        scaler.RelativeTo = cardSprite.gameObject.transform;
        scaler.Aspect = RelativeScaler.AspectScaling.NO;
        scaler.Size = Vector2.one;
    }

    /**
     * Creates a detail sprite object under the given game object and
     * gives it the relevant sprite.
     */
    public static void ApplyDetailSprite(Image picture, GameObject card)
    {

        var pictureRect = (RectTransform)picture.transform;
        Image detailImage = null;

        // The first child is taken to be the detail from an earlier call, so repeated calls reuse
        // one object instead of stacking new ones.
        if (pictureRect.childCount > 0)
        {
            detailImage = pictureRect.GetChild(0).GetComponent<Image>();
        }
        else
        {
            // Create detail sprite object
            var detailGo = new GameObject("CardDetail");
            detailGo.AddComponent<RectTransform>();
            detailImage = detailGo.AddComponent<Image>();
            detailImage.preserveAspect = true;

            // This Make parent the img detail to the card icon
            var detailRect = (RectTransform)detailGo.transform;

            // With worldPositionStays set to false, the rect takes its local values under the
            // picture instead of keeping its world placement.
            detailRect.SetParent(picture.transform, false);

            // Corner anchors with zero offsets stretch the detail over the whole picture rect, and
            // preserveAspect keeps the sprite's proportions inside it.
            detailRect.anchorMin = Vector2.zero;
            detailRect.anchorMax = Vector2.one;
            detailRect.offsetMin = Vector2.zero;
            detailRect.offsetMax = Vector2.zero;
        }

        var detailHolder = card.GetComponent<CardIconDetail>();

        if (detailHolder == null)
        {
            // The child is hidden rather than destroyed, so a later card with a detail can reuse
            // it.
            detailImage.sprite = null;
            detailImage.gameObject.SetActive(false);
            return;
        }

        detailImage.sprite = detailHolder.detailSprite;
        detailImage.color = detailHolder.detailSpriteColor;
        detailImage.gameObject.SetActive(true);
    }
}
