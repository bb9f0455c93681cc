/*
 * A colour trial item that remembers its front sprite colour at Awake, restores it on Activate and
 * darkens it on Disable.
 */
using Assets.Data.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Script used in a trial item to support colored items
/// </summary>
public class TrialColorObject : SpriteTrialObject {
    const float colorValueDecrement = 0.5f;
    Color colorOnAwake;

    protected override void Awake() {
        base.Awake();
        colorOnAwake = FrontSpriteColor;
    }

    public override QuateVia.adaptation.TrialItem Item {
        get {
            return base.Item;
        }
        set {
            base.Item = value;
            // An item that has an image drops the back sprite.
            if (value != null && string.IsNullOrEmpty(value.Image) == false) {
                BackSprite = null;
            }
        }
    }

    protected override void Activate() {
        base.Activate();
        FrontSpriteColor = colorOnAwake;
    }

    protected override void Disable() {
        base.Disable();
        // Each channel loses 0.5, clamped at 0, and alpha is kept: (0.8, 0.3, 0.6) becomes (0.3,
        // 0, 0.1). Repeated calls keep darkening from the current colour until Activate restores
        // it.
        FrontSpriteColor = new Color(
            Mathf.Clamp(FrontSpriteColor.r - colorValueDecrement, 0, 1), 
            Mathf.Clamp(FrontSpriteColor.g - colorValueDecrement, 0, 1), 
            Mathf.Clamp(FrontSpriteColor.b - colorValueDecrement, 0, 1), 
            FrontSpriteColor.a);
    }
}
