/*
 * Opens the player-creation module named in GameSettings.PlayerCreation; the static method lets
 * other code in the assembly start creation without a button.
 */
using UnityEngine;

namespace QuateVia.playerselector
{
    public class NewPlayerButton : MonoBehaviour
    {
        public void OnClick()
        {
            StartNewPlayerCreation();
        }

        internal static void StartNewPlayerCreation()
        {
            var sceneName = game.GameSettings.PlayerCreation.playerCreationScene;
            Game.Instance.ActivateModule(sceneName);
        }
    }
}
