/*
 * Runs the balloon game's scripted intro and outro as coroutines over the main camera, the aiding
 * bird, the level music and the character. The intro frames the bird and steps through three timed
 * phases from startCinematicTimes. Between phases it checks startCinematicPlaying, so the skip
 * button can end it early. Both the normal end and the skip end restore the walls, the card panel
 * and the background, then call the stored end listener. The outro can first send a flock of birds
 * at the balloons and wait until each of them has landed. It then drops the character and plays
 * the victory dance, while Update fades the music.
 */
using System.Collections;
using System.Collections.Generic;
using Prime31.GoKitLite;
using UnityEngine;
using QuateVia.avatar;
using QuateVia.sound;
using QuateVia.game;
using Object = UnityEngine.Object;
using Time = UnityEngine.Time;

namespace QuateVia.ingame.balloongame {

	public class BalloonGameCinematic : Cinematic {

		/// <summary>
		/// Durations in seconds of the three intro phases, read at indexes 0 to 2. The array needs
		/// at least three entries or the intro throws.
		/// </summary>
		public float[] startCinematicTimes;
		private GameObject skipButton;
		/// <summary>
		/// True for the intro's lifetime and cleared by SkipCinematic. The intro coroutine polls it
		/// after each wait, so a skip makes it stop itself.
		/// </summary>
		private bool startCinematicPlaying;
		/// <summary>
		/// While this is set and the component is enabled, Update fades the music through
		/// EndCinematicUpdate.
		/// </summary>
		private bool endCinematicPlaying;
		private BalloonGame balloonGame;
		public AudioClip scream;
		public AudioClip endCheer;
		public BirdScript birdPrefab;

		/// <summary>
		/// Seconds over which the music fades from musicVolume to zero after an outro starts.
		/// </summary>
		private float endSoundFadingTime = 2;
		/// <summary>
		/// Makes the final StopAllSounds run once; nothing resets it, so later outros do not repeat
		/// it.
		/// </summary>
		private bool soundFaded;
		/// <summary>
		/// Music volume captured in Awake and used as the starting point of the outro fade.
		/// </summary>
		private float musicVolume;
		/// <summary>
		/// Time.timeSinceLevelLoad when the current outro began; the fade is measured from this.
		/// </summary>
		private float endCinematicStarted;
		private CameraFollow2D _cameraFollower;

		/// <summary>
		/// Total seconds for the flock: the birds' flight times are scaled so they add up to this.
		/// </summary>
		public float birdFlockDuration = 3;

		public bool Playing {
			get { return startCinematicPlaying || endCinematicPlaying; }
		}

		/// <summary>
		/// Looked up on the main camera the first time and cached. If the camera has no
		/// CameraFollow2D, CameraOffset throws.
		/// </summary>
		public CameraFollow2D CameraFollower {
			get {
				if (_cameraFollower == null) {
					_cameraFollower = Camera.main.GetComponent<CameraFollow2D>();
				}
				return _cameraFollower;
			}
		}

		/// <summary>
		/// A property so the outro tween can animate it by name.
		/// </summary>
		public Vector3 CameraOffset {
			get { return CameraFollower.offset; }
			set { CameraFollower.offset = value; }
		}

		/// <summary>
		/// Needs a BalloonGame and an AudioSource on the same object; that AudioSource plays the
		/// level music.
		/// </summary>
		private void Awake() {
			balloonGame = GetComponent<BalloonGame>();
			musicVolume = GetComponent<AudioSource>().volume;
		}

		/// <summary>
		/// Update only runs while the cinematics keep the component enabled, and it only does work
		/// during an outro.
		/// </summary>
		private void Update() {
			if (endCinematicPlaying) {
				EndCinematicUpdate();
			}
		}

		internal void ShowStartCinematic(CinematicEnded endListener) {
			// If cinematic is set up to be played, the camera must be zoomed
			//  to the region in which the cinematics occur. This is because
			//  the camera is readjusted according to the physics camera, so
			//  it has to be done manually. The main focus is the balloon bird.
			if (balloonGame.showStartCinematic) {
				var birdPos = balloonGame.aidingBird.transform.position;
				// Example: a bird at (1.0, 0.5) puts the camera at (1.1, 0.5), keeping its z, with
				// a half-height of 0.2 world units.
				Camera.main.transform.position = new Vector3(0.1f + birdPos.x, birdPos.y, Camera.main.transform.position.z);
				Camera.main.orthographicSize = 0.2f;
			}
			// The intro runs even when showStartCinematic is false; the flag only controls the
			// initial framing.
			StartCinematic(LevelStartCinematic(), endListener);
		}

		/// <summary>
		/// Stores the listener so both the normal end and the skip can call it. Enabling the
		/// component turns Update on.
		/// </summary>
		private void StartCinematic(IEnumerator cinematic, CinematicEnded endListener) {
			startCinematicPlaying = true;
			cinematicEndListener = endListener;
			enabled = true;
			StartCoroutine(cinematic);
		}

		/// <summary>
		/// Toggles every RelativePositioner under the object named Walls. It throws if no such
		/// object exists.
		/// </summary>
		private void EnableWalls(bool enabled) {
			GameObject walls = GameObject.Find("Walls");
			var positioners = walls.GetComponentsInChildren<RelativePositioner>();
			for (int i = 0; i < positioners.Length; i++) {
				positioners[i].enabled = enabled;
			}
		}

		/// <summary>
		/// Shared teardown for the finished intro and the skipped intro. It relies on
		/// cardPanelWasActive from LevelStartCinematic and needs an object tagged
		/// TAG_BACKGROUNDIMAGE that has a ModuleBackground.
		/// </summary>
		private void ExitCinematic() {
			EnableWalls(true);

			if (balloonGame.levelCards.cardHolderPanel != null) {
				balloonGame.levelCards.cardHolderPanel.gameObject.SetActive(cardPanelWasActive);
			}
			var bg = GameObject.FindGameObjectWithTag("TAG_BACKGROUNDIMAGE");
			ModuleBackground mbg = bg.GetComponent<ModuleBackground>();
			mbg.LockBackground = false;
			ResolutionChange.Instance.ForceUpdate(); // in case the background changes behind cinematics
		}

		/// <summary>
		/// Active state of the card holder panel before the intro hid it; ExitCinematic restores
		/// it.
		/// </summary>
		private bool cardPanelWasActive;
		private IEnumerator LevelStartCinematic() {
			if (balloonGame.levelCards.cardHolderPanel != null) {
				cardPanelWasActive = balloonGame.levelCards.cardHolderPanel.gameObject.activeSelf;
				balloonGame.levelCards.cardHolderPanel.gameObject.SetActive(false);
			}

			EnableWalls(false);
			CreateCinematicSkipButton();

			BirdScript bird = balloonGame.aidingBird;
			Camera camera = Camera.main;

			float cameraZ = camera.transform.position.z;
			CameraFollow2D cameraFollow = camera.gameObject.AddOrGetComponent<CameraFollow2D>();
			cameraFollow.Follow(bird.transform, new Vector3(-0.1f, 0, 0));

			GetComponent<AudioSource>().Play(); // Cheesy level music.
			Interpolation birdInterpolation = bird.GetComponent<Interpolation>();
			
			// Bird appears and flies towards the balloons.
			birdInterpolation.Lerp(new Vector3(-0.5f, -0.25f, bird.transform.position.z), startCinematicTimes[0]);
			yield return new WaitForSeconds(startCinematicTimes[0]);

			// Stop in case the cinematic skip button was pressed.
			if (!startCinematicPlaying) {
				yield break;
			}

			// Bird halts and looks up towards the balloons and is scared.
			birdInterpolation.Lerp(bird.transform.position, startCinematicTimes[1]);
			bird.transform.FindChild("Text").gameObject.SetActive(true);
			SoundEngine.Instance.Play(scream);
			yield return new WaitForSeconds(startCinematicTimes[1]);

			// The camera pull-back starts before the next skip check, so it is already running if
			// a skip lands here. SkipCinematic sets the same size of 1.
			cameraFollow.enabled = false;
			CameraMove2D cameraMove = camera.gameObject.AddOrGetComponent<CameraMove2D>();
			cameraMove.MoveTo(new Vector3(0, 0, cameraZ), startCinematicTimes[2]);
			CameraZoom2D cameraZoom = camera.gameObject.AddOrGetComponent<CameraZoom2D>();
			cameraZoom.ZoomTo(1, startCinematicTimes[2]);

			// Stop in case the cinematic skip button was pressed.
			if (!startCinematicPlaying) {
				yield break;
			}

			// Bird goes until the other side of the screen and stops.
			birdInterpolation.Lerp(bird.transform.position, startCinematicTimes[2]);
			bird.transform.FindChild("Text").gameObject.SetActive(false);
			bird.SetFlipped(true);
			yield return new WaitForSeconds(startCinematicTimes[2]);

			StartCoroutine(MusicFadeOut(startCinematicTimes[2]));

			// Stop in case the cinematic skip button was pressed.
			if (!startCinematicPlaying) {
				yield break;
			}

			// The normal end repeats SkipCinematic's steps on the bird and the music, removes the
			// skip button and hands control back through the listener.
			GetComponent<AudioSource>().Stop();
			bird.CinematicStateChange();
			bird.Flying = true;
			startCinematicPlaying = false;
			Destroy(skipButton);
			enabled = false;
			ExitCinematic();
			cinematicEndListener();
		}

		/// <summary>
		/// Must run as a coroutine. First it tweens the camera offset 0.2 units down over 4 seconds
		/// with cubic easing. Every flock bird's Dash gets dashListener, so the caller hears each
		/// hit.
		/// </summary>
		public IEnumerator LevelEndCinematicWithBirdFlock(BirdScript.DashListener dashListener) {
			Vector3 cameraTarget = CameraOffset - new Vector3(0, 0.2f, 0);
			GoKitLite.instance.propertyTween(new Vector3TweenProperty(this, "CameraOffset", cameraTarget, false), 4).setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
			
			// Enabling the component starts the music fade in Update, measured from
			// endCinematicStarted.
			enabled = true;

			endCinematicPlaying = true;
			endCinematicStarted = Time.timeSinceLevelLoad;
			BirdScript bird = balloonGame.aidingBird;

			// Waits for the aiding bird's own routine to finish before spawning the flock.
			yield return StartCoroutine(bird.LeeroyJenkins());

			// Top corners of the view at the bird's depth; flock birds spawn at random x values
			// between them.
			Vector3 topLeft = Camera.main.ViewportToWorldPoint(new Vector3(0, 1, bird.transform.position.z));
			Vector3 topRight = Camera.main.ViewportToWorldPoint(new Vector3(1, 1, bird.transform.position.z));

			IList<GameObject> balloons = balloonGame.balloons;
			var flightTimes = new List<float>(balloons.Count);
			float totalFlightTimes = 0; // group of birds ends at the same time as the last bird!

			for (int i = 0; i < balloons.Count; i++) {
				float duration = RandRange.RandFloat(0.75f, 1.25f);
				totalFlightTimes += duration;
				flightTimes.Add(duration);
			}

			// Scales each random share so they sum to birdFlockDuration. Example: draws 1.0, 0.8,
			// 1.2 (sum 3.0) with a duration of 6 become 2.0, 1.6, 2.4.
			for (var i = 0; i < flightTimes.Count; i++) {
				flightTimes[i] = flightTimes[i] / totalFlightTimes * birdFlockDuration;
			} 

			var flock = new List<BirdScript>(balloons.Count);

			float flightTimeSoFar = 0;

			for (int i = 0; i < balloons.Count; i++) {
				if (balloons[i] == null) {
					Debug.LogWarning("Balloon " + i + " (count: " + balloons.Count + ") is null! This shouldn't happen.");
					continue;
				}

				// The y value is the top edge, lowered by up to 0.5, plus the bird's
				// flightBoundMaxY.
				Vector3 randomTopPoint = new Vector3(RandRange.RandFloat(topLeft.x, topRight.x), topLeft.y - RandRange.RandFloat(0f, 0.5f) + bird.flightBoundMaxY,
					bird.transform.position.z);

				BirdScript newBird = Instantiate(birdPrefab);
				newBird.transform.position = randomTopPoint;
				newBird.name += " - Flock " + i;
				newBird.constantFacingUpdate = true;
				newBird.Flying = true;

				flock.Add(newBird);

				// The value passed to Dash is a running sum, so with the example above the birds
				// get 2.0, 3.6 and 6.0. A null balloon is skipped before its share is added, so
				// the later values come out that much smaller.
				flightTimeSoFar += flightTimes[i];
				newBird.Dash(balloons[i], true, dashListener, flightTimeSoFar);
			}
			
			List<BirdScript> remaining = new List<BirdScript>(flock); // Kopio

			// Polls once per frame, iterating backwards so RemoveAt skips no entry, until every
			// flock bird stops flying. An empty flock ends without yielding.
			while (remaining.Count > 0) {
				for (var i = remaining.Count - 1; i >= 0; i--) {
					BirdScript r = remaining[i];
					if (!r.Flying) {
						r.SetCinematicState(false);
						remaining.RemoveAt(i);
					}
				}
				if (remaining.Count > 0) {
					yield return null;
				}
			}

			// LevelEndCinematic sets the playing flag and the fade start time again.
			endCinematicPlaying = false;
			enabled = false;
			yield return StartCoroutine(LevelEndCinematic());
		}

		/// <summary>
		/// Frees the hanger and sends the bird to it, turns the character around, and waits 2
		/// seconds for the landing. Then it plays the dance and a chirp for 4 more seconds.
		/// </summary>
		public IEnumerator LevelEndCinematic() {
			endCinematicPlaying = true;
			endCinematicStarted = Time.timeSinceLevelLoad;

			balloonGame.character.GetComponent<Animator>().enabled = false; // huom: tama on turha jos myohemmin kuitenkin kay playvictorsequencessa
			Animator avatarAnimator = balloonGame.character.GetComponent<PlayerAvatar>().ModelInstance.GetComponent<Animator>();
			// Layer 1 is weighted out so it does not blend over the Drop animation.
			avatarAnimator.SetLayerWeight(1, 0);
			avatarAnimator.ResetTrigger("Drop");
            avatarAnimator.SetTrigger("Drop");

			// Play character cheering
			AudioSource cheer = balloonGame.character.AddComponent<AudioSource>();
			cheer.clip = endCheer;
			cheer.volume = 0.25f;
			cheer.Play();
			StartCoroutine(AudioFadeOut(balloonGame.character, endCheer.length));

			// Removing the hinge lets the hanger fall with the character; its rotation is reset to
			// upright.
			Object.Destroy(balloonGame.characterHanger.GetComponent<HingeJoint2D>());
			balloonGame.characterHanger.transform.rotation = Quaternion.identity;
			// Dash bird to completion before dropping the character.
			StartCoroutine(balloonGame.aidingBird.EndDash(balloonGame.characterHanger.transform.position + Vector3.right * 0.3f +
				Vector3.up * 0.1f, 2, -1));

			// An optional wisp goes to the hanger's other side, mirroring the bird's +0.3 x
			// offset.
			var wisp = GameObject.Find("WispFromCard");
			if (wisp) {
				var comp = wisp.GetComponent<Wisp>();
				comp.ResetTarget();
				comp.TargetPosOverride = balloonGame.characterHanger.transform.position + Vector3.right * -0.3f + Vector3.up * 0.1f;
			}
			// Dash bird to completion before dropping the character.
			StartCoroutine(balloonGame.aidingBird.EndDash(balloonGame.characterHanger.transform.position + Vector3.right * 0.3f +
				Vector3.up * 0.1f, 2, -1));

			// Both tweens last 0.25 s; the second turns the character 180 degrees about y.
			GoKitLite.instance.localPositionTo(balloonGame.character.transform, 0.25f, Vector3.down * 0, false).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
			GoKitLite.instance.localRotationTo(balloonGame.character.transform, 0.25f, Vector3.up * 180, false).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
			// Wait for the hanged character to hit the ground.
			yield return new WaitForSeconds(2);

			balloonGame.PlayVictorySequence(true, avatarAnimator, "Dance");
			// The bird's chirps must hold at least five clips.
			SoundEngine.Instance.Play(balloonGame.aidingBird.chirps[4], 0.4f);

			yield return new WaitForSeconds(4);
			endCinematicPlaying = false;
			enabled = false;
		}

		/// <summary>
		/// Linear fade over t seconds built from accumulated frame time. With t = 2, volume is 75%
		/// of the start after 0.5 s. It ends at exactly 0, and a t of 0 skips the loop.
		/// </summary>
		private IEnumerator AudioFadeOut(GameObject go, float t) {
			float audioStartVolume = go.GetComponent<AudioSource>().volume;
			var timeFaded = 0f;
			while (timeFaded < t) {
				go.GetComponent<AudioSource>().volume = Mathf.Lerp(audioStartVolume, 0, (timeFaded / t));
				timeFaded += Time.deltaTime;
				yield return null;
			}
			go.GetComponent<AudioSource>().volume = 0;
		}

		/// <summary>
		/// The click handler turns Update off and calls SkipCinematic, which returns at once if the
		/// intro has already ended.
		/// </summary>
		private void CreateCinematicSkipButton() {
			GameObject skipButtonPrefab = Resources.Load("graphics/controls2/SkipButton_old") as GameObject;
			skipButton = Instantiate(skipButtonPrefab);
			skipButton.SetObjectLayer(ObjectLayer.UI);
			skipButton.AddEventListener((MouseDownEvent e) => {
				Destroy(skipButton);
				enabled = false;
				SkipCinematic();
			});
		}

		/// <summary>
		/// Skip path: the intro coroutine sees the cleared flag at its next check and exits without
		/// running teardown twice.
		/// </summary>
		private void SkipCinematic() {
			if (!startCinematicPlaying) {
				return;
			}

			startCinematicPlaying = false;
			Camera.main.orthographicSize = 1;
			balloonGame.aidingBird.transform.FindChild("Text").gameObject.SetActive(false);
			balloonGame.aidingBird.CinematicStateChange();
			balloonGame.aidingBird.Flying = true;
			SoundEngine.Instance.StopAllSounds(true);
			GetComponent<AudioSource>().Stop();
			ExitCinematic();
			cinematicEndListener();
		}

		/// <summary>
		/// Example: with a fade time of 2 and musicVolume 0.8, volume is 0.6 after 0.5 s. After 2 s
		/// all sounds are stopped, once.
		/// </summary>
		private void EndCinematicUpdate() {
			if (Time.timeSinceLevelLoad - endCinematicStarted < endSoundFadingTime) {
				GetComponent<AudioSource>().volume = Mathf.Lerp(musicVolume, 0, (Time.timeSinceLevelLoad - endCinematicStarted) * (1f / endSoundFadingTime));
			} else if (!soundFaded) {
				soundFaded = true;
				SoundEngine.Instance.StopAllSounds(true);
			}
		}

		/// <summary>
		/// Same fade as AudioFadeOut, applied to this object's music; the starting volume is read
		/// when the fade begins.
		/// </summary>
		private IEnumerator MusicFadeOut(float t) {
			float musicStartVolume = GetComponent<AudioSource>().volume;
			var timeFaded = 0f;
			while (timeFaded < t) {
				GetComponent<AudioSource>().volume = Mathf.Lerp(musicStartVolume, 0, (timeFaded / t));
				timeFaded += Time.deltaTime;
				yield return null;
			}
			GetComponent<AudioSource>().volume = 0;
		}
	}
}
