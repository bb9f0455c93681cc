/*
 * Sprite trial object that darkens its front colour when disabled and restores the colour captured
 * in Awake when activated; items with an image get no back sprite.
 */
using QuateVia.adaptation;
using UnityEngine;

namespace QuateVia.ingame.memorytaskcolours
{
    public class TrialColorObject : SpriteTrialObject
    {
        private const float colorValueDecrement = 0.5f;
        private Color colorOnAwake;

        public override QuateVia.adaptation.TrialItem Item
        {
            get { return base.Item; }
            set
            {
                base.Item = value;
                if (value != null && !string.IsNullOrEmpty(value.Image))
                {
                    BackSprite = null;
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
            colorOnAwake = FrontSpriteColor;
        }

        protected override void Activate()
        {
            base.Activate();
            FrontSpriteColor = colorOnAwake;
        }

        protected override void Disable()
        {
            base.Disable();
            // Lowers each RGB channel by 0.5 and clamps it to 0..1 while keeping alpha, so (0.8,
            // 0.3, 1, 1) becomes (0.3, 0, 0.5, 1); because it subtracts from the current colour,
            // repeated disables darken it further.
            FrontSpriteColor = new Color(
                    Mathf.Clamp(FrontSpriteColor.r - colorValueDecrement, 0, 1),
                    Mathf.Clamp(FrontSpriteColor.g - colorValueDecrement, 0, 1),
                    Mathf.Clamp(FrontSpriteColor.b - colorValueDecrement, 0, 1),
                    FrontSpriteColor.a
                );
        }
    }
}
