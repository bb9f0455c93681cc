/*
 * A card that adds a MagnifyText component to every active trial item when used and again at each
 * trial start. When the card expires, it removes those components from the items that are active
 * then and calls MagnifyText.DestroyInstances.
 */
using UnityEngine;

public class MagnifyingGlassCardBehaviour : ExpiringTrialCardBehaviour {

    private bool cardUsed;
    protected override bool CardUsed { get { return cardUsed; } }

    /// <summary>
    /// Magnifies only when CanUse is true, and returns that result.
    /// </summary>
    public override bool Use() {
        bool canUse = CanUse();

        if (canUse) {
            MagnifyTrialItemTexts();
            cardUsed = true;
        }

        return canUse;
    }

    protected override void OnExpire() {
        base.OnExpire();

        // Only items that are active at expiry lose their component here. The static
        // DestroyInstances call after the loop handles MagnifyText instances tracked by
        // MagnifyText itself.
        for (int i = 0; i < gameModule.trialItemFactory.activeTrialObjects.Count; i++) {
            MagnifyText text = gameModule.trialItemFactory.activeTrialObjects[i].GetComponent<MagnifyText>();
            if (text)
                Destroy(text);
        }

        MagnifyText.DestroyInstances();
    }

    protected override void OnTrialStarted() {
        base.OnTrialStarted();
        MagnifyTrialItemTexts();
    }

    private void MagnifyTrialItemTexts() {
        for (int i = 0; i < gameModule.trialItemFactory.activeTrialObjects.Count; i++) {
            GameObject trialItem = gameModule.trialItemFactory.activeTrialObjects[i].gameObject;
            trialItem.AddOrGetComponent<MagnifyText>();
        }
    }
}
