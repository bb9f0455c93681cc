/*
 * Lets the player leave a trial game module with Escape while a level runs, or through a click
 * handler, and ignores both while a menu is open. The module is found once in Start.
 */
using UnityEngine;

using QuateVia;
using QuateVia.game;
using QuateVia.ingame;

[DisallowMultipleComponent]
public class LevelExitScript : MonoBehaviour
{
    private BaseTrialGame gameModule;

    private void Start()
    {
        gameModule = GameModule.FindModule<BaseTrialGame>();
        if (gameModule == null)
        {
            Debug.LogError("Could not find BaseTrialGame");
            // Turning the component off stops Update, so it never reads a null module.
            base.enabled = false;
            return;
        }
    }

    private void Update()
    {
        // levelStarted keeps Escape from acting before the level begins.
        if (!MenuManager.Instance.InMenus() && gameModule.levelStarted && GInput.GetKeyDown(KeyCode.Escape))
        {
            if (GInput.GetKey(KeyCode.LeftShift) ||
                GInput.GetKey(KeyCode.RightShift))
            {
                // The component turns itself off before aborting, so later Escape presses in the
                // same session reach nothing.
                base.enabled = false;
                gameModule.AbortLevel(startLevelSelector: true);
            }
            else
            {
                gameModule.ExitModule();
            }
        }
    }

    public void OnClick()
    {
        if (!MenuManager.Instance.InMenus())
        {
            gameModule.ExitModule();
        }
    }
}
