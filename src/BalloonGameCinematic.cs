/*
 * Runs the balloon level's opening and closing camera, bird and sound sequences as coroutines.
 * ShowStartCinematic sets the camera close on the aiding bird and starts LevelStartCinematic. That
 * coroutine hides the card panel, turns off wall positioners, adds a skip button and plays three
 * timed phases before handing the bird back to play and calling the end listener.
 * LevelEndCinematicWithBirdFlock sends the aiding bird off and then one flock bird per balloon,
 * waits until they all land, and then runs LevelEndCinematic to drop and celebrate the character.
 * The startCinematicPlaying and endCinematicPlaying flags are shared with Update and
 * SkipCinematic, and a skip clears the start flag so the coroutine stops at its next check.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Prime31.GoKitLite;
using QuateVia.game;
using QuateVia.sound;
using QuateVia.ingame;
using QuateVia.avatar;

public class BalloonGameCinematic : Cinematic {

	/// <summary>
	/// Indexed 0 to 2 by LevelStartCinematic, so it needs at least three entries: [0] bird moves
	/// out, [1] bird holds and screams, [2] camera returns and zooms out while the music fades.
	/// </summary>
	public float[] startCinematicTimes;
	/// <summary>
	/// Total spread of the flock's scheduled dash offsets; the per-bird gaps are scaled so they sum
	/// to this value.
	/// </summary>
	public float birdFlockDuration = 3f;

	private float endSoundFadingTime = 2f;		// How quickly to fade ambient music when cinematic ends.

	private GameObject skipButton;				// Cinematic related skip button
	private bool startCinematicPlaying;			// Is the start cinematic playing?
	private bool endCinematicPlaying;			// Is the end cinematic playing?
	
	private BalloonGame balloonGame;

	public AudioClip scream;
	public AudioClip endCheer;
	public BirdScript birdPrefab;
	
	/// <summary>
	/// Makes EndCinematicUpdate call StopAllSounds just once; nothing resets it.
	/// </summary>
	private bool soundFaded = false;
	/// <summary>
	/// Music source volume read in Awake; EndCinematicUpdate fades from it to zero.
	/// </summary>
	private float musicVolume;
	/// <summary>
	/// Time.timeSinceLevelLoad when an end stage began; EndCinematicUpdate measures its fade from
	/// here.
	/// </summary>
	private float endCinematicStarted;
	public bool Playing {
		get { return startCinematicPlaying || endCinematicPlaying; }
	}

	private CameraFollow2D _cameraFollower;
	/// <summary>
	/// Lazily caches the main camera's CameraFollow2D; while none exists the lookup repeats on each
	/// access.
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
	/// Get or set the offset from target to follow
	/// </summary>
	public Vector3 CameraOffset {
		get { return CameraFollower.offset; }
		set { CameraFollower.offset = value; }
	}

    /// <summary>
    /// Saved by LevelStartCinematic before it hides the card panel, and restored by ExitCinematic.
    /// </summary>
    private bool cardPanelWasActive;

	void Awake() {
		balloonGame = GetComponent<BalloonGame>();
		musicVolume = GetComponent<AudioSource>().volume;
	}

	void Update() {
		if( endCinematicPlaying ) EndCinematicUpdate();
	}
	
	/// <summary>
	/// With showStartCinematic set, the camera starts 0.1 right of the bird at orthographic size
	/// 0.2; phase 2 later zooms it out to 1. The coroutine runs whether or not the flag is set.
	/// </summary>
	internal void ShowStartCinematic(CinematicEnded endListener) {
		if(balloonGame.showStartCinematic) {
			Vector3 aidPos = balloonGame.aidingBird.transform.position;
			Camera.main.transform.position = new Vector3(0.1f+aidPos.x, aidPos.y, Camera.main.transform.position.z);
			Camera.main.orthographicSize = 0.2f;
		}
		StartCinematic(LevelStartCinematic(), endListener);
	}
	
	/// <summary>
	/// The flag is set before the coroutine starts because the coroutine checks it after each wait
	/// to notice a skip.
	/// </summary>
	private void StartCinematic(IEnumerator cinematic, CinematicEnded endListener) {
		startCinematicPlaying = true;
		this.cinematicEndListener = endListener;
		enabled = true;
		StartCoroutine(cinematic);
	}
	
	/// <summary>
	/// Needs a GameObject named "Walls"; only its RelativePositioner children are toggled.
	/// </summary>
	private void EnableWalls(bool enabled) {
		GameObject go = GameObject.Find("Walls");
		var positioners = go.GetComponentsInChildren<RelativePositioner>();
		for(int i = 0; i < positioners.Length; ++i) positioners[i].enabled = enabled;
	}
	
	/// <summary>
	/// Shared teardown for both a normal finish and a skip: it restores walls and the card panel,
	/// unlocks the background and forces a resolution refresh.
	/// </summary>
	private void ExitCinematic() {
		EnableWalls(true);
		if(balloonGame.levelCards.cardHolderPanel != null) balloonGame.levelCards.cardHolderPanel.gameObject.SetActive(cardPanelWasActive);
		GameObject t = GameObject.FindGameObjectWithTag("TAG_BACKGROUNDIMAGE");
		t.GetComponent<ModuleBackground>().LockBackground = false;
		ResolutionChange.Instance.ForceUpdate();
	}
	
	IEnumerator LevelStartCinematic() {
		if(balloonGame.levelCards.cardHolderPanel != null) {
			cardPanelWasActive = balloonGame.levelCards.cardHolderPanel.gameObject.activeSelf;
			balloonGame.levelCards.cardHolderPanel.gameObject.SetActive(false);
		}
		EnableWalls(false);
		
		CreateCinematicSkipButton();
		
		BirdScript bird = balloonGame.aidingBird;
		Camera camera = Camera.main;
		
		float cameraZ = camera.transform.position.z;
		
		// Move camera center to target
		CameraFollow2D cameraFollow = camera.gameObject.AddOrGetComponent<CameraFollow2D>();
		cameraFollow.Follow(bird.transform, new Vector3(-0.1f,0,0));
		
		GetComponent<AudioSource>().Play();

		Interpolation birdInterpolation = bird.GetComponent<Interpolation>();
		// Phase 0 sends the bird to (-0.5, -0.25) at its own depth, with the camera following it.
		birdInterpolation.Lerp(new Vector3(-0.5f, -0.25f, bird.transform.position.z), startCinematicTimes[0]);
		yield return new WaitForSeconds(startCinematicTimes[0]);
		// After a skip, SkipCinematic has already restored state and called the listener, so the
		// coroutine must stop here and not repeat it.
		if(!startCinematicPlaying) yield break;
		// A lerp to the current position keeps the bird still for phase 1.
		birdInterpolation.Lerp(bird.transform.position, startCinematicTimes[1]);
		bird.transform.FindChild("Text").gameObject.SetActive(true);

		SoundEngine.Instance.Play(scream, 1f, 1f);
		yield return new WaitForSeconds(startCinematicTimes[1]);
		// Follow is turned off so it won't fight CameraMove2D.
		cameraFollow.enabled = false;
		
		// Move camera center to 0
		CameraMove2D cameraMove = camera.gameObject.AddOrGetComponent<CameraMove2D>();
		cameraMove.MoveTo(new Vector3(0f, 0f, cameraZ), startCinematicTimes[2]);
		
		CameraZoom2D cameraZoom = camera.gameObject.AddOrGetComponent<CameraZoom2D>();
		cameraZoom.ZoomTo (1f,startCinematicTimes[2]);
		
		// Return bird to origin, and flip
		if(!startCinematicPlaying) yield break;
		birdInterpolation.Lerp(bird.transform.position, startCinematicTimes[2]);
		bird.transform.FindChild("Text").gameObject.SetActive(false);
		bird.SetFlipped(true);
		yield return new WaitForSeconds(startCinematicTimes[2]);

		// Runs as its own coroutine, so the fade goes on no matter how this one ends.
		StartCoroutine(MusicFadeOut(startCinematicTimes[2]));
		
		if(!startCinematicPlaying) yield break;
		GetComponent<AudioSource>().Stop();
		
		// Normal finish: the bird goes back to play flying, the flag clears, the skip button goes,
		// Update stops, and the listener is told.
		bird.CinematicStateChange();
		bird.Flying = true;
		startCinematicPlaying = false;
		Destroy(skipButton);
		enabled = false;
		ExitCinematic();
		cinematicEndListener();
	}
	
	public IEnumerator LevelEndCinematicWithBirdFlock(BirdScript.DashListener dashListener) {
		// Disable CameraFollow2D
		var cameraFollower = this.GetComponent<CameraFollow2D>();
		if(cameraFollower != null) cameraFollower.enabled = false;
		
		// Slightly zoom in the camera
		var meow = CameraOffset; //hack!
		// Moves the camera offset 0.2 down over 4 seconds with cubic ease in-out.
		GoKitLite.instance.propertyTween(new Vector3TweenProperty(this, "CameraOffset", meow - new Vector3(0f, 0.2f, 0f)), 4).setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
		
		
		// Enabling the component with the flag set lets Update fade the ambient music, timed from
		// endCinematicStarted.
		enabled = true;
		endCinematicPlaying = true;
		endCinematicStarted = Time.timeSinceLevelLoad;
	
		// Leeroy the aiding bird!
		BirdScript aidingBird = balloonGame.aidingBird;
		// The flock is only spawned after the aiding bird's coroutine finishes.
		yield return StartCoroutine(aidingBird.LeeroyJenkins());
	

		// Unleash a flock of birds
		Vector3 birdSpawnMin = Camera.main.ViewportToWorldPoint(new Vector3(0, 1, aidingBird.transform.position.z));
		Vector3 birdSpawnMax = Camera.main.ViewportToWorldPoint(new Vector3(1, 1, aidingBird.transform.position.z));

		var balloons = balloonGame.balloons;
		
		// for pitch variation between birds of the flock
		List<float> durations = new List<float>(balloons.Count);
		float sum = 0;
		for(int i = 0; i < balloons.Count; ++i) {
			float r = RandRange.RandFloat(0.75f, 1.25f);
			sum += r;
			durations.Add(r);
		}
		
		// normalize durations
		for(int i = 0; i < durations.Count; ++i) {
			durations[i] = (durations[i]/sum) * this.birdFlockDuration;
		}

		var flockBirds = new List<BirdScript>(balloons.Count);
		// Gaps add up, so dashes start at 1.0, 1.75 and 3.0 in the example. With no null balloons,
		// the last offset equals birdFlockDuration.
		float scheduledTimeOffset = 0;
		for(int i = 0; i < balloons.Count; ++i) {
			// Skipped entries add no gap, so later birds dash sooner and no bird is created for
			// that balloon.
			if(balloons[i] == null) { Debug.LogWarning("Balloon "+i+" (count: "+balloons.Count+") is null! This shouldn't happen."); continue; }
			Vector3 spawnPos = new Vector3(
				RandRange.RandFloat(birdSpawnMin.x, birdSpawnMax.x),
				birdSpawnMin.y - RandRange.RandFloat(0f, 0.5f) + aidingBird.flightBoundMaxY,
				aidingBird.transform.position.z
			);
			
			var flockBird = Instantiate(birdPrefab) as BirdScript;
			flockBird.transform.position = spawnPos;
			flockBird.name += " - Flock "+i;
			flockBird.constantFacingUpdate = true;
			flockBird.Flying = true;
			flockBirds.Add(flockBird);
			
			scheduledTimeOffset += durations[i];
			
			// Each bird dashes at the balloon with the same index and reports to the caller's
			// dashListener.
			flockBird.Dash(balloons[i], true, dashListener, scheduledTimeOffset);
		}
		
			
		// Wait for the birds to reach their destination and destroy them
		List<BirdScript> unlanded = new List<BirdScript>(flockBirds);
		while(unlanded.Count > 0) {
			for(int i = unlanded.Count-1; i >= 0; --i) {
				if(unlanded[i].Flying == false) {
					unlanded[i].SetCinematicState(false);
					unlanded.RemoveAt(i);
				}
			}
			if(unlanded.Count > 0) {
				// HACK: This is nasty. We don't know exactly when the birds will land, so poll every frame...
				yield return null;
			}
		}
		

		endCinematicPlaying = false;
		enabled = false;
		
		// The caller's yield covers both stages, because this coroutine waits for
		// LevelEndCinematic to finish.
		yield return StartCoroutine(LevelEndCinematic());
	}
	
	/// <summary>
	/// Public and usable alone; it sets its own flag and start time.
	/// </summary>
	public IEnumerator LevelEndCinematic() {
		endCinematicPlaying = true;
		endCinematicStarted = Time.timeSinceLevelLoad;
		// The character's own Animator is turned off; the Drop and Dance triggers go to the model
		// instance's Animator.
		balloonGame.character.GetComponent<Animator>().enabled = false;
		Animator avatarAnimator = balloonGame.character.GetComponent<PlayerAvatar>().ModelInstance.GetComponent<Animator>();
		
		
		// Set DROP animation
		avatarAnimator.SetLayerWeight(1, 0f);
		avatarAnimator.ResetTrigger("Drop");
		avatarAnimator.SetTrigger("Drop");

		// Adds a new AudioSource to the character at 0.25 volume; AudioFadeOut fades it over the
		// clip's length.
		AudioSource cheer = balloonGame.character.AddComponent<AudioSource>();
		cheer.clip = endCheer;
		cheer.volume = 0.25f;
		cheer.Play();
		StartCoroutine(AudioFadeOut(balloonGame.character, endCheer.length));

		// Removing the hinge detaches the hanger from the rope physics; the hanger is then set
		// upright.
		Destroy(balloonGame.characterHanger.GetComponent<HingeJoint2D>());
		balloonGame.characterHanger.transform.rotation = Quaternion.identity;

		// The aiding bird dashes over 2 seconds to a point 0.3 right of and 0.1 above the hanger.
		StartCoroutine(balloonGame.aidingBird.EndDash(balloonGame.characterHanger.transform.position + Vector3.right*0.3f + Vector3.up*0.1f, 2f, -1));
		

		
		// Track a wisp if it is in play
		GameObject wisp = GameObject.Find("WispFromCard");
		if(wisp) {
			var wispComp = wisp.GetComponent<Wisp>();
			wispComp.ResetTarget();
			wispComp.TargetPosOverride = balloonGame.characterHanger.transform.position + (Vector3.right*-0.3f) + (Vector3.up*0.1f);
		}
		
		StartCoroutine(balloonGame.aidingBird.EndDash(balloonGame.characterHanger.transform.position + Vector3.right*0.3f + Vector3.up*0.1f, 2f, -1));
		
		// Drop character
		GoKitLite.instance.localPositionTo(balloonGame.character.transform, 0.25f, (Vector3.down*0f)+(Vector3.back*0f)).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
		GoKitLite.instance.localRotationTo(balloonGame.character.transform, 0.25f, Vector3.up*180f).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
		
		
		// The 2 s wait matches the bird's dash; chirps must hold at least five clips for the index
		// 4.
		yield return new WaitForSeconds(2.0f);
		balloonGame.PlayVictorySequence(true, avatarAnimator, "Dance");
		SoundEngine.Instance.Play(balloonGame.aidingBird.chirps[4],0.4f,1.0f);
		yield return new WaitForSeconds(4.0f);
		endCinematicPlaying = false;
		enabled = false;
	}
	
	/// <summary>
	/// Linear fade driven by frame delta; the final set makes the volume exactly 0. With t at 0 the
	/// loop is skipped.
	/// </summary>
	private IEnumerator AudioFadeOut(GameObject go, float t) {
		float audioStartVolume = go.GetComponent<AudioSource>().volume;
		
		float timeFaded = 0;
		while(timeFaded < t) {
			go.GetComponent<AudioSource>().volume = Mathf.Lerp(audioStartVolume, 0, timeFaded/t);
			timeFaded += Time.deltaTime;
			yield return null;
		}
		go.GetComponent<AudioSource>().volume = 0;
	}
	
	/// <summary>
	/// The prefab loads from Resources. A click destroys the button, stops Update and asks for a
	/// skip.
	/// </summary>
	private void CreateCinematicSkipButton() {
		GameObject tPrefab = Resources.Load("graphics/controls2/SkipButton_old") as GameObject;	// Create skip button
		skipButton = Instantiate(tPrefab) as GameObject;
		skipButton.SetObjectLayer(ObjectLayer.BACKGROUND);
		skipButton.AddEventListener<MouseDownEvent>((e)=>{	// Add cinematic skip listener
			Destroy(skipButton);
			enabled = false;
			SkipCinematic();
			return;
		});
	}
	
	private void SkipCinematic() {
		// Ignored once the intro is over, including during the end stages.
		if(!startCinematicPlaying) return;				// Can skip intro only.
		
	    // Clearing the flag makes LevelStartCinematic stop at its next check.
	    startCinematicPlaying = false;

		// Jumps straight to the zoom and bird state that the full intro would reach.
		Camera.main.orthographicSize = 1f;
		balloonGame.aidingBird.transform.FindChild("Text").gameObject.SetActive(false);
		balloonGame.aidingBird.CinematicStateChange();
		balloonGame.aidingBird.Flying = true;
		
		SoundEngine.Instance.StopAllSounds(true);
		GetComponent<AudioSource>().Stop();
		
		ExitCinematic();
		cinematicEndListener();
	}
	
	// Start fading ambient music volume when cinematic is ending.
	private void EndCinematicUpdate() {
		// Progress is elapsed / endSoundFadingTime; 1 s into a 2 s fade sets the volume to half of
		// musicVolume.
		if(Time.timeSinceLevelLoad-endCinematicStarted < endSoundFadingTime) {
			GetComponent<AudioSource>().volume = Mathf.Lerp(musicVolume, 0, (Time.timeSinceLevelLoad-endCinematicStarted) * (1.0f/endSoundFadingTime));
		}else if(!soundFaded) {
			soundFaded = true;
			SoundEngine.Instance.StopAllSounds(true);
		}
	}
	/// <summary>
	/// Same fade as AudioFadeOut, but on this object's music source.
	/// </summary>
	private IEnumerator MusicFadeOut(float t) {
		float musicStartVolume = GetComponent<AudioSource>().volume;
		
		float timeFaded = 0;
		while(timeFaded < t) {
			GetComponent<AudioSource>().volume = Mathf.Lerp(musicStartVolume, 0, timeFaded/t);
			timeFaded += Time.deltaTime;
			yield return null;
		}
		GetComponent<AudioSource>().volume = 0;
	}
}
