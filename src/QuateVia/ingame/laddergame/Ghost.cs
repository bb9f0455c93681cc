/*
 * Moves a ghost through a ladder game as a chain of tweened phases. Climb, ClimbTop, Fall and
 * MoveTo each hand a target to MoveGhost and then wait until State is IDLE again. MoveGhost
 * records currentMoveType and starts a horizontal move. Every phase ends in GhostMoveCompleted,
 * which uses currentMoveType and State to start the next phase (a floor climb, a fall with a stun,
 * or a move to another ladder) or to return to IDLE. While the adhd effects flag is on, speed is
 * 1.5 times the base speed and the jump animation is locked out. Once game.levelEnded is set,
 * completions stop changing State, so the waiting coroutines keep waiting.
 */
using System.Collections;
using QuateVia;
using QuateVia.sound;
using Prime31.GoKitLite;
using UnityEngine;
using WrapMode = UnityEngine.WrapMode;

namespace QuateVia.ingame.laddergame
{
    public class Ghost : MonoBehaviour 
    {
		private bool _playAdhdEffects;
		private GhostState _state;
		private bool _jumping;
		/// <summary>
		/// Holds the follow-up for the current request. CLIMB and FALL are reset to NONE once they
		/// are dispatched, so the next completion ends in IDLE. CLIMB_TOP stays set for the whole
		/// chain of moves.
		/// </summary>
		private MoveType currentMoveType;

		/// <summary>
		/// Base speed in world units per second. Every tween duration is its distance divided by
		/// Speed.
		/// </summary>
		[SerializeField] private float ghostMoveSpeed = 2.0f;

        public LadderGame game;
		public GhostEyes eyes;
        public AudioClip fallingSound;

        [SerializeField] private AudioClip adhdAudioEffect;
		[SerializeField] private Animation rootAnimation;
		[SerializeField] private ParticleSystem adhdPartices;
        [SerializeField] private ParticleSystem stunnedParticles;
        [SerializeField] private Animation stunnedAnimation;

        [Header("Animations")]
        [SerializeField] private AnimationClip adhdAnimation;
        [SerializeField] private AnimationClip jumpingAnimation;

        /// <summary>
        /// With the default base of 2, Speed is 3 while adhd effects play.
        /// </summary>
        public float Speed {
            get {
                if (PlayAdhdEffects) {
                    return ghostMoveSpeed * 1.5f;
                } else {
                    return ghostMoveSpeed;
                }
            }
        }

		public GhostState State {
			get {
				return _state;
			}
			private set {
				_state = value;
			}
		}

		public bool PlayAdhdEffects {
			get {
				return _playAdhdEffects;
			}
			set {
				// Effects run only when the value changes, so setting the same value again does
				// not replay the sound or restart the clip.
				if(value != _playAdhdEffects) {
					_playAdhdEffects = value;
					if(value) {
						IsJumping = false;

						if(adhdAudioEffect != null) {
							SoundEngine.Instance.Play(adhdAudioEffect);
						}
                        rootAnimation.Play(adhdAnimation.name);
						adhdPartices.loop = true;
						adhdPartices.Play();
					} else {
                        // Stopping, rewinding and sampling the clip puts the pose back at its
                        // first frame. The tint of the first child SpriteRenderer is then reset to
                        // white.
                        rootAnimation.Stop(adhdAnimation.name);
                        rootAnimation.Rewind(adhdAnimation.name);
                        rootAnimation.Sample();
                        this.GetComponentInChildren<SpriteRenderer>().color = Color.white;
						// The particle system is not stopped. It only stops looping.
						adhdPartices.loop = false;
					}
				}
			}
		}

        public bool IsJumping {
            get {
                return _jumping;
            }
            set {
                // Changes are ignored while adhd effects are on, and also when the value is
                // unchanged.
                if(!PlayAdhdEffects && _jumping != value) {
                    _jumping = value;
                    if(value) {
                        rootAnimation.Play(jumpingAnimation.name);
                    } else {
                        // Ending a jump does not stop the clip. With WrapMode.Once it ends after
                        // its current play.
                        rootAnimation.wrapMode = WrapMode.Once;
                    }
                }
            }
        }

        /// <summary>
        /// Stun lasts 1.5 s, and the eyes spin for the same time. The particles are restarted only
        /// when stunnedAnimation is assigned.
        /// </summary>
        public IEnumerator PlayStunEffect()
        {
            if (stunnedAnimation != null)
            {
                stunnedParticles.Clear();
                stunnedParticles.Play();
                stunnedAnimation.Stop();
                stunnedAnimation.Rewind();
                stunnedAnimation.Play();
            }
            eyes.Spin(1.5f);
            yield return new WaitForSeconds(1.5f);
        }

        public bool GhostIdle()
        {
            return State == GhostState.IDLE;
        }

        /// <summary>
        /// The target is always game.ClickedItem. The coroutine finishes when the move chain sets
        /// IDLE.
        /// </summary>
        protected internal IEnumerator Climb()
        {
            MoveGhost(game.ClickedItem.gameObject, MoveType.CLIMB);
            while (!GhostIdle())
                yield return null;
        }

        /// <summary>
        /// Waits half a second first. Adhd effects stay on for the whole multi-floor chain and are
        /// turned off once the ghost is idle.
        /// </summary>
        protected internal IEnumerator ClimbTop()
        {
            yield return new WaitForSeconds(0.5f);
            PlayAdhdEffects = true;
            MoveGhost(game.ClickedItem.gameObject, MoveType.CLIMB_TOP);
            while (!GhostIdle())
                yield return null;
            PlayAdhdEffects = false;
        }

        protected internal IEnumerator Fall()
        {
            MoveGhost(game.ClickedItem.gameObject, MoveType.FALL);
            while (!GhostIdle())
                yield return null;
        }

        /// <summary>
        /// A hop up by 1/3 unit (half of the 2/3 floor height) eases out, then a drop of the same
        /// distance eases in, then the stun plays. At Speed 2 each half takes about 0.17 s.
        /// </summary>
        private IEnumerator PlayGhostFalling()
        {
            // In the wrong state this only logs, then still reports completion so the chain keeps
            // going.
            if(State != GhostState.FALLING) {
                Debug.LogError("Unexpected ghost state: " + State);
            } else {
                var climbingDistance = (2.0f / 3.0f) / 2;
                var climbingTween = GoKitLite.instance.positionTo(transform, climbingDistance / Speed, transform.position + Vector3.up * climbingDistance);
                climbingTween.setEaseFunction(GoKitLiteEasing.Quintic.EaseOut);
                while(GoKitLite.instance.isTweenActive(climbingTween.getId()))
                    yield return null;

                // Position is read after the hop, so the drop ends at the starting height.
                var fallingTween = GoKitLite.instance.positionTo(transform, climbingDistance / Speed, transform.position + Vector3.down * climbingDistance);
                fallingTween.setEaseFunction(GoKitLiteEasing.Quintic.EaseIn);
                // The falling sound is skipped when the trial feedback repeats a sound after a
                // wrong answer.
                if (!game.trialBehaviour.feedback.repeatSoundAfterWrong)
                {
                    SoundEngine.Instance.Play(fallingSound);
                }
                while (GoKitLite.instance.isTweenActive(fallingTween.getId()))
                    yield return null;
                yield return StartCoroutine(PlayStunEffect());
            }
            GhostMoveCompleted(transform);
        }

        public IEnumerator MoveTo(GameObject target)
        {
            MoveGhost(target, MoveType.NONE);
            while (!GhostIdle())
                yield return null;
        }

        /// <summary>
        /// Requests are dropped unless the ghost is idle. Off the last floor the target is snapped
        /// to the closest ladder. On the last floor only the target's x is used, and y and z stay
        /// the same.
        /// </summary>
        private void MoveGhost(GameObject target, MoveType type)
        {
            if(State != GhostState.IDLE) return;
            
            Vector3 pos;
            var floor = game.GetFloor(game.CurrentFloorId);
            bool lastFloor = floor.IsLastFloor;
            if (!lastFloor) {
                pos = game.FindClosestLadder(target.transform.position);
            } else {
                pos = new Vector3(target.transform.position.x, transform.position.y, transform.position.z);
            }
            currentMoveType = type;
            StartCoroutine(PlayGhostHorizontalMoving(pos));
        }

        /// <summary>
        /// Called at the end of every phase. It either sets IDLE or starts the next phase.
        /// </summary>
        private void GhostMoveCompleted(Transform objTransform)
        {
            if(game.levelEnded) {
                return;
            }
            
            if(currentMoveType == MoveType.NONE) {
                State = GhostState.IDLE;
            } else if(currentMoveType == MoveType.CLIMB) {
                currentMoveType = MoveType.NONE;
                StartCoroutine(PlayGhostClimbing());
            } else if(currentMoveType == MoveType.FALL) {
                currentMoveType = MoveType.NONE;
                State = GhostState.FALLING;
                StartCoroutine(PlayGhostFalling());
            } else if(currentMoveType == MoveType.CLIMB_TOP) {
                // CLIMB_TOP alternates phases. Finishing a horizontal move (MOVING) starts a
                // climb. Finishing a climb (CLIMBING) either stops on the last floor or moves to
                // the closest ladder, which then leads to another climb.
                if(State == GhostState.CLIMBING) {
                    var floor = game.GetFloor(game.CurrentFloorId);
                    // A missing floor sets IDLE, so the coroutines waiting on GhostIdle still
                    // finish.
                    if(floor == null) {
                        Debug.LogError("Cannot find last floor: " + game.CurrentFloorId);
                        currentMoveType = MoveType.NONE;
                        State = GhostState.IDLE;
                        return;
                    }
                    if (floor.IsLastFloor)
                    {
                        currentMoveType = MoveType.NONE;
                        State = GhostState.IDLE;
                    }
                    else
                    {
                        var left = game.FindClosestLadder(transform.position);
                        StartCoroutine(PlayGhostHorizontalMoving(left));
                    }
                } else if(State == GhostState.MOVING) {
                    StartCoroutine(PlayGhostClimbing());
                }
            }
        }
        
        private IEnumerator PlayGhostClimbing()
        {
            // The floor id goes up before the tween starts, so it already names the new floor when
            // the climb completes.
            game.CurrentFloorId++;
            State = GhostState.CLIMBING;
            // One floor is 2/3 unit high at linear speed. At Speed 2 it takes 1/3 s.
            var tweenId = GoKitLite.instance.positionTo(
                transform, 
                (2.0f / 3.0f) / Speed, 
                transform.position + Vector3.up * (2.0f / 3.0f))
                .setEaseFunction(GoKitLiteEasing.Linear.EaseNone).getId();
            while (GoKitLite.instance.isTweenActive(tweenId))
                yield return null;
            GhostMoveCompleted(transform);
        }

        private IEnumerator PlayGhostHorizontalMoving(Vector3 position)
        {
            State = GhostState.MOVING;
            var diff = Mathf.Abs(transform.position.x - position.x);
            // When the ghost is already aligned, it completes at once within the same call, with
            // no tween.
            if (diff <= Mathf.Epsilon)
            {
                GhostMoveCompleted(transform);
            }
            else
            {
                // The duration scales with distance, so the speed is constant. For example, 1 unit
                // at Speed 2 takes 0.5 s.
                var tweenId = GoKitLite.instance.positionTo(transform, diff / Speed, 
                    position)
                    .setEaseFunction(GoKitLiteEasing.Linear.EaseNone).getId();
                while (GoKitLite.instance.isTweenActive(tweenId))
                    yield return null;
                GhostMoveCompleted(transform);
            }
        }

        
        public enum GhostState
        {
            IDLE,
            MOVING,
            CLIMBING,
            FALLING
        }

        public enum MoveType
        {
            NONE,
            CLIMB,
            FALL,
            CLIMB_TOP
        }
    }
}
