/*
 * Runs the flow trial game, where a worm eats the items the player clicks while the camera trails
 * it and an avatar reacts. Awake spawns extra background decor, places the worm and submarine and
 * restores the worm's stored progress. Start finds the avatar animator and starts the level
 * instructions. FadeAndResetTrialItem queues the item being clicked for a single coroutine that
 * feeds the worm one item at a time. GenerateTrial refuses to run while that queue is busy, and
 * the ending routine waits for it before the victory sequence.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;
using QuateVia.player;
using Prime31.GoKitLite;
using Random = UnityEngine.Random;

#pragma warning disable 0649

namespace QuateVia.ingame.flowgame
{
    public class FlowGame : BaseTrialGame
    {
        internal static readonly float DEFAULT_CAMERA_SPEED = 0.175f;

        [Header("FlowGame")]
        public GameObject submarine;
        public Worm worm;
        public AudioClip subEngineSound;
        public AudioClip subEngineStartSound;
        public GameObject engineBubbles;

        internal float cameraSpeed = DEFAULT_CAMERA_SPEED;
        /// <summary>
        /// Counts the targets clicked in this level; OnDestroy adds it to the player's
        /// flowGameProgress counter.
        /// </summary>
        public int levelProgress;

        private Animator avatarAnimator;

        private string[] correctAnimationTriggers = new string[] { "Correct1", "Correct2", "Correct3" };
        private string[] wrongAnimationTriggers = new string[] { "Wrong1", "Wrong2", "Wrong3" };

        /// <summary>
        /// Clicked items waiting for the worm; eatingRoutine stays set while EatRoutine drains this
        /// queue.
        /// </summary>
        private Queue<EatableTarget> eatingQueue = new Queue<FlowGame.EatableTarget>();
        private Coroutine eatingRoutine = null;

        protected override void Awake()
        {
            base.Awake();
            GenerateBackgroundDecors();

            worm.gameObject.SetLogicalPosition(
                RandRange.RandFloat(-0.3f, 0.3f), 
                RandRange.RandFloat(-0.3f, 0.3f)
            );
            worm.gameObject.SetObjectLayer(ObjectLayer.Background);
            worm.transform.position -= new Vector3(0, 0, 0.01f);
            
            // Loads the stored progress, defaulting to 0; Start calls UpdateProgress so the worm
            // shows it.
            worm.Progress = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.flowGameProgress, 0);
            submarine.SetLogicalPosition(-0.65f, 0.65f);
        }

        protected override void Start()
        {
            base.Start();

            GameObject avatarGameObject = PlayerAvatar.FindActivePlayerAvatar();
            if (avatarGameObject != null)
            {
                avatarAnimator = avatarGameObject.GetComponent<PlayerAvatar>().ModelInstance.GetComponent<Animator>();
            }
            else
            {
                Debug.LogWarning("Avatar not found. Animations will not work.");
            }

            worm.UpdateProgress();

            PlayLevelInstructionsAndStartTrial(0.5f);
        }

        /// <summary>
        /// Limits growth only: if any axis exceeds 1, body axes are capped at 1.25 and head axes at
        /// 1.4, so (1.5, 0.8, 1.1) on the body becomes (1.25, 0.8, 1.1). Other body parts and
        /// shrinking values pass through unchanged, and the result is always true.
        /// </summary>
        public override bool OnAvatarScale(ref Vector3 scaleMul, AvatarBodyPart bodyPart)
        {
            // Limit avatar scaling
            if (scaleMul.x > 1f || scaleMul.y > 1f || scaleMul.z > 1f)
            {

                if (bodyPart == AvatarBodyPart.Body)
                {
                    scaleMul.x = Mathf.Min(scaleMul.x, 1.25f);
                    scaleMul.y = Mathf.Min(scaleMul.y, 1.25f);
                    scaleMul.z = Mathf.Min(scaleMul.z, 1.25f);
                }
                else if (bodyPart == AvatarBodyPart.Head)
                {
                    scaleMul.x = Mathf.Min(scaleMul.x, 1.4f);
                    scaleMul.y = Mathf.Min(scaleMul.y, 1.4f);
                    scaleMul.z = Mathf.Min(scaleMul.z, 1.4f);
                }
            }

            return true;
        }

        /// <summary>
        /// Adds two copies each of the scene objects named FishSchool and DustCloud under the same
        /// parent; a name that is not found is skipped.
        /// </summary>
        private void GenerateBackgroundDecors()
        { 
            PrefabCount<GameObject, int> goItem1 = new PrefabCount<GameObject, int>(GameObject.Find("FishSchool"), 2);
            PrefabCount<GameObject, int> goItem2 = new PrefabCount<GameObject, int>(GameObject.Find("DustCloud"), 2);
            
            foreach (PrefabCount<GameObject, int> item in new PrefabCount<GameObject, int>[] { goItem1, goItem2})
            {
                if (item.prefab)
                {
                    for (int i = 0; i < item.count; i++)
                    {
                        var newItem = Instantiate(item.prefab);
                        newItem.transform.parent = item.prefab.transform.parent;
                    }
                }
            }
        }

        /// <summary>
        /// Test level: 4 trials of 2 to 8 items with multiplier 2, pseudo-random adaptation with
        /// itemOccurs 1, a radial score meter and the shared feedback test settings.
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            var level = new GameLevel("FlowGame");
            level.settings.trialSettings.soundFolder = GameSettings.DefaultSoundFolder;

            level.settings.adaptationSettings.maxItems = 8;

            level.settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
            level.settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 1);

            level.settings.adaptationSettings.trialCount = 4;
            level.settings.adaptationSettings.minItems = 2;
            level.settings.adaptationSettings.maxItems = 8;
            
            level.settings.adaptationSettings.itemCountMultiplier = 2;

            level.settings.rewardSettings.scoreMeterType = ScoreMeterType.RADIAL_BOTH;
            
            ApplyFeedbackTestSettings(level);
            return level;
        }

        /// <summary>
        /// Pulls the main camera toward the worm at a speed that grows with distance. The X gap is
        /// scaled by aspect to measure distance, each gap is multiplied by that distance and
        /// cameraSpeed, and X is divided back by aspect. For example, a 0.2 gap at aspect 1 and
        /// default speed moves 0.2 × 0.2 × 0.175 = 0.007 units per second. The result is clamped,
        /// with the lower Y limit raised by 0.1 when a score bar exists.
        /// </summary>
        private void LateUpdate() 
        {
            if (Game.Paused)
            {
                return;
            }

            float _x = Camera.main.gameObject.GetLogicalPositionX();
            float _y = Camera.main.gameObject.GetLogicalPositionY();
            
            float _distanceX = worm.gameObject.GetLogicalPositionX() - _x;
            float _distanceY = worm.gameObject.GetLogicalPositionY() - _y;
            
            _distanceX *= Camera.main.aspect;
            
            float _distance = Mathf.Sqrt(_distanceX * _distanceX + _distanceY * _distanceY);
            
            _distanceX *= _distance * cameraSpeed;
            _distanceY *= _distance * cameraSpeed;
            
            _x += _distanceX / Camera.main.aspect * Time.deltaTime;
            _y += _distanceY * Time.deltaTime;
            
            float bottomMargin = scoreBar != null ? 0.1f : 0f;
            
            _x = Mathf.Clamp(_x, -0.2f, 0.2f);
            _y = Mathf.Clamp(_y, -0.1f + bottomMargin, 0.2f);
            Camera.main.gameObject.SetLogicalPosition(_x, _y);
        }

        protected override void OnDestroy() 
        {
            // Progress is saved only when Game.Exited is false; all sounds stop if the worm ended
            // in its EATEN state.
            if (!Game.Exited)
            {
                PlayerHandler.CurrentPlayer.progress
                    .ChangeCounter(ProgressID.flowGameProgress, levelProgress);
                if (worm.State == Worm.WormState.EATEN)
                {
                    SoundEngine.Instance.StopAllSounds(true);
                }
            }
            
            base.OnDestroy();
        }

        /// <summary>
        /// Only the object whose click is being handled is taken over; any other item gets the base
        /// fade. The clicked object goes to the worm. It is eaten as correct when it is a target or
        /// when wrong-trial feedback is off, and it adds 1 to worm progress only when this click
        /// finishes a trial answered correctly on the first try.
        /// </summary>
        protected internal override void FadeAndResetTrialItem(GameObject go, bool destroy, float fadeTime, float waitTime)
        {
            var behaviour = itemBehaviour as FlowItemBehaviour;
            var clickedObject = behaviour.CurrentlyClickedObject;
            
            if (clickedObject != null && object.ReferenceEquals(clickedObject.gameObject, go))
            {
                // && binds tighter than ||, so a wrong click ends the trial only when clicking
                // after a wrong answer is not allowed.
                var isTrialCompleted = !itemBehaviour.HasMoreCorrectAnswers() 
                    || trialItemFactory.activeTrialObjects.Count == 0 
                    || !trialBehaviour.feedback.AllowClickingAfterWrong && !clickedObject.Item.isTarget;

                var isCorrectOnFirst = trialResult == TrialResult.CorrectOnFirst;
                var doEat = clickedObject.Item.isTarget || !trialBehaviour.feedback.HasWrongTrialFeedback;

                Eat(clickedObject, doEat, isTrialCompleted && isCorrectOnFirst ? 1 : 0);

                // Holds the ending routine back until EatRoutine clears the flag.
                if (isTrialCompleted)
                    levelAnimPlaying = true;
            }
            else 
            {
                base.FadeAndResetTrialItem(go, destroy, fadeTime, waitTime);
            }
        }

        /// <summary>
        /// Queue.Contains uses EatableTarget.Equals over all three fields, so the same object with
        /// another flag or increment is still queued.
        /// </summary>
        private void Eat(BaseTrialObject trialObject, bool isCorrect, int wormProgressIncrement)
        {
            var eatableTarget = new EatableTarget
            {
                target = trialObject,
                isCorrect = isCorrect,
                wormProgressIncrement = wormProgressIncrement
            };

            if (!eatingQueue.Contains(eatableTarget))
            {
                eatingQueue.Enqueue(eatableTarget);
            }
            else
            {
                Debug.LogWarning("Trying add duplicate target to the eating queue: " + trialObject);
            }

            if (eatingRoutine == null)
            {
                eatingRoutine = StartCoroutine(EatRoutine());
            }
        }

        /// <summary>
        /// Waits a frame, hands one item to the worm and waits until the worm is IDLE again, so
        /// items are eaten one at a time in click order. Once the queue is empty it clears
        /// eatingRoutine and levelAnimPlaying, which unblocks GenerateTrial and the ending routine.
        /// </summary>
        private IEnumerator EatRoutine()
        {
            while (eatingQueue.Count > 0)
            {
                yield return null;
                var queuedTarget = eatingQueue.Dequeue();
                worm.EatItem(queuedTarget.target, queuedTarget.isCorrect, queuedTarget.wormProgressIncrement);

                while (worm.State != Worm.WormState.IDLE)
                {
                    yield return null;
                }
            }

            eatingRoutine = null;
            levelAnimPlaying = false;
        }

        /// <summary>
        /// Throws while eating is queued or running, instead of starting a trial over unfinished
        /// animations.
        /// </summary>
        protected internal override List<TrialItem> GenerateTrial()
        {
            if (eatingQueue.Count > 0 || eatingRoutine != null)
            {
                throw new System.InvalidOperationException("Starting a new trial but the previous eating animations have not finished yet!");
            }

            SetTrialInstruction();
            trialItemFactory.GenerateTrial(activeTrial, itemBehaviour.ItemClicked);
            PlayTrialInstruction(0);

            return activeTrial.Items;
        }

        public void PlayAvatarReaction(bool answerCorrect)
        {
            if(avatarAnimator == null) 
                return;

            var triggers = answerCorrect ? correctAnimationTriggers : wrongAnimationTriggers;
            // Integer Random.Range excludes its maximum, so any of the three triggers can be
            // chosen.
            var trigger = triggers[Random.Range(0, triggers.Length)];
            avatarAnimator.ResetTrigger(trigger);
            avatarAnimator.SetTrigger(trigger);
        }

        /// <summary>
        /// Returns at once for a skipped level. Otherwise it waits for eating to finish, plays the
        /// victory dance and tweens the submarine up over 10 seconds after a 0.2 s delay. It also
        /// sends the worm after a new object at Y 5 with doubled tracking speed. After 3.25 s the
        /// bubbles and engine loop start, and a second later the loop fades out over 3 s and is
        /// stopped.
        /// </summary>
        protected override IEnumerator PlayEndingAnimationRoutine()
        {
            if (levelWasSkipped)
            {
                yield break;
            }

            while (eatingQueue.Count > 0 || levelAnimPlaying)
            {
                yield return null;
            }

            bool didOK = true;
            if (didOK)
            {
                PlayVictorySequence(true, avatarAnimator, "Dance");
            }

            GoKitLite.instance.positionTo(submarine.transform, 10.0f, 
                        new Vector3(-0.75f, 1.85f, submarine.transform.position.z), false)
                        .setDelay(0.2f).setEaseFunction(GoKitLiteEasing.Elastic.EaseInOut);
            GameObject offscreenTarget = new GameObject("Offscreen Target");
            offscreenTarget.transform.position = new Vector3(0.0f, didOK ? 5.0f : -5.0f, worm.transform.position.z);
            worm.Target = offscreenTarget;
            worm.trackingSpeed *= 2;

            yield return new WaitForSeconds(3.25f);
            engineBubbles.SetActive(true);
            var engineSound = SoundEngine.Instance.PlayLoop(subEngineSound, 0.0f, 1.0f);
            this.StartCoroutine(FadeSound(engineSound, 0.5f, 1.25f));
            SoundEngine.Instance.Play(subEngineStartSound, 0.5f, 1.0f);
            
            yield return new WaitForSeconds(1.0f);
            
            yield return this.StartCoroutine(FadeSound(engineSound, 0.0f, 3.0f, true));
        }

        /// <summary>
        /// Eases the volume from its starting value to the target with SmoothStep, e.g. halfway
        /// through a fade from 0 to 0.5 it is 0.25, then sets the exact target; a zero duration
        /// jumps straight there.
        /// </summary>
        private IEnumerator FadeSound(PlayingSound sound, float targetVolume, float duration, bool stopWhenDone = false)
        {            
            float timer = 0.0f;
            float startVolume = sound.volume;

            while (timer < duration)
            {
                sound.volume = Mathf.SmoothStep(startVolume, targetVolume, timer / duration);
                timer += Time.deltaTime;
                yield return null;
            }
            sound.volume = targetVolume;
            
            if (stopWhenDone)
            {
                sound.Stop();
            }
        }

        /// <summary>
        /// Queue entry for one item to eat. GetHashCode calls target.GetHashCode, so it needs a
        /// non-null target.
        /// </summary>
        private struct EatableTarget : IEquatable<FlowGame.EatableTarget>
        {
            public BaseTrialObject target;
            public bool isCorrect;
            public int wormProgressIncrement;

            public bool Equals(EatableTarget other)
            {
                return (target == other.target) && (isCorrect == other.isCorrect) 
                        && (wormProgressIncrement == other.wormProgressIncrement);
            }

            public override int GetHashCode()
            {
                int hash = 13;
                hash = hash * 7 + target.GetHashCode();
                hash = hash * 7 + isCorrect.GetHashCode();
                hash = hash * 7 + wormProgressIncrement.GetHashCode();
                return hash;
            }
        }
    }
}
