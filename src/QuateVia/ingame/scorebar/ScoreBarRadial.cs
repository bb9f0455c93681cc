/*
 * Drives a radial score meter in which one fill image counts correct trials as a fraction of the
 * trial count given to Initialize, and an optional red image counts wrong trials the same way. A
 * correct result plays a random star animation, records the click point in world space and starts
 * a coroutine that raises the score about 0.3 seconds later, after an "increased" trigger. Update
 * then moves each recorded point toward this object, emitting a particle trail in fixed steps
 * until the point arrives. Initialize must run before any score change, since both fill ratios
 * divide by MaxValue.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.adaptation;
using UnityEngine.Events;
using System.Collections;

namespace QuateVia.ingame.scorebar {
	public class ScoreBarRadial : MonoBehaviour, ScoreBarSystem {

		public Image filler;
		public Image redFiller;
		public Animator RadialAnimator;

		public Animator starAnimator;

		/// <summary>
		/// One pending particle trail: position moves toward the bar, speed holds SmoothDamp's
		/// velocity between steps, and emitValue collects unscaled time not yet spent on emission
		/// steps.
		/// </summary>
		private class ClickPos {
			public Vector3	position;
			public float	time;
			public Vector3	speed;
			public float	emitValue;
			
			public ClickPos(Vector3 vector3) {
				position = vector3;
			}
		}

		private List<ClickPos>			ClickPositions = new List<ClickPos>();
		public ParticleSystem	particles;
		public Camera			guiCam;

		int currentValue;
		private int _currentWrongValue;
		private int MaxValue;
		/// <summary>
		/// Cached so IncreaseValue does not allocate a new 0.1 s wait on every call.
		/// </summary>
		private WaitForSeconds wait = new WaitForSeconds(0.1f);
		/// <summary>
		/// Setting the value also updates the fill; for example, with MaxValue 10, setting 3 gives
		/// a fillAmount of 0.3.
		/// </summary>
		private int CurrentValue {
			get{ 
				return currentValue; 
			}
			set{ 
				currentValue = value;
				filler.fillAmount = (float)currentValue / (float)MaxValue;
			}
		}

		/// <summary>
		/// Only assigned when redFiller is present, because both callers check it first.
		/// </summary>
		private int CurrentWrongValue {
			get{ 
				return _currentWrongValue;
			}
			set{ 
				_currentWrongValue = value;
				redFiller.fillAmount = (float)_currentWrongValue / (float)MaxValue;
			}
		}

		public virtual bool scoreBarActsAsReplayButton {
            get {
                return false;
            }
        }

		public virtual bool IgnorePracticeTrials { get; set; }

		public void Awake(){
		}

		public void Start(){
			// An Inspector assignment takes priority; otherwise the game's GUI camera and then the
			// main camera are tried. CorrectClick uses this camera to map the mouse position.
			if(guiCam == null) {
				guiCam = Game.GetGUICamera();
				if(guiCam == null) {
					guiCam = Camera.main; //Fallback if the gui camera is not found for some reason
				}
			}
		}

		/// <summary>
		/// Only CorrectOnFirst raises the score; any result other than CorrectOnFirst or Wrong
		/// leaves both bars unchanged.
		/// </summary>
		public void EndTrial (TrialResult result){		
			if(result == TrialResult.CorrectOnFirst){
				CorrectClick(TrialResult.Undetermined, result);
			}else if(result == TrialResult.Wrong && redFiller != null){
				CurrentWrongValue++;	
			}
		}

		public void Initialize(ScoreMeterType scoreMeterType, int trialCount){
			filler.fillAmount = 0f;
			if(redFiller != null) {
				redFiller.fillAmount = 0f;
			}
			MaxValue = trialCount;
			CurrentValue = 0;			
		}

		public int GetScore(){
			return CurrentValue;
		}

		public void CorrectClick(TrialResult trialResultBefore, TrialResult trialResultAfter){
			switch(trialResultAfter){
				case TrialResult.Wrong:
					break;
				case TrialResult.CorrectOnFirst:
					int RandomNumber = UnityEngine.Random.Range(0,2);
					switch (RandomNumber){
						case 0: starAnimator.SetTrigger("jump");
							break;
						case 1: starAnimator.SetTrigger("roll");
							break;
					}
					// The click's world position starts a particle trail that Update flies to the
					// bar.
					var mousePosition = Input.mousePosition;
					var worldPosP = guiCam.ScreenToWorldPoint(mousePosition);
					ClickPositions.Add(new ClickPos(worldPosP));
					StartCoroutine(IncreaseValue(0.2f));
					break;
				case TrialResult.Skipped:
					break;
			}
		}

		/// <summary>
		/// The score increments only after both waits, so GetScore lags a correct click by about
		/// 0.3 s.
		/// </summary>
		public IEnumerator IncreaseValue(float waitTime){
			yield return new WaitForSeconds(waitTime);
			RadialAnimator.SetTrigger("increased");
			yield return wait;
			CurrentValue++;
		}

		public void WrongClick(TrialResult trialResultBefore, TrialResult trialResultAfter){
			starAnimator.SetTrigger("sad");	
			// Counts a wrong answer only on the transition into Wrong, so repeated wrong clicks in
			// one trial add one red step, while the sad animation still plays on every click.
			if(redFiller != null && trialResultBefore != TrialResult.Wrong && trialResultAfter == TrialResult.Wrong){
				CurrentWrongValue++;
			}
		}

		/// <summary>
		/// Raises the score like a correct click but starts no particle trail.
		/// </summary>
		public void UndeterminedTrial(){
			int RandomNumber = Random.Range(0,2);
			switch (RandomNumber){
					case 0: starAnimator.SetTrigger("jump");
						break;
					case 1: starAnimator.SetTrigger("roll");
						break;
			}
			StartCoroutine(IncreaseValue(0.2f));
		}

		public void LevelFinished(){}

        public void Remove() {
        }
		public void PlayVictorySequence(){
			starAnimator.SetTrigger("dance");
		}

		/// <summary>
		/// Uses unscaled time, so trails keep moving when the time scale changes.
		/// </summary>
		public void Update() {
			Vector3 targetPos = transform.position;
			float deltaTime = Time.unscaledDeltaTime;
			float lifeTime = 0.15f;
			float everySeconds = 0.0125f;
			float speed = 0.1f;
				
			for(int i = 0; i < ClickPositions.Count; i++) {
				var p = ClickPositions[i];
				p.emitValue += deltaTime;
				
				// Advances in fixed 0.0125 s steps, so a 0.05 s frame gives about four emissions.
				// A shorter frame carries its remainder over to the next frame.
				while(p.emitValue > everySeconds) {
					p.emitValue -= everySeconds;
					p.time += everySeconds;


					var newpos = Vector3.SmoothDamp(p.position, targetPos, ref p.speed, lifeTime, 100f, everySeconds);
					p.position = newpos;
					
					var emitparams = new ParticleSystem.EmitParams();
					
					emitparams.position = newpos;
					emitparams.velocity = Random.insideUnitSphere * speed;
					emitparams.startSize = 0.1f;
					emitparams.startLifetime = lifeTime;
					emitparams.startColor = Color.white;
					
					particles.Emit(emitparams, 1);
					
					// Within about 0.22 units (squared distance 0.05) the trail is removed. i is
					// stepped back so the entry that shifts into this slot is not skipped.
					if((p.position - targetPos).sqrMagnitude < 0.05f) {
						ClickPositions.RemoveAt(i);
						i--;
						break;
					}
				}
			}
		}
	}
}
