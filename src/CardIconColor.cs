/*
 * Holds a per-card tint colour for card icons: both static ApplyColor overloads read it from the
 * card object and apply it to a sprite or a UI image, falling back to white when the card has no
 * such component.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardIconColor : MonoBehaviour {
    public Color iconColor;

    public static void ApplyColor(SpriteRenderer renderer, GameObject card) {
        CardIconColor color = card.GetComponent<CardIconColor>();
        if (color != null) {
            renderer.color = color.iconColor;
        } else {
            renderer.color = Color.white;
        }
    }

    public static void ApplyColor(Image image, GameObject card) {
        CardIconColor color = card.GetComponent<CardIconColor>();
        if (color != null) {
            image.color = color.iconColor;
        } else {
            image.color = Color.white;
        }
    }
}
