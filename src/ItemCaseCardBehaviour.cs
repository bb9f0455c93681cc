/*
 * A card that, once used, converts the text on every active trial item to upper or lower case. It
 * converts again at each trial start while the card lasts. Use and OnTrialStarted both call the
 * same conversion. The conversion looks for a text component on each item and rewrites it in
 * place. OnExpire only defers to the base class, so text already converted keeps its new case.
 */
using QuateVia.adaptation;
using TMPro;
using UnityEngine;

public class ItemCaseCardBehaviour : ExpiringTrialCardBehaviour {

    /// <summary>
    /// Only CAPITALS_LARGE and SMALL have an effect; any other value makes the conversion return at
    /// once.
    /// </summary>
    public ItemCase changeTextCaseTo = ItemCase.CAPITALS_LARGE;

    private bool cardUsed;
    protected override bool CardUsed { get { return cardUsed; } }

    void Awake() {
        // Only warns; the card can still be used, but with another value it changes nothing.
        if (changeTextCaseTo != ItemCase.CAPITALS_LARGE && changeTextCaseTo != ItemCase.SMALL) {
            Debug.LogWarning("'Change Text Case To' should be either UPPER_CASE or LOWER_CASE.");
        }
    }

    /// <summary>
    /// Returns the result of CanUse. The conversion and the used flag happen only when it is true.
    /// </summary>
    public override bool Use() {
        bool canUse = CanUse();

        if (canUse) {
            ProcessTrialItemTexts();
            cardUsed = true;
        }

        return canUse;
    }

    protected override void OnExpire() {
        base.OnExpire();
    }

    /// <summary>
    /// Applies the conversion again at a trial start, so items that are active then are converted
    /// too.
    /// </summary>
    protected override void OnTrialStarted() {
        base.OnTrialStarted();
        ProcessTrialItemTexts();
    }

    private void ProcessTrialItemTexts() {
        if (changeTextCaseTo != ItemCase.CAPITALS_LARGE && changeTextCaseTo != ItemCase.SMALL) {
            return;
        }

        // For each item, the first text component found wins, in this order: TextMeshPro,
        // TextMeshProUGUI, then legacy TextMesh. For each type, a child component found by
        // GetComponentInChildren is tried first, then a transform found by the name "Text".
        for (int i = 0; i < gameModule.trialItemFactory.activeTrialObjects.Count; i++) {
            BaseTrialObject trialItem = gameModule.trialItemFactory.activeTrialObjects[i];
            TextMesh textMesh = null;
            TextMeshProUGUI textMeshUgui = null;
            TextMeshPro textMeshPro = trialItem.GetComponentInChildren<TextMeshPro>();

            if (!textMeshPro) {
                Transform textTransform = trialItem.transform.FindTransformInChildren("Text");
                if (textTransform) {
                    textMeshPro = textTransform.GetComponent<TextMeshPro>();
                }
            }

            if (!textMeshPro) {
                textMeshUgui = trialItem.GetComponentInChildren<TextMeshProUGUI>();

                if (!textMeshUgui) {
                    Transform textTransform = trialItem.transform.FindTransformInChildren("Text");
                    if (textTransform) {
                        textMeshUgui = textTransform.GetComponent<TextMeshProUGUI>();
                    }
                }
            }

            if (!textMeshPro && !textMeshUgui) {
                textMesh = trialItem.GetComponentInChildren<TextMesh>();

                if (!textMesh) {
                    Transform textTransform = trialItem.transform.FindTransformInChildren("Text");
                    if (textTransform) {
                        textMesh = textTransform.GetComponent<TextMesh>();
                    }
                }
            }

            // An item with none of the three text types is logged and skipped, so the other items
            // are still converted.
            if (!textMeshPro && !textMeshUgui && !textMesh) {
                Debug.LogWarning("Couldn't find text mesh for item " + trialItem);
                continue;
            }

            string str = string.Empty;
            if (textMeshPro != null) {
                str = textMeshPro.text;
            }
            else if (textMeshUgui != null) {
                str = textMeshUgui.text;
            }
            else {
                str = textMesh.text;
            }

            // The invariant culture is used, so the result does not depend on the device's locale.
            switch (changeTextCaseTo) {
                case ItemCase.CAPITALS_LARGE:
                    str = str.ToUpperInvariant();
                    break;
                case ItemCase.SMALL:
                    str = str.ToLowerInvariant();
                    break;
            }

            // The text is written back to the same component it was read from.
            if (textMeshPro != null) {
                textMeshPro.text = str;
            }
            else if (textMeshUgui != null) {
                textMeshUgui.text = str;
            }
            else {
                textMesh.text = str;
            }
        }
    }
}
