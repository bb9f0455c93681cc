using UnityEngine;

/**
 * Common part of the avatar color unlock cards. The card is used when it is
 * acquired and stays hidden in the inventory; using it shows the unlock
 * effect in the card's color. The subclass unlocks the color itself.
 */
public abstract class BaseColorUnlockBehaviour : UseOnAcquireCardBehaviour
{
    // Effect shown when the color is unlocked (its root object holds a ColorUnlockEffectUGUI)
    public GameObject unlockEffectPrefab;

    public override CardPermanentType GetPermanentType()
    {
        return CardPermanentType.PERMANENT_HIDDEN;
    }

    public override bool Use()
    {
        if (unlockEffectPrefab != null)
        {
            GameObject effect = Instantiate(unlockEffectPrefab);
            // The effect prefab needs a ColorUnlockEffectUGUI at or below its root, and the card
            // needs a CardIconColor; if either is missing, this line throws.
            effect.GetComponentInChildren<ColorUnlockEffectUGUI>().Color = GetComponent<CardIconColor>().iconColor;
        }

        // The unlock is logged and reported as used even when no effect prefab is set.
        ErrorLog.LogInfo("Unlocked color: " + Card.name);
        return true;
    }
}
