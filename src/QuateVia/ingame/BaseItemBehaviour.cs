/*
 * Handles what follows a player's click on a trial item. The click is recorded with the owning
 * module, the lists of visible correct and wrong answer labels are refreshed, listeners and the
 * adaptation logic are notified, and control then splits into correct or wrong handling. A correct
 * click locks that item, applies the configured correct feedback and ends the trial once no
 * clickable target remains. A wrong click makes the items unclickable, then ends the trial, forces
 * the correct answer, reveals the targets, or re-enables the items after a wait, depending on the
 * configured feedback. Delayed sequences set trialAnimPlaying on the trial behaviour while they
 * run.
 */
namespace QuateVia.ingame {
    using QuateVia.game;
    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;
    using QuateVia.sound;

    /// <summary>
    /// Every method reaches the game through baseModule, which the base Awake requires on the same
    /// GameObject.
    /// </summary>
    [DisallowMultipleComponent]
    public class BaseItemBehaviour : BaseBehaviour {

        /// <summary>
        /// When true, MarkSelectedItem starts a pulse animation on each target it marks.
        /// </summary>
        [Header("BaseItemBehaviour")]
        public bool pulse = true;
        /// <summary>
        /// Persistent items are not faded out after clicking.
        /// </summary>
        [Tooltip("Persistent items are not faded out after clicking.")]
        public bool persistentItems = false;
        /// <summary>
        /// Use immediate instead of scheduled events after wrong answer or fading objects.
        /// </summary>
        protected bool scheduleEvents = true;
        /// <summary>
        /// Filled by SetVisibleAnswers on each click with the RichText of the active targets and
        /// distractors, then passed to the adaptation logic; null until the first click.
        /// </summary>
        protected List<string> correctAnswers;
        protected List<string> wrongAnswers;

        /// <summary>
        /// Public backing field of the read-only itemEvents property; both expose the instance
        /// created here, through which NotifySelection raises its events.
        /// </summary>
        public ItemEvents _itemEvents = new ItemEvents();
        public ItemEvents itemEvents {
            get { return _itemEvents; }
        }

        #region ITEM CLICKS

        /// <summary>
        /// Default logic after an item is clicked. Invokes appropriate events, plays sounds/animations, and
        /// logs interactions.
        /// </summary>
        /// <param name="e">Click event</param>
        internal virtual void ItemClicked(BaseEvent e) {
            // These checks only log an error; processing of the click continues either way.
            if (baseModule.activeTrial == null) {
                Debug.LogError("Clicked item but trial is null!");
            }
            if (baseModule.levelEnded) {
                Debug.LogError("Clicked item after level end!");
            }
            GameObject clickedObject = e.sender;

            // Has to be BaseTrialObject since we get here only from clickListener in ItemFactory which
            // only adds click listeners to TrialObjects
            BaseTrialObject trialObject = clickedObject.GetComponent<BaseTrialObject>();

            bool isTargetItem = trialObject.Item.isTarget;
            // The clicked item's text, if it has one, is set to full opacity.
            if (trialObject.text != null) {
                trialObject.text.alpha = 1f;
            }
            // The result is recorded and the answer lists refreshed before listeners and
            // adaptation are told, so PlayerSelectedAnswer gets the lists as they were at click
            // time, before any disabling or fading below.
            baseModule.UpdateTrialResult(isTargetItem);
            SetVisibleAnswers();
            NotifySelection(trialObject, isTargetItem);

            // The reaction time passed here is the trial behaviour's current trial time.
            baseModule.adaptation.PlayerSelectedAnswer(trialObject.Item.loggingName, isTargetItem, 1f, correctAnswers, wrongAnswers, GetReactionTime());

            if (isTargetItem) {
                CorrectItemClicked(clickedObject);
            } else {
                WrongItemClicked(clickedObject);
            }
        }

        /// <summary>
        /// Raises the trial-level event with the logging name and correctness first, then the
        /// item-level event with the clicked object.
        /// </summary>
        protected virtual void NotifySelection(BaseTrialObject trialObject, bool answerWasCorrect) {
            itemEvents.InvokeTrialSelectedEvent(trialObject.Item.loggingName, answerWasCorrect);
            itemEvents.InvokeItemSelectedEvent(trialObject);
        }

        protected virtual void HandleWrongAnswer(GameObject clickedObject) {
            // If no clickable target remains, the trial ends at once, with no feedback and without
            // disabling the clicked item.
            if (!HasMoreCorrectAnswers()) {
                Debug.LogError("How did we click a wrong answer without any correct ones left?");
                baseModule.trialBehaviour.EndTrial();
                return;
            }
            // Items stay unclickable until a branch below re-enables them through
            // EnableItemsAfterDelay or AfterWrongAnswersFaded; with scheduleEvents false neither
            // is started.
            baseModule.trialBehaviour.SetTrialItemsClickable(false);
            BaseTrialObject clickedObjectComp = clickedObject.GetComponent<BaseTrialObject>();
            switch (baseModule.trialBehaviour.feedback.wrong) {
            case TrialWrongFeedback.EndNoFeedback:
                DisableTrialItem(clickedObjectComp, 0.6f, 0f);
                baseModule.trialBehaviour.EndTrial();
                break;
            case TrialWrongFeedback.ForceCorrect:
                DisableTrialItem(clickedObjectComp, 0.6f, 0f);
                MakePlayerClickCorrectWhenLimitReached();
                break;
            case TrialWrongFeedback.EndShowCorrect:
                DisableTrialItem(clickedObjectComp, 0.6f, 0f);
                // The clicked distractor is disabled and marked with the wrong sprite before the
                // coroutine reveals the targets.
                MarkSelectedItem(clickedObject.GetComponent<BaseTrialObject>());
                StartCoroutine(ShowCorrectAnswersAndEndTrial());
                break;
            case TrialWrongFeedback.DisableAnswer:
                // Only the clicked item is disabled; after GameSettings.defaultWaitAfterWrong the
                // remaining items become clickable again.
                MarkSelectedItem(clickedObjectComp);
                DisableTrialItem(clickedObjectComp, 0.6f, 0f);
                if (scheduleEvents) {
                    StartCoroutine(EnableItemsAfterDelay(GameSettings.defaultWaitAfterWrong));
                }
                break;
            }
        }

        /// <summary>
        /// A delay of zero or less skips the wait, so the items are re-enabled in the same frame
        /// the coroutine is started.
        /// </summary>
        protected virtual IEnumerator EnableItemsAfterDelay(float delay) {
            if (delay > 0f) {
                yield return new WaitForSeconds(delay);
            }
            baseModule.trialBehaviour.SetTrialItemsClickable(true);
            // When configured, the trial instruction is replayed with no delay once clicking is
            // allowed again.
            if (baseModule.trialBehaviour.feedback.repeatSoundAfterWrong) {
                baseModule.PlayTrialInstruction(0f);
            }
        }

        /// <summary>
        /// Looks for an active target whose Item.canClick is still true; CorrectItemClicked and
        /// DisableTrialItem clear that flag, so this turns false once every target has been clicked
        /// or disabled. Without an item factory it throws, so scenes lacking one must override it.
        /// </summary>
        public virtual bool HasMoreCorrectAnswers() {
            if (baseModule.trialItemFactory != null) {
                List<BaseTrialObject> trialItems = baseModule.trialItemFactory.activeTrialObjects;
                for (int i = 0; i < trialItems.Count; ++i) {
                    BaseTrialObject item = trialItems[i];
                    if (item.Item != null && item.Item.isTarget && item.Item.canClick) return true;
                }
                return false;
            }
            throw new System.InvalidOperationException(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + " does not have ItemFactory and doesn't override BaseItemBehaviour.HasMoreCorrectAnswers");
        }

        /// <summary>
        /// Default behaviour for clicking the correct item.
        /// </summary>
        /// <param name="gameItem">Clicked item</param>
        protected internal virtual void CorrectItemClicked(GameObject gameItem) {
            // canClick is cleared before HandleCorrectAnswer calls HasMoreCorrectAnswers, so the
            // item just clicked no longer counts as a remaining target.
            SetCanClickItem(gameItem.GetComponent<BaseTrialObject>(), false);
            gameItem.SetClickable(false);
            baseModule.CorrectClicked(gameItem);
            HandleCorrectAnswer(gameItem.GetComponent<BaseTrialObject>());
        }

        protected void HandleCorrectAnswer(BaseTrialObject itemObject) {
            // NoFeedback disables and fades the item, ShowCorrect keeps it and marks it; under any
            // feedback value the trial ends only when HasMoreCorrectAnswers finds no target left.
            switch (baseModule.trialBehaviour.feedback.correct) {
            case TrialCorrectFeedback.NoFeedback:
                // persistentItems : handled in DisableTrialItem
                DisableTrialItem(itemObject, 0.6f);
                break;
            case TrialCorrectFeedback.ShowCorrect:
                MarkSelectedItem(itemObject);
                break;
            }

            if (!HasMoreCorrectAnswers()) {
                baseModule.trialBehaviour.EndTrial();
            }
        }

        /// <summary>
        /// Sprites and back colours change only when the factory is a SpriteItemFactory: targets
        /// get correctSprite and a light green back colour, distractors wrongSprite and a light red
        /// one, and the colour and greyout settings also need a SpriteTrialObject. Pulsing applies
        /// to targets with any factory.
        /// </summary>
        protected virtual void MarkSelectedItem(BaseTrialObject trialObject) {
            if (trialObject != null && trialObject.Item != null) {
                if (trialObject.Item.isTarget) {
                    if (baseModule.trialItemFactory != null && baseModule.trialItemFactory is SpriteItemFactory) {
                        SpriteItemFactory factory = baseModule.trialItemFactory as SpriteItemFactory;
                        if (factory != null) {
                            trialObject.gameObject.SetSprite(factory.correctSprite);
                        }
                        if (trialObject is SpriteTrialObject) {
                            ((SpriteTrialObject) trialObject).IgnoreDisabledGreyout = true;
                            ((SpriteTrialObject) trialObject).BackSpriteColor = new Color(0.9f, 1f, 0.9f);
                        }
                    }
                    if (pulse) {
                        trialObject.gameObject.StartPulseAnimation();
                    }
                } else if (baseModule.trialItemFactory != null && baseModule.trialItemFactory is SpriteItemFactory) {
                    SpriteItemFactory factory = baseModule.trialItemFactory as SpriteItemFactory;
                    if (factory != null) {
                        trialObject.gameObject.SetSprite(factory.wrongSprite);
                    }
                    if (trialObject is SpriteTrialObject) {
                        ((SpriteTrialObject) trialObject).IgnoreDisabledGreyout = true;
                        ((SpriteTrialObject) trialObject).BackSpriteColor = new Color(1f, 0.9f, 0.9f);
                    }
                }
            }
        }

        /// <summary>
        /// Default behaviour for clicking a wrong item. Increases the click counter and applies feedback settings.
        /// </summary>
        /// <param name="gameItem">The clicked object</param>
        protected internal virtual void WrongItemClicked(GameObject gameItem) {
            // WrongClicked runs before the feedback is chosen, so whatever it records on the
            // module is in place when HandleWrongAnswer reads state such as
            // wrongAnswerClickedTimesOnTrial.
            baseModule.WrongClicked(gameItem);
            HandleWrongAnswer(gameItem);
        }

        /// <summary>
        /// Clears canClick, reparents the item through the factory and sets it DISABLED.
        /// Non-persistent items are then faded and reset over fadeTime after delay; persistent ones
        /// stay visible and are marked when the matching feedback is on, correct feedback for
        /// targets and wrong feedback for distractors. baseModule.trialItemFactory must be set,
        /// since it is used here without a check.
        /// </summary>
        protected internal virtual void DisableTrialItem(BaseTrialObject itemObject, float fadeTime = 0.6f, float delay = 0f) {
            SetCanClickItem(itemObject, false);
            baseModule.trialItemFactory.SetTrialItemParent(itemObject.transform, false, true);
            itemObject.ItemState = BaseTrialObject.TrialItemState.DISABLED;
            if (!persistentItems) {
                baseModule.FadeAndResetTrialItem(itemObject.gameObject, false, fadeTime, delay);
            } else if (itemObject.Item != null && ((itemObject.Item.isTarget && baseModule.trialBehaviour.feedback.HasCorrectTrialFeedback)
                || (!itemObject.Item.isTarget && baseModule.trialBehaviour.feedback.HasWrongTrialFeedback))) {
                MarkSelectedItem(itemObject);
            }
        }

        protected void SetCanClickItem(BaseTrialObject itemObject, bool value) {
            // Does nothing when the object or its Item is missing.
            if (itemObject != null && itemObject.Item != null) itemObject.Item.canClick = value;
        }

        protected virtual IEnumerator ShowCorrectAnswersAndEndTrial() {
            // The trial is ended at once, while trialAnimPlaying stays true until
            // DisableTrialItemsRoutine has faded the collected targets.
            baseModule.trialBehaviour.trialAnimPlaying = true;
            baseModule.trialBehaviour.EndTrial();

            if (baseModule.trialItemFactory != null && baseModule.trialItemFactory.activeTrialObjects.Count > 0) {
                var correctTrialObjects = new List<BaseTrialObject>();
                // Targets are collected for the delayed fade; distractors that
                // CanAutoDisableDistractor allows are disabled straight away, so only the targets
                // stay on screen during the pause.
                for (int i = baseModule.trialItemFactory.activeTrialObjects.Count - 1; i >= 0; --i) {
                    var trialObject = baseModule.trialItemFactory.activeTrialObjects[i];
                    if (trialObject != null && trialObject.gameObject.activeSelf) {
                        if (trialObject.Item != null && trialObject.Item.isTarget) {
                            correctTrialObjects.Add(trialObject);
                        } else if (CanAutoDisableDistractor(trialObject)) {
                            DisableTrialItem(trialObject);
                        }
                    }
                }
                if (correctTrialObjects.Count <= 0) {
                    Debug.LogWarning("No correct items!");
                }
                // After a one-second pause the targets fade either from the callback given to
                // PlayTrialInstruction, one further second later, or after 1.5 seconds when the
                // instruction is not repeated.
                yield return new WaitForSeconds(1f);
                if (baseModule.trialBehaviour.feedback.repeatSoundAfterWrong) {
                    baseModule.PlayTrialInstruction(0f, (QueuedSound sound) => {
                        StartCoroutine(DisableTrialItemsRoutine(correctTrialObjects, 1f));
                    });
                } else {
                    StartCoroutine(DisableTrialItemsRoutine(correctTrialObjects, 1.5f));
                }
            }
        }

        /// <summary>
        /// Waits, disables each collected target with a 0.6 second fade, then clears
        /// trialAnimPlaying to end the reveal sequence.
        /// </summary>
        private IEnumerator DisableTrialItemsRoutine(List<BaseTrialObject> trialObjects, float wait) {
            if (wait > 0f) {
                yield return new WaitForSeconds(wait);
            }
            float fadeTime = 0.6f;
            for(var i = 0; i < trialObjects.Count; i++) {
                DisableTrialItem(trialObjects[i], fadeTime);
            }
            baseModule.trialBehaviour.trialAnimPlaying = false;
        }

        /// <summary>
        /// Disables the permitted distractors and, if an active target remains, schedules
        /// AfterWrongAnswersFaded to re-enable clicking; with no active target the trial ends.
        /// Unlike HasMoreCorrectAnswers, an active target counts here whatever its canClick flag.
        /// Nothing happens without a factory or active objects.
        /// </summary>
        protected internal virtual void MakePlayerClickCorrect() {
            bool hasCorrectItemVisible = false;
            if (baseModule.trialItemFactory != null && baseModule.trialItemFactory.activeTrialObjects.Count > 0) {
                var trialObjects = baseModule.trialItemFactory.activeTrialObjects;
                for (int i = trialObjects.Count - 1; i >= 0; --i) {
                    var trialObject = trialObjects[i];
                    if (!trialObject.gameObject.activeSelf || trialObject.Item == null) continue;
                    if (trialObject.Item.isTarget) {
                        hasCorrectItemVisible = true;
                    } else if (CanAutoDisableDistractor(trialObject)) {
                        DisableTrialItem(trialObject);
                    }
                }
                if (hasCorrectItemVisible) {
                    if (scheduleEvents) {
                        ScheduleForceCorrectAfterWrong();
                    }
                } else {
                    Debug.LogError("No correct answers left!");
                    baseModule.trialBehaviour.EndTrial();
                }
            }
        }

        protected virtual void ScheduleForceCorrectAfterWrong() {
            // trialAnimPlaying stays true until the EventScheduler runs AfterWrongAnswersFaded
            // after GameSettings.defaultWaitAfterWrong.
            baseModule.trialBehaviour.trialAnimPlaying = true;
            EventScheduler.Instance.ScheduleEvent(AfterWrongAnswersFaded, GameSettings.defaultWaitAfterWrong);
        }

        /// <summary>
        /// Returns true if the given distractor may be disabled automatically when the player is made to click the correct answer.
        /// </summary>
        /// <param name="trialObject">Target</param>
        /// <returns>True if the distractor can be disabled</returns>
        protected virtual bool CanAutoDisableDistractor(BaseTrialObject trialObject) {
            // Returning false keeps a distractor on screen during the forced-correct and reveal
            // sequences.
            return true;
        }

        /// <summary>
        /// End of the scheduled force-correct wait: items become clickable, the animation flag is
        /// cleared and, when configured, the stimuli are replayed.
        /// </summary>
        public void AfterWrongAnswersFaded() {
            baseModule.trialBehaviour.SetTrialItemsClickable(true);
            baseModule.trialBehaviour.trialAnimPlaying = false;
            if (baseModule.trialBehaviour.feedback.repeatSoundAfterWrong) {
                baseModule.ReplayStimuliInternal();
            }
        }

        protected virtual void MakePlayerClickCorrectWhenLimitReached() {
            // A limit of zero or less forces the correct answer at the first wrong click;
            // otherwise items are re-enabled until the trial's wrong count reaches the limit.
            // Example with a limit of 3: at a count of 2, 2 >= 3 fails and the items are
            // re-enabled; at 3, 3 >= 3 calls MakePlayerClickCorrect.
            if (baseModule.trialBehaviour.feedback.wrongAnswerCountLimitDuringForceCorrect <= 0 || (baseModule.trialBehaviour.feedback.wrongAnswerCountLimitDuringForceCorrect > 0 &&
                baseModule.wrongAnswerClickedTimesOnTrial >= baseModule.trialBehaviour.feedback.wrongAnswerCountLimitDuringForceCorrect)) {
                MakePlayerClickCorrect();
            } else if (scheduleEvents) {
                StartCoroutine(EnableItemsAfterDelay(GameSettings.defaultWaitAfterWrong));
            }
        }
        #endregion
        #region TEST SUPPORT

        /// <summary>
        /// The two lists are cleared and reused rather than replaced, so the same list objects are
        /// passed to PlayerSelectedAnswer on every click and are overwritten by the next one.
        /// </summary>
        public virtual void SetVisibleAnswers() {
            if (correctAnswers == null) {
                correctAnswers = new List<string>();
            } else {
                correctAnswers.Clear();
            }
            if (wrongAnswers == null) {
                wrongAnswers = new List<string>();
            } else {
                wrongAnswers.Clear();
            }
            GetVisibleAnswers(correctAnswers, wrongAnswers);
        }

        /// <summary>
        /// Appends, without clearing, the RichText of each active item that has an Item: targets to
        /// correctItems, distractors to wrongItems. Without a factory it only logs an error and
        /// leaves both lists as they are.
        /// </summary>
        public virtual void GetVisibleAnswers(List<string> correctItems, List<string> wrongItems) {
            if (baseModule.trialItemFactory != null) {
                for (int i = 0; i < baseModule.trialItemFactory.activeTrialObjects.Count; i++) {
                    BaseTrialObject item = baseModule.trialItemFactory.activeTrialObjects[i];
                    GameObject LInstance = item.gameObject;
                    if (!LInstance.activeSelf) continue;
                    if (item.Item == null) continue;

                    if (item.Item.isTarget) {
                        correctItems.Add(item.Item.RichText);
                    } else {
                        wrongItems.Add(item.Item.RichText);
                    }
                }
            } else {
                Debug.LogError(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + " does not use trialItemFactory but doesn't override BaseItemBehaviour.GetVisibleAnswers");
            }
        }
        #endregion

        /// <summary>
        /// Reads the current trial time from the trial behaviour; ItemClicked passes it to the
        /// adaptation logic as the reaction time.
        /// </summary>
        internal float GetReactionTime() {
            return baseModule.trialBehaviour.GetCurrentTrialTime();
        }
    }
}
