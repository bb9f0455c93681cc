/*
 * Plays a trial game automatically for testing. At Start it draws a performance chance from a
 * curve, finds the trial behaviour on the game module and launches two coroutines. One clicks a
 * clickable object, or failing that sometimes the replay button, or else the target answer,
 * correct or wrong by the drawn chance. The other uses a random usable card every 5 to 10 seconds.
 * Disabling stops both coroutines, and enabling restarts them once the robot is initialized.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuateVia;
using QuateVia.ingame;
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.player;

public class TestRobot : Robot {

	const float TARGET_SEARCH_INTERVAL = 0.5f;
	protected BaseTrialBehaviour trialBehaviour;
	protected BaseTrialGame _module;
    PlayerInventory _playerInventory;
	/// <summary>
	/// Looked up lazily and cached; a null result is looked up again on the next access.
	/// </summary>
	protected BaseTrialGame Module {
		get {
			if(_module == null) {
				_module = GameModule.FindModule<BaseTrialGame>();
			}
			return _module;
		}
	}

	protected PlayerInventory Inventory {
		get {
			if(_playerInventory == null) {
				// Read from the current player's progress, with a new PlayerInventory passed as
				// the default.
				_playerInventory = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());
			}
			return _playerInventory;
		}
	}

    private bool initialized = false;
    protected float performanceChance = 0.8f;

    /// <summary>
    /// Maps a uniform draw to a performance chance from 0.65 to 1; draws between 0.15 and 0.8,
    /// which is 65% of them, give values from 0.8 to 0.95.
    /// </summary>
    public AnimationCurve performanceDistribution = new AnimationCurve(new Keyframe(0f, 0.65f), new Keyframe(0.15f, 0.8f), new Keyframe(0.8f, 0.95f), new Keyframe(1f, 1f));

    /// <summary>
    /// OnEnable runs before Start, so on the first enable nothing starts because initialized is
    /// still false; Start launches the coroutines instead.
    /// </summary>
    void OnEnable(){
		StartRobot ();
	}

	void OnDisable(){
		StopAllCoroutines ();
	}

	void Start () {
        performanceChance = GetWeighedRandomVal();
        FindTrialBehaviour();
		StartRobot ();
	}

    public float GetWeighedRandomVal()
    {
        // Without a usable curve, the current performanceChance (0.8 by default) is kept.
        if(performanceDistribution == null || performanceDistribution.length <= 0)
        {
            return performanceChance;
        }
        // Scales the draw to the time of the curve's last key, which is 1 for the default curve,
        // so a draw of 0.15 evaluates to 0.8.
        float curvePoint = Random.value * performanceDistribution.keys[performanceDistribution.length - 1].time;
        return performanceDistribution.Evaluate(curvePoint);
    }

	void StartRobot(){
		if(initialized) {
			StartCoroutine (TryToFindTargetAnswer ());
			StartCoroutine(TryToUseCards());
		}
	}

	private BaseTrialBehaviour FindTrialBehaviour() {
		// Runs once; initialized becomes true as soon as Module is found, even if the behaviour
		// component is not on it.
		if(!initialized && Module != null) { 
			trialBehaviour = Module.GetComponent<BaseTrialBehaviour>();
			initialized = true;
		}
		return trialBehaviour;
	}

    IEnumerator TryToUseCards()
    {
        // Checked once when the coroutine starts; without a card panel, the coroutine ends at
        // once.
        if (Module.levelCards.cardHolderPanel != null)
        {
            for (; ; )
            {
                float delay = RandRange.RandFloat(5, 10);
                yield return new WaitForSeconds(delay);
                var usableCards = Module.levelCards.cardHolderPanel.GetUsableCards();
                if (usableCards.Count > 0)
                {
                    var cardToUse = usableCards[RandRange.RandInt(0, usableCards.Count)];
                    Module.levelCards.cardHolderPanel.UseCard(cardToUse);
                }
            }
        }
    }
	protected virtual IEnumerator TryToFindTargetAnswer(){
		// The flag is checked again after each random wait of up to 0.5 s.
		while (Ekapeli.EkapeliInstance.testRobotActive) {
            if (trialBehaviour != null)
            {
                bool foundClickable = false;
                foundClickable = ClickRandomClickable();

                if (!foundClickable)
                {
					bool replayButtonClicked = false;
					// The replay button is tried with a 25% chance, only outside demo levels and
					// only when it is active and clickable. A replay click replaces answering for
					// this round.
					if(Module.currentLevel.settings.analysisSettings.levelIntention != LevelIntention.DEMO &&  Module.replayButton != null && Module.replayButton.activeInHierarchy && Module.replayButton.IsClickable() && Random.Range(0f, 1f) < 0.25f) {
						ClickObject(Module.replayButton);
						replayButtonClicked = true;
					}
					if(!replayButtonClicked) {
						bool answerCorrect = DetermineCorrectness();                    
						BaseTrialObject trialObject = trialBehaviour.GetTargetAnswerObject(answerCorrect);
						if(trialObject != null && trialObject.gameObject.activeInHierarchy) {
							GameObject targetObject = trialObject.gameObject;
							ClickObject(targetObject);
						}
					}
                }
			}
			yield return new WaitForSeconds (Random.Range (0.0f, TARGET_SEARCH_INTERVAL));
		}
	}

	bool DetermineCorrectness() {
		// A draw below performanceChance answers correctly; a chance of 0.85 gives 85% correct
		// answers.
		bool result = Random.Range (0f, 1f) < performanceChance;
        // For a robot drawn at 0.8 or higher, a planned mistake becomes a correct answer when the
        // first target item already has a recorded mistake count above zero.
        if (result == false && performanceChance >= 0.8f)
        {
			int lastMistakeCount = 0;
			string mistakeItemName = null;
			for(int i = 0; i < trialBehaviour.activeTrialItems.Count; ++i) {
				var item = trialBehaviour.activeTrialItems[i];
				if(item.isTarget) {
					mistakeItemName = item.name;
					break;
				}
			}
			if(mistakeItemName != null) { 
				Module.itemMistakes.TryGetValue(mistakeItemName, out lastMistakeCount);
				if (lastMistakeCount > 0){
					result = true;
				}
			}
        }
        return result;
    }
}
