/*
 * Caps the time a player spends in an extra-activity module at the research setting
 * limitExtraActivitySeconds. While enabled it times the visit with a Stopwatch that pauses with
 * the game, adds the time already stored in the player's session, shows a closing countdown near
 * the limit and fires closeEvent when the limit is reached. On disable the visit is either added
 * to the session's extra activity time or, once the limit was reached, extra activities are
 * restricted.
 */
using System.Diagnostics;
using QuateVia;
using QuateVia.levels;
using QuateVia.player;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using game = QuateVia.game;
using player = QuateVia.player;

public class RestrictedModule : MonoBehaviour
{
    public GameObject canvasObj;
    public Image clock;
    public TMPro.TextMeshProUGUI text;
    /// <summary>
    /// Seconds of activity below which visits are neither counted nor show the countdown.
    /// </summary>
    private float initialLimit = 0.5f;
    /// <summary>
    /// Length in seconds of the countdown window before the limit.
    /// </summary>
    private float countDownLimit = 30;
    private float startExtraTimeSeconds;
    private float totalExtraSeconds;
    Stopwatch stopWatch = new Stopwatch();
    public UnityEvent closeEvent;

    private void OnEnable()
    {
        // Without a positive limit or a current player nothing is timed; disabling here still
        // calls OnDisable, but the stopwatch is at zero so nothing is recorded.
        if (game.GameSettings.researchSettings.limitExtraActivitySeconds <= 0 || player.PlayerHandler.CurrentPlayer == null)
        {
            UnityEngine.Debug.Log("No limit or player " + game.GameSettings.researchSettings.limitExtraActivitySeconds+", "+player.PlayerHandler.CurrentPlayer);
            enabled = false;
            gameObject.SetActive(false);
            return;
        }

        // A player who has passed every level is not restricted.
        if (player.PlayerHandler.CurrentPlayer.playedLevels.GetPassedPercentage(GameLevels.Instance) >= 1.0f)
        {
            UnityEngine.Debug.Log("All levels passed - ignoring module restrictions");
            enabled = false;
            gameObject.SetActive(false);
            return;
        }


        if (game.GameSettings.researchSettings.limitExtraActivitySeconds <= (countDownLimit - 30))
        {
            countDownLimit = Mathf.Max(0, game.GameSettings.researchSettings.limitExtraActivitySeconds - 30);
        }
        
        startExtraTimeSeconds = player.PlayerHandler.CurrentPlayerSessionTimes.extraActivityTimeSeconds;
        stopWatch.Start();
        Game.Instance.PauseEvent += PauseListener;
    }

    private void PauseListener(bool value, PauseCause cause)
    {
        if (value)
        {
            stopWatch.Stop();
        }
        else
        {
            stopWatch.Start();
        }
    }

    private void OnDisable()
    {
        if (QuateVia.Game.Exited)
        {
            return;
        }

        Game.Instance.PauseEvent -= PauseListener;

        stopWatch.Stop();
        UnityEngine.Debug.Log("OnDisable elapsed MS " + stopWatch.ElapsedMilliseconds);
        // Visits of half a second or less are not recorded.
        if (stopWatch.Elapsed.TotalSeconds > initialLimit)
        {
            // totalExtraSeconds is the value last computed in Update, so the check uses stored
            // time plus this visit.
            if (totalExtraSeconds >= game.GameSettings.researchSettings.limitExtraActivitySeconds)
            {
                player.PlayerHandler.CurrentPlayerSessionTimes.RestrictExtraActivies();
            }
            else
            {
                player.PlayerHandler.CurrentPlayerSessionTimes.IncreaseExtraActivityTime(stopWatch.ElapsedMilliseconds); 
            }
            
        }
        // Reset so the next enable starts timing from zero.
        stopWatch.Reset();
    }

    private void Update()
    {
        if (QuateVia.ModuleTime.instance.elapsedModuleTime.TotalSeconds > initialLimit)
        {
            totalExtraSeconds = startExtraTimeSeconds + (float) stopWatch.Elapsed.TotalSeconds;
            // With a limit of 300 s and a 30 s window, the countdown appears once the total passes
            // 270 s.
            bool showCountDown = totalExtraSeconds > game.GameSettings.researchSettings.limitExtraActivitySeconds - countDownLimit;
            
            if (showCountDown)
            {
                if (!canvasObj.activeSelf)
                {
                    canvasObj.SetActive(true);
                }

                float countDownCurrent = game.GameSettings.researchSettings.limitExtraActivitySeconds - totalExtraSeconds;
                // Fraction of the window used: at 285 s of 300, 15 s remain and the clock is half
                // filled (1 − 15/30 = 0.5).
                float c = 1 - countDownCurrent / countDownLimit;
                clock.fillAmount = c;
                text.text = string.Format(Language.Get("closing_in"), (int)countDownCurrent);
                if (totalExtraSeconds >= game.GameSettings.researchSettings.limitExtraActivitySeconds)
                {
                    // Disabling runs OnDisable, which sees the limit reached and restricts extra
                    // activities.
                    enabled = false;
                    closeEvent.Invoke();
                }
            }
        }
    }
}
