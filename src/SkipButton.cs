/*
 * Skips the current trial on click, using the trial game module found at Start.
 */
using UnityEngine;


public class SkipButton : MonoBehaviour {

    QuateVia.ingame.BaseTrialGame game;
	void Start () {
        game = GameModule.FindModule<QuateVia.ingame.BaseTrialGame>();
        
    }

    public void OnClick()
    {
        game.SkipTrial();
    }
}
