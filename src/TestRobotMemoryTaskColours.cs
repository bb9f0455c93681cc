/*
 * Plays the colour memory task automatically for testing. Every 0 to 0.5 seconds it first tries a
 * random clickable. Otherwise it draws a correct or wrong answer using performanceChance. If the
 * lookup returns a target item, it clicks that item; if it returns a non-target item or nothing,
 * it clicks the flower, which ends the trial.
 */
using System.Collections;
using GameDataEditor;
using QuateVia.game;
using UnityEngine;

public class TestRobotMemoryTaskColours : TestRobot {

    GameObject flower;
    public override void Awake() {
        base.Awake();

        flower = GameObject.Find("Flower");
    }

    protected override IEnumerator TryToFindTargetAnswer() {
        while (true) {

            if(trialBehaviour != null) { 
            bool foundClickable = false;
            foundClickable = ClickRandomClickable();

            if (!foundClickable) { 
                // For example, a performanceChance of 0.8 asks for a correct answer about 80% of
                // the time.
                bool answerCorrect = Random.Range(0f, 1f) < performanceChance;

                BaseTrialObject target = trialBehaviour.GetTargetAnswerObject(answerCorrect);

                if(target == null) {
                    flower.GetComponent<EventDispatcher>().NotifyMouseClicked();
                }
                else {
                    GameObject clickable = target.gameObject;
                    EventDispatcher dispatcher = clickable.GetComponentInChildrenRecursive<EventDispatcher>();

                    if (dispatcher == null) {
                        Debug.LogError("Wisp/Robot didn't find a way to click an item!");
                    }

                    // Only an enabled dispatcher on an active object is used; otherwise this round
                    // clicks nothing.
                    if (dispatcher != null && dispatcher.enabled == true && clickable.activeSelf == true) {
                        if (target.GetComponent<ItemHolder>().item.isTarget == false) {
                            flower.GetComponent<EventDispatcher>().NotifyMouseClicked();
                        }
                        else { //correct answer  
                            dispatcher.NotifyMouseClicked();
                        }
                        
                    }
                }
            }
            }
            yield return new WaitForSeconds(Random.Range(0f, 0.5f));
        }
    }
}
