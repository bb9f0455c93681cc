/*
 * Plays the colour memory task automatically. Every 0 to 0.5 seconds it first tries a random
 * clickable; failing that, it asks for a correct or wrong item by performance chance. It clicks
 * the item only if the item is a target, and otherwise presses the flower, which ends the trial.
 */
using System.Collections;
using QuateVia.game;
using UnityEngine;

namespace QuateVia.ingame.memorytaskcolours
{
    public class TestRobotMemoryTaskColours : TestRobot
    {
        GameObject flower;

        public override void Awake()
        {
            base.Awake();
            // Looked up by the name "Flower", so the flower object must carry that name when this
            // Awake runs.
            flower = GameObject.Find("Flower");
        }

        protected override IEnumerator TryToFindTargetAnswer()
        {
            while (true)
            {
                if (trialBehaviour != null)
                {
                    bool foundClickable = false;

                    foundClickable = ClickRandomClickable();

                    if (!foundClickable)
                    {
                        // With performanceChance 0.8, about 80% of attempts ask the trial
                        // behaviour for a correct answer.
                        bool answerCorrect = Random.Range(0, 1.0f) < performanceChance;
                        BaseTrialObject target = trialBehaviour.GetTargetAnswerObject(answerCorrect);

                        if (target != null)
                        {
                            GameObject go = target.gameObject;
                            EventDispatcher dispatcher = go.GetComponentInChildrenRecursive<EventDispatcher>();

                            if (dispatcher == null)
                            {
                                Debug.LogError("Wisp/Robot didn't find a way to click an item!");
                            }

                            if (dispatcher.enabled && go.activeSelf)
                            {
                                // A non-target is never clicked directly; the robot presses the
                                // flower instead, which ends the trial with whatever has been
                                // selected.
                                if (!target.GetComponent<ItemHolder>().item.isTarget)
                                {
                                    flower.GetComponent<EventDispatcher>().NotifyMouseClicked();
                                }
                                else
                                {
                                    dispatcher.NotifyMouseClicked();
                                }
                            }
                        }
                        else
                        {
                            // Wisp clicks the wrong item
                            flower.GetComponent<EventDispatcher>().NotifyMouseClicked();
                        }
                    }
                }

                // The random pause spaces attempts between 0 and 0.5 seconds.
                yield return new WaitForSeconds(Random.Range(0f, 0.5f));
            }
        }
    }
}
