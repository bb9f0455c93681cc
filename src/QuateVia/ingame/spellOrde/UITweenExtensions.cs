using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuateVia.ingame.spellOrde
{
    /// <summary>
    /// GoKitLite tweens for UI elements: graphic colour and the alpha of a whole UI element.
    /// </summary>
    public static class UITweenExtensions
    {
        /// <summary>
        /// Tweens the colour of the graphic from its current colour to the given one.
        /// </summary>
        public static GoKitLite.Tween GraphicColorTo(this GoKitLite goKitLite, Graphic graphic, float duration, Color targetColor)
        {
            // The start colour is captured at call time, not after any delay, which is why
            // ShowThoughtBubbles sets alpha 0 first.
            Color startColor = graphic.color;
            return goKitLite.customAction(graphic.transform, duration, (trans, t) => graphic.color = Color.Lerp(startColor, targetColor, t));
        }

        /// <summary>
        /// Fades the UI element (through its CanvasGroup) from one alpha to another after the delay, then calls onComplete.
        /// </summary>
        public static void UIFade(this RectTransform rectTransform, float duration, float from, float to, float delay, UnityAction onComplete)
        {
            // CanvasGroup alpha applies to all children. Setting it to from at once keeps the
            // element at that alpha during the delay.
            CanvasGroup canvasGroup = rectTransform.gameObject.AddOrGetComponent<CanvasGroup>();
            canvasGroup.alpha = from;
            GoKitLite.instance.customAction(rectTransform, duration, (trans, t) => canvasGroup.alpha = Mathf.Lerp(from, to, t))
                .setDelay(delay)
                .setCompletionHandler(trans => onComplete());
        }
    }
}
