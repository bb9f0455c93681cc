using static QuateVia.Ekapeli;
using QuateVia.adaptation;
using QuateVia.levels;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using static QuateVia.levels.LevelSettings;

namespace QuateVia.ingame
{
    /// <summary>
    /// Base class for trial behaviours.
    /// Provides the base trial flow:
    /// 
    ///     (Start) --> TrialActive --> TrialEnding --> TrialFinished --> (if level not ended: Start)
    ///     
    /// Items to include in the trial are requested from adaptation, placed and show as animated if setting is on.
    /// </summary>

    [DisallowMultipleComponent]
    public class BaseTrialBehaviour : BaseBehaviour
    {
        public static bool DebugTrialTimes = false;

        public TrialEvents trialEvents { get; private set; }

        [Header("BaseTrialBehaviour")]

        public bool getTargetAnswerRequiresClickable = true;

        /// <summary>
        /// Base pause before the next trial starts. A Wrong result with wrong-answer feedback on
        /// adds 0.3 s, so the default 0.1 becomes 0.4 s.
        /// </summary>
        public float defaultTrialDelay = 0.1f;
        
        /// <summary>
        /// Holds the last value passed to SetTrialItemsClickable. Redundant calls are caught
        /// against it, and EndTrial and TrialEnding use it to know whether items still need to be
        /// made unclickable.
        /// </summary>
        protected bool ItemsClickableStatus { get; private set; }
        protected bool ItemsVisibleStatus { get; private set; }

        /// <summary>
        /// Used to keep track of what items are in use on the current trial
        /// </summary>
        public List<TrialItem> activeTrialItems { get; private set; } 

        /// <summary>
        /// Realtime stamp taken just before the trial turns Active. GetCurrentTrialTime treats 0 as
        /// no trial started yet.
        /// </summary>
        float currentTrialStartedTime;

        public enum TrialState
        {
            Ready,
            Starting,
            Active,
            Ending,
            Finished
        }

        private TrialState _trialState = TrialState.Ready;

        private bool _trialAnimPlaying = false;

        public Feedback feedback { get; private set; }

        /// <summary>
        /// Used to block trial flow - for example
        /// if animation of trial items is still playing, we don't want to
        /// remove them or move to the next trial before it's finished
        /// </summary>
        public virtual bool trialAnimPlaying
        {
            get
            {
                return _trialAnimPlaying;
            }

            set
            {
                _trialAnimPlaying = value;
            }
        }

        public class Feedback
        {
            public TrialWrongFeedback wrong;
            public TrialCorrectFeedback correct;
            public bool repeatSoundAfterWrong;
            public int wrongAnswerCountLimitDuringForceCorrect;

            public bool AllowClickingAfterWrong
            {
                get
                {
                    return wrong == TrialWrongFeedback.ForceCorrect ||
                           wrong == TrialWrongFeedback.DisableAnswer;
                }
            }

            public bool HasWrongTrialFeedback
            {
                get
                {
                    return wrong != TrialWrongFeedback.EndNoFeedback;
                }
            }

            public bool HasCorrectTrialFeedback
            {
                get
                {
                    return correct != TrialCorrectFeedback.NoFeedback;
                }
            }
        }

        public TrialState trialState
        {
            get
            {
                return _trialState;
            }

            // A repeat of the current state logs an error and returns without firing anything. An
            // out-of-order transition only logs; the state still changes and its event still
            // fires. Events fire after the new value is stored, so listeners see the new state.
            protected set
            {
                if (value == _trialState)
                {
                    Debug.LogError("Trial state is already " + value);
                    return;
                }

                TrialState previousState = _trialState;
                _trialState = value;

                switch (value)
                {
                    case TrialState.Starting:
                        if (previousState != TrialState.Ready)
                        {
                            Debug.LogError("TrialState.Starting must follow TrialState.None - was " + previousState);
                        }

                        trialEvents.InvokeTrialStartingEvent();
                        break;

                    case TrialState.Active:
                        if (previousState != TrialState.Starting)
                        {
                            Debug.LogError("TrialState.Active must follow TrialState.Starting - was " + previousState);
                        }
                        
                        trialEvents.InvokeTrialActiveEvent(baseModule.activeTrial, activeTrialItems);
                        break;

                    case TrialState.Ending:
                        if (previousState != TrialState.Active)
                        {
                            Debug.LogError("TrialState.Ending must follow TrialState.Active - was " + previousState);
                        }

                        trialEvents.InvokeTrialEndingEvent();
                        break;

                    case TrialState.Finished:
                        if (previousState != TrialState.Ending)
                        {
                            Debug.LogError("TrialState.Finished must follow TrialState.Ending - was " + previousState);
                        }
                        
                        // Counters are updated before the finished event because the module's
                        // finished listener clears activeTrial, which UpdateTrialCounters reads.
                        baseModule.UpdateTrialCounters();
                        trialEvents.InvokeTrialFinishedEvent();
                        _trialState = TrialState.Ready; //back to the start, there's no "real" TrialState.Finished
                        // The state is already Ready here. A trial started from the level checks
                        // below, or later by BeginNextTrialSequence, passes StartTrial's Ready
                        // check.
                        baseModule.CheckToEndLevel();
                        baseModule.CheckLevelTimeOut();
                        break;
                }
            }
        }

        /// <summary>
        /// Called by the module from its Awake, before Start. TrialEnding is subscribed here first,
        /// so it runs before any TrialEndingEvent handler the module adds afterwards.
        /// </summary>
        public void Initialize(ModuleSettings moduleSettings)
        {
            trialEvents = new TrialEvents();
            trialEvents.TrialEndingEvent += TrialEnding;

            feedback = new Feedback();

            TrialWrongFeedback wrong = moduleSettings.GetModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
            TrialCorrectFeedback correct = moduleSettings.GetModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);

            bool repeatSoundAfterWrong = moduleSettings.GetModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
            int wrongAnswerCountLimitDuringForceCorrect = moduleSettings.GetModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 0);

            feedback.wrong = wrong;
            feedback.correct = correct;
            feedback.repeatSoundAfterWrong = repeatSoundAfterWrong;
            // The wrong-answer limit applies only under ForceCorrect; any other mode stores 0.
            feedback.wrongAnswerCountLimitDuringForceCorrect = wrong == TrialWrongFeedback.ForceCorrect ? wrongAnswerCountLimitDuringForceCorrect : 0;
        }

        protected override void Awake()
        {
            base.Awake();
        } 

        protected virtual void Start()
        {
            SetupTrialTimeout();
        }

        /// <summary>
        /// Added only when the level sets a positive trial timeout. On timeout the trial timeout
        /// event is raised first and the trial is ended second, in subscription order.
        /// </summary>
        protected void SetupTrialTimeout()
        {
            if (baseModule.currentLevel.settings.trialSettings.trialTimeout > 0)
            {
                var trialTimeoutBehaviour = gameObject.AddComponent<TrialTimeoutBehaviour>();
                trialTimeoutBehaviour.Init(baseModule.currentLevel.settings.trialSettings);

                trialTimeoutBehaviour.timeoutEvent += trialEvents.InvokeTrialTimeOutEvent;
                trialTimeoutBehaviour.timeoutEvent += EndTrial;
            }
        }

        /// <summary>
        /// This is the normal loop back into the next trial. Nothing starts once the level has
        /// ended.
        /// </summary>
        void BeginNextTrialSequence(float delay)
        {
            if (!baseModule.levelEnded) 
            {
                StartTrial(delay);
            }
        }

        /// <summary>
        /// Requires Ready. The Active check comes first only to give a more specific message. With
        /// no adaptation the call logs and returns, leaving the state at Ready.
        /// </summary>
        internal void StartTrial(float startDelay = 0)
        {
            if (trialState == TrialState.Active)
            {
                throw new InvalidOperationException("Trial already started");
            }

            if (trialState != TrialState.Ready)
            {
                throw new InvalidOperationException("Trial not ready to be started");
            }

            if (baseModule.adaptation == null)
            {
                Debug.LogWarning("Adaptation is null while starting new trial");
                return;
            }

            StartCoroutine(StartTrialRoutine(startDelay));
        }

        /// <summary>
        /// Order matters. Level animations are waited out, the level timeout is re-checked, and
        /// only then is the next trial taken from adaptation. Items are generated and held
        /// unclickable while Starting, and become clickable only after the state is Active.
        /// </summary>
        protected internal virtual IEnumerator StartTrialRoutine(float startDelay = 0)
        {
            while (baseModule.levelAnimPlaying)
            {
                yield return null;
            }

            baseModule.CheckLevelTimeOut();
            if (baseModule.levelEnded)
            {
                yield break;
            }

            // End the level after 0.5 s rather than starting a trial with no count left.
            if (baseModule.trialCountBehaviour.GetTrialsLeft() <= 0)
            {
                Debug.LogError("No trials left when starting a new trial.");
                baseModule.EndLevel(0.5f);
                yield break;
            }

            // The module's finished listener clears activeTrial. A leftover trial means the
            // previous one never reached Finished.
            if (baseModule.activeTrial != null)
            {
                throw new InvalidOperationException("Active trial already exists");
            }

            baseModule.activeTrial = baseModule.adaptation.GetNextTrial();

            if (baseModule.activeTrial == null)
            {
                // Adaptation ran out of trials, but level was not complete -> something's wrong
                Debug.Log("Adaptation ran out of trials while starting a new trial " + Time.time);
                baseModule.EndLevel(0.5f);
                yield break;
            }

            // Starting is entered only once a trial exists, so every listener of the Starting
            // event has an activeTrial.
            trialState = TrialState.Starting;

            if (baseModule.activeTrial == null)
            {
                throw new InvalidOperationException("No active trial!");
            }

            if (startDelay > 0)
            {
                yield return new WaitForSeconds(startDelay);
            }

            //Make sure the new stimulus automatically fades in.
            if(EkapeliInstance.testRobotActive == false || EkapeliInstance.robotTimeScale <= 1) {
                // Volume goes back to full with a 0 s transition, undoing the fade-out at the end
                // of the previous trial. This is skipped for the test robot at a time scale above
                // 1, which HandleAudioSpeed routes through its own mixer.
                baseModule.trialSoundEngine.TransitionAudioMixerVolume(1f, 0f);
            }

            Trial trial = baseModule.activeTrial; //backup, because baseModule.activeTrial gets resetted

            // Per-trial click counts, replay counts and the result (back to Undetermined) are
            // cleared before any demo or item runs.
            baseModule.ResetTrialValues();

            if (trial.demo != null)
            {
                yield return StartCoroutine(RunTrialDemo(trial.demo));
            }

            activeTrialItems = baseModule.GenerateTrial();

            if(ItemsClickableStatus)
            {
                Debug.LogWarning("Items clickable status true in StartTrialRoutine");
            }

            // Items stay unclickable through the waits below until the state is Active.
            ItemsClickableStatus = false;

            if (baseModule.trialItemFactory != null)
            {
                baseModule.trialItemFactory.SetTrialItemsClickable(false);
            }
            else// Demos don't have a factory
            {
                if (baseModule.currentLevel.settings.analysisSettings.levelIntention != LevelIntention.DEMO)
                {
                    Debug.LogWarning(baseModule.name + " does not have a ItemFactory!");
                }
            }

            if (activeTrialItems == null)
            {
                Debug.LogWarning("No trial objects!");
                EndTrial();
                yield break;
            }

            while (trialAnimPlaying || baseModule.levelAnimPlaying) //could be set true in BaseModule by subclasses. Should probably be moved here, but doesn't work for PreCopy now.
            {
                yield return null; //Wait until animations finish to move to next trial
            }

            // Stamped after every wait, so the answer time excludes the start delay, the demo and
            // the animations.
            currentTrialStartedTime = Time.realtimeSinceStartup;

            // Practice trials never show the hourglass; the level timeout clock doesn't run on
            // them either.
            if (baseModule.hourGlass != null && !trial.practiceTrial)
            {
                baseModule.hourGlass.visible = true;
            }

            trialState = TrialState.Active;

            // Set after Active because SetTrialItemsClickable raises ItemsClickableEvent only in
            // the Active state.
            SetTrialItemsClickableAfterTrialActive();

            baseModule.UpdateTrialInfo();
        }

        //Basically gets the object in current trial that should be clicked - usually used to deliver info to some end node in an NPC mover etc, sometimes needed when testing clickability
        public virtual BaseTrialObject GetTargetAnswerObject(bool target = true)
        {
            return GetTargetAnswerObject(target, true);
        }

        protected virtual void SetTrialItemsClickableAfterTrialActive()
        {
            SetTrialItemsClickable(true);
        }

        /// <summary>
        /// Basically gets the object in current trial that should be clicked - usually used to deliver info to some end node in an NPC mover etc, sometimes needed when testing clickability
        /// Subclasses should override this as needed.
        /// If testClickability = true, will only return an object if it's clickable (as indicated by the gameobject tag in editor)
        /// </summary>
        public virtual BaseTrialObject GetTargetAnswerObject(bool target, bool testClickability)
        {
            // Returns the first active object whose item's isTarget equals target, skipping
            // objects with no item. Returns null when nothing matches. Without an item factory it
            // throws, so modules without one must override this.
            if (baseModule.trialItemFactory != null)
            {
                List<BaseTrialObject> objs = baseModule.trialItemFactory.activeTrialObjects;

                for (int i = 0; i < objs.Count; i++)
                {
                    BaseTrialObject go = objs[i];
                    if (go.Item == null) // Some games (e.g., ReadingLanguage) set Target as null
                        continue;

                    if (go.Item.isTarget == target)
                    {
                        if (!testClickability || !getTargetAnswerRequiresClickable || go.gameObject.IsClickable()) //Usually isTarget == isClickable so this just redundantly tests both
                        {
                            return go;
                        }
                    }
                }
            }
            else
            {
                throw new InvalidOperationException(SceneManager.GetActiveScene().name + " does not use trialItemFactory but doesn't override BaseTrialBehaviour.GetTargetAnswerObject");
            }

            return null;
        }

        //Usually not used by itself (effect does this), but used for example in some trial demos
        public virtual WispTarget GetWispTarget()
        {
            // Null when there is no clickable target or the target has no WispTarget child.
            var go = GetTargetAnswerObject(true, true);

            if(go != null)
            {
                return go.GetComponentInChildren<WispTarget>();
            }

            return null; //Not all games have a wisp, like Drawing games
        }

        /// <summary>
        /// Moves the trial to Ending, which starts the finish routine through TrialEnding. With no
        /// active trial it logs and does nothing.
        /// </summary>
        protected internal virtual void EndTrial()
        {
            if (baseModule.activeTrial == null)
            {
                Debug.LogError("No trial to end");
                return;
            }

            if(ItemsClickableStatus)
            {
                baseModule.trialBehaviour.SetTrialItemsClickable(false); //Then just confirm whether some behaviours assume items are still clickable - some penalties for example? Risky.
            }

            // The trial counter receives the result as it stands. The Undetermined-to-Skipped
            // replacement below is what the Ending listeners see, including
            // adaptation.TrialFinished.
            baseModule.trialCountBehaviour.EndTrial(baseModule.trialResult);

            if (baseModule.hourGlass != null) baseModule.hourGlass.EndTrial();

            if (baseModule.replayButton != null) baseModule.replayButton.SetActive(false);

            if (baseModule.trialResult == TrialResult.Undetermined)
            {
                // Result has not been set -> trial has been skipped in some way
                baseModule.trialResult = TrialResult.Skipped;
            }
            trialState = TrialState.Ending;
        }

        /// <summary>
        /// Default trial ending behaviour, also subscribed to the event of the same name, and activates the rest of the flow - should not be overriden, use the TrialEndingEvent Instead
        /// </summary>
        protected void TrialEnding()
        {
            // Runs as the first TrialEndingEvent handler. The finish routine yields a frame before
            // anything else, so the module's Ending listener has run by then.
            if(ItemsClickableStatus)
            {
                Debug.LogWarning("Trial items still clickable in TrialEnding");
                SetTrialItemsClickable(false);
            }

            StartCoroutine(TrialFinishedRoutine());
        }

        /// <summary>
        /// Sequence: end animations and item removal, then at most about 2 s of trailing trial
        /// sound (1 s wait plus 1 s fade), then the inter-trial delay before the next trial.
        /// </summary>
        IEnumerator TrialFinishedRoutine()
        {
            yield return null; // Wait one frame to make sure the last popup has closed

            yield return StartCoroutine(PlayTrialEndAnimationRoutine());

            // We don't want to yield directly for this, since at this point items are still active and creative wispwork may
            // take seven seconds, thus still blocking the trial there even after feedback's sound has ended. This is a bit ugly. PASTA
            if (baseModule.trialSoundEngine.IsPlaying()) {
                yield return StartCoroutine( WaitForTrialSound( 1.0f, 1.0f ) );
            }

            float timeBetweenTrials = defaultTrialDelay;
            if (feedback.HasWrongTrialFeedback && baseModule.trialResult == TrialResult.Wrong)
            {
                // Wait a little bit for wrong result feedback sound to play -> otherwise will play with correct trial -sound
                timeBetweenTrials += 0.3f;
            }

            TrialFinished(timeBetweenTrials);
        }

        /// <summary>
        /// Clears the queue so nothing new starts, then waits up to waitTime for the current sound.
        /// If the sound ends within that wait, the volume is left untouched. Otherwise the mixer
        /// fades to 0 over audioFadeoutTime, all sounds are stopped, and full volume is restored.
        /// </summary>
        IEnumerator WaitForTrialSound(float waitTime, float audioFadeoutTime)
        {
            float soundWaitTime = 0f;

            baseModule.trialSoundEngine.ClearQueue( true );

            // Wait for the sound to finish first.
            while (baseModule.trialSoundEngine.IsPlaying() && soundWaitTime < waitTime)
            {
                soundWaitTime += Time.deltaTime;
                yield return null;
            }

            if ( ! baseModule.trialSoundEngine.IsPlaying() )
            {
                // New stimulus has started playing, no need to lower volume.
                yield break;
            }

            if( EkapeliInstance.testRobotActive == false || EkapeliInstance.robotTimeScale <= 1) {
                baseModule.trialSoundEngine.TransitionAudioMixerVolume( 0f, audioFadeoutTime);
            }

            soundWaitTime = 0f;

            while (baseModule.trialSoundEngine.IsPlaying() && soundWaitTime < audioFadeoutTime)
            {
                soundWaitTime += Time.deltaTime;
                yield return null;
            }

            // Stops the sounds whether or not the fade finished, so the next stimulus starts on a
            // silent engine at full volume.
            baseModule.trialSoundEngine.StopAllSounds(false);

            if(EkapeliInstance.testRobotActive == false || EkapeliInstance.robotTimeScale <= 1) {
                baseModule.trialSoundEngine.TransitionAudioMixerVolume(1f, 0f);
            }
        }

        /// <summary>
        /// Waits for item animations, then fades the items out. It then polls every 0.1 s, up to 10
        /// s (100 polls), for the items to leave before forcing a reset.
        /// </summary>
        protected virtual IEnumerator PlayTrialEndAnimationRoutine()
        {
            while (trialAnimPlaying)
            {
                yield return null; //If a trial item has some animation, and we just skip it, it will still continue with some logic and go broke if object disappears
            }

            //Trial items tend to animate on their own now, so we can't set this false - otherwise proximity triggers inactive and fails. They get hidden in the animation anyway.

            //Clickability smt. done at trial finish event                           

            bool showCorrect = baseModule.trialResult == TrialResult.CorrectOnFirst ? feedback.HasCorrectTrialFeedback : feedback.HasWrongTrialFeedback;

            // showCorrect follows the correct-feedback setting after CorrectOnFirst. For any other
            // result, including Skipped and Canceled, it follows the wrong-feedback setting.
            yield return StartCoroutine(baseModule.HideTrialItemsAfterDelay(showCorrect, 0.66f));


            //Remove objects if needed, may need to wait until animations finish
            float maxWait = 10; //Some have rapid flashing animations, so can't wait too long
            float waitInterval = 0.1f;
            var waitFor = new WaitForSeconds(waitInterval);

            while (baseModule.HasIngameItems()) //Wait for the items to be removed (they disappear after an animation) - could use an event system to get rid of this check, but this works
            {
                yield return waitFor;

                maxWait -= waitInterval;

                if(maxWait <= 0)
                {
                    Debug.LogError("Waited too long for items to disappear");
                    RemoveTrialItems();
                    break;
                }
            }
        }

        /// <summary>
        /// Finished is entered and immediately turned back into Ready inside the setter. The next
        /// trial starts only if that setter's level checks didn't end the level.
        /// </summary>
        void TrialFinished(float timeBetweenTrials = 0)
        {
            trialState = TrialState.Finished;

            if (!baseModule.levelEnded)
            {
                BeginNextTrialSequence(timeBetweenTrials);
            }
            else
            {
                //Trial items animate out, so they could be active while the level ends, leading to errors - tested with the bugs
                if (baseModule.trialItemFactory != null && baseModule.trialItemFactory.activeTrialObjects.Count > 0)
                {
                    Debug.LogWarning(String.Format("Found active trial objects after level ending - count: {0} (module {1})", baseModule.trialItemFactory.activeTrialObjects.Count, baseModule.name));
                }
            }
        }

        //"Time spent after activating the trial" - this version counts the post-trial animation so should be used only for the time the user is able to click - used for example to record answuer time
        internal float GetCurrentTrialTime()
        {
            // Returns 0 before the first trial and after the finished listener clears activeTrial.
            // It uses realtime, so Time.timeScale doesn't affect it.
            if (currentTrialStartedTime <= 0 || baseModule.activeTrial == null)
            {
                return 0.0f;
            }
            return Time.realtimeSinceStartup - currentTrialStartedTime;
        }

        protected void RemoveTrialItems()
        {
            if (baseModule.trialItemFactory != null)
            {
                baseModule.trialItemFactory.ResetTrialItems();
            }
        }

        /// <summary>
        /// ItemsClickableStatus records the request even outside Active, but ItemsClickableEvent is
        /// raised only in Active. Without a factory nothing changes and the status keeps its old
        /// value.
        /// </summary>
        internal virtual void SetTrialItemsClickable(bool clickable)
        {
            if (baseModule.trialItemFactory != null)
            {
                if(ItemsClickableStatus == clickable)
                {
                    Debug.LogWarning("Items clickable status is already " + clickable);
                }

                baseModule.trialItemFactory.SetTrialItemsClickable(clickable);

                //Even if no item factory, items could still be unclickable/clickable - should we have a way to invoke this event there as well?
                if (trialState == TrialState.Active)
                {
                    trialEvents.InvokeItemsClickableEvent(clickable);
                }
                else
                {
                    Debug.LogWarning(String.Format("Trying to set trial items clickable status to {0} in state {1}", clickable, trialState));
                }

                ItemsClickableStatus = clickable;
            }
            else
            {
                if (baseModule.currentLevel.settings.analysisSettings.levelIntention != LevelIntention.DEMO)
                {
                    Debug.LogWarning(baseModule.name + " does not have a ItemFactory!");
                }
            }
        }

        /// <summary>
        /// Loads the TrialDemoShower prefab from Resources on every call, waits for its demo to
        /// finish, then destroys the instance.
        /// </summary>
        protected internal virtual IEnumerator RunTrialDemo(Trial trialDemo)
        {
            var prefab = Resources.Load<GameObject>("TrialDemoShower");
            GameObject o = Instantiate(prefab);
            var demoScript = o.GetComponent<TrialDemoShower>();
            yield return demoScript.StartCoroutine(demoScript.RunDemo(trialDemo));
            Destroy(o);
        }

        /// <summary>
        /// Stops this behaviour's coroutines (trial start, finish and sound waits), so no further
        /// trial starts. The trial state is left as it is.
        /// </summary>
        public virtual void AbortLevel()
        {
            StopAllCoroutines();
            if(baseModule != null && baseModule.trialItemFactory != null)
            {
                baseModule.trialItemFactory.SetTrialItemsClickable(false); //Is this really needed?
            }
        }
    }
}
