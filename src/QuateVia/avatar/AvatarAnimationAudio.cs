/*
 * Plays footstep sounds when the avatar's animation signals a step. On an object with a
 * PlayerAvatar, Start copies its clips and settings to a new instance on the avatar's model and
 * destroys itself. The copy then does the playback in FootStepBegin.
 */
using System;
using QuateVia.levelselector.map;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.avatar
{
	public class AvatarAnimationAudio : MonoBehaviour
	{
		private static int AVATAR_ANIMATION_SPEED_FLOAT_ID = Animator.StringToHash("Speed");

		public AudioClip[] footStepAudio;
		public AudioClip giantStepAudio;

		[Range(0,1)]
		public float footStepVolume = 1;

		private int footStepIndex;

		public bool playFootSteps = true;

		private MapScreen map;
		private PlayingSound lastPlayedSound;
		private Animator avatarAnimator;

		void Start()
		{
			PlayerAvatar avatar = GetComponent<PlayerAvatar>();
			if ( avatar != null ) {
				AvatarAnimationAudio newInstance =  avatar.ModelInstance.AddComponent<AvatarAnimationAudio>();
				// Copies into a fresh array so the new instance does not share this array.
				newInstance.footStepAudio = new AudioClip[footStepAudio.Length];

				for ( int i = 0; i < footStepAudio.Length; i++ ) {
					newInstance.footStepAudio[i] = footStepAudio[i];
				}

				newInstance.giantStepAudio = giantStepAudio;
				newInstance.playFootSteps = playFootSteps;
				newInstance.footStepVolume = footStepVolume;

				Destroy( this ); 
			}
			avatarAnimator = GetComponentInChildren< Animator > ();
			map = FindObjectOfType(typeof ( MapScreen ) ) as MapScreen;
		}


		// Currently does nothing, we use the single velocity based.
		public virtual void FootStep ( int stepId ){
			
		}

		public virtual void FootStepEnd ( int stepId ){
			
		}

		public virtual void FootStepBegin ( int stepId ){
			if ( playFootSteps && footStepAudio != null ) {
				if( footStepAudio.Length > 0 ) {
					if( map == null || !map.GiantMode ) {
						// A step is skipped while the last played sound is still playing.
						if ( lastPlayedSound == null || !lastPlayedSound.isPlaying ) {
							float stepVolume = footStepVolume;

							if ( avatarAnimator != null ) {
								// Speed is clamped to 0.4–1 before scaling. For example, Speed 0.2
								// with footStepVolume 0.8 gives 0.4 × 0.8 = 0.32.
								stepVolume = 
									Mathf.Clamp( avatarAnimator.GetFloat( AVATAR_ANIMATION_SPEED_FLOAT_ID ), 0.4f, 1f ) * footStepVolume;
							}
							lastPlayedSound = SoundEngine.Instance.Play( footStepAudio[ footStepIndex ], stepVolume );
							// Cycles through the clips in order; with three clips the index runs
							// 0, 1, 2, 0.
							footStepIndex = ( footStepIndex + 1 ) % footStepAudio.Length;
						}
					}
					else {
						// Giant mode plays its clip on every step, with no overlap check.
						lastPlayedSound = SoundEngine.Instance.Play( giantStepAudio );
					}
				}
			}

		}

	}
}
