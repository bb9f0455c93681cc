/*
 * Player creation options: no player code prompt, default creation scene.
 */
namespace Quatevia.levels
{
    public class PlayerCreationSettings
    {
        public bool askPlayerCode = false;
        public SceneName playerCreationScene = SceneName.PlayerCreationModule;
    }
}
