/*
 * Finds an answer cell in the quiz grid by checking children in order. Inactive ones are skipped,
 * and so are non-interactable ones when getTargetAnswerRequiresClickable is set. The first cell
 * whose item's isTarget matches the argument is returned, or null if none matches.
 */
using UnityEngine;

namespace QuateVia.ingame.quizgame
{
    public class QuizGameTrialBehaviour : BaseTrialBehaviour
    {
        public override BaseTrialObject GetTargetAnswerObject(bool target)
        {
            RectTransform grid = ((QuizGame)baseModule).grid.transform as RectTransform;
            for (int i = 0; i < grid.childCount; i++)
            {
                UITrialObject trialObject;
                RectTransform child = grid.GetChild(i) as RectTransform;
                if (!child.gameObject.activeSelf)
                    continue;

                trialObject = child.GetComponent<UITrialObject>();
                if (getTargetAnswerRequiresClickable && !trialObject.selectable.interactable)
                    continue;

                if (trialObject.Item != null && (trialObject.Item.isTarget == target))
                {
                    return trialObject;
                }
            }

            return null;
        }
    }
}
