/*
 * Star game item behaviour: trialAnimPlaying is held true for as long as the base routine takes to
 * re-enable items after its delay. Each disabled item is reparented through the trial item factory
 * before the base disable runs.
 */
using System.Collections;
using QuateVia.ingame;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.ingame {
    public class StarGameItemBehaviour : BaseItemBehaviour {
        protected override IEnumerator EnableItemsAfterDelay(float delay) {
            baseModule.trialBehaviour.trialAnimPlaying = true;
            yield return StartCoroutine(base.EnableItemsAfterDelay(delay));
            baseModule.trialBehaviour.trialAnimPlaying = false;
        }

        protected internal override void DisableTrialItem(BaseTrialObject itemObject, float fadeTime, float delay) {
            baseModule.trialItemFactory.SetTrialItemParent(itemObject.transform, false, true);
            base.DisableTrialItem(itemObject, fadeTime, delay);
        }
    }
}
