/*
 * Automated play for modules that implement ITextClickingModule. TextClickingTrialBehaviour passes
 * wisp target requests on to its module. TextClickingRobot keeps asking the module where to click
 * and sends a synthetic pointer click there, or clicks something at random when the module reports
 * nothing. The loop runs for as long as the Ekapeli instance keeps testRobotActive set.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

using System;
using System.Collections;
using System.Collections.Generic;

public class TextClickingTrialBehaviour : QuateVia.ingame.BaseTrialBehaviour {
    public override WispTarget GetWispTarget() {
        return ((ITextClickingModule) baseModule).GetWispTarget();
    }
}

namespace QuateVia.ingame.sectionpicking {
    public class TextClickingRobot : TestRobot {
        protected override System.Collections.IEnumerator TryToFindTargetAnswer() {
            while (Ekapeli.EkapeliInstance.testRobotActive) {
                if (trialBehaviour != null) {
                    GameObject clickable;
                    Vector3 clickPos;

                    // The module fills clickable and clickPos only when it returns true. The
                    // Vector3 is implicitly narrowed to a Vector2 when passed on, which drops z.
                    bool foundClickable = (Module as ITextClickingModule).GetRobotClickPosition(out clickable, out clickPos);
                    if (foundClickable) {
                        ClickUIObjectAtPosition(clickable, clickPos);
                    } else {
                        ClickRandomClickable();
                    }
                }

                // The random 0 to 0.5 second pause runs on every pass, even while there is no
                // trial behaviour, so the loop never spins once per frame.
                yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 0.5f));
            }
        }

        public void ClickUIObjectAtPosition(GameObject clickable, Vector2 uiPosition) {
            PointerEventData pointerData = new PointerEventData(EventSystem.current);
            pointerData.position = uiPosition;
            // The click is sent straight to the given object without any raycast, so whatever lies
            // on top at that screen position does not intercept it.
            ExecuteEvents.Execute(clickable, pointerData, ExecuteEvents.pointerClickHandler);
        }
    }
}
