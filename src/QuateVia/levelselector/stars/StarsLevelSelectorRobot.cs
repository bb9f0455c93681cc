/*
 * Clicks through the stars level selector on its own until it starts a level. While enabled, a
 * coroutine loops: with no modal open it leaves a passed stream (after clicking randomly while
 * chests can still be opened) and in stream view clicks latestStreamButton. Then, about half the
 * time, it clicks an available latestLevelButton and disables itself; otherwise it clicks a random
 * clickable and waits half a second. OnEnable restarts the loop after a one-second delay and
 * OnDisable stops it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuateVia.levelselector.stars
{
    /**
     * Robot class for the Stars LS. The robot explores the level selector automatically
     * and starts a level.
     * 
     * It is important to save the progress from the PlayerSettings before turning the robot ON.
     * Otherwise, you can lose the very valuable progress. Be careful!
     */
    public class StarsLevelSelectorRobot : Robot
    {
        [SerializeField] private StarsLevelSelector module = null;
        private Coroutine robotRoutine;
        public Button exitButton;
        public GameObject shopPanel = null;
        public bool editingAvatar = false;

        private void OnDisable()
        {
            if (robotRoutine != null)
                StopCoroutine(robotRoutine);
            robotRoutine = null;
        }

        private void OnEnable()
        {
            if (robotRoutine != null)
                StopCoroutine(robotRoutine);
            robotRoutine = StartCoroutine(RunRobot(1));
        }

        private IEnumerator RunRobot(float delay = 0)
        {
            if (delay > 0f)
                yield return new WaitForSeconds(delay);
            else
                yield return null;

            // Captured once: the leave-passed-stream branch only runs when the robot started in
            // level view, while currentStreamPassed is read live.
            StarsLevelSelector.StarsLevelSelectorState originalState = module.State;

            PointerEventData pointer = new PointerEventData(EventSystem.current);
            while (enabled)
            {
                if (GUIHandler.CurrentModalObject == null)
                {
                    if (originalState == StarsLevelSelector.StarsLevelSelectorState.LevelView && module.currentStreamPassed)
                    {
                        if (module.HasOpenableChests())
                        {
                            ClickRandomClickable();
                            yield return new WaitForSeconds(0.5f);
                            continue;
                        }
                        Debug.Log("Return to stream selection");
                        // Sends a simulated pointer click to exitButton.
                        ExecuteEvents.Execute(exitButton.gameObject, pointer, ExecuteEvents.pointerClickHandler);
                        yield return new WaitForSeconds(0.5f);
                    }
                    if (module.State == StarsLevelSelector.StarsLevelSelectorState.StreamView)
                    {
                        Debug.Log("Click stream button");
                        ExecuteEvents.Execute(module.latestStreamButton.gameObject, pointer, ExecuteEvents.pointerClickHandler);
                        yield return new WaitForSeconds(0.5f);
                    }
                }

                yield return null;

                // The latest level button must exist, be active and enabled, and be interactable.
                bool levelButtonAvailable = module.latestLevelButton != null && module.latestLevelButton.isActiveAndEnabled && module.latestLevelButton.IsInteractable();
                if (levelButtonAvailable && Random.value > 0.5f)
                {
                    Debug.Log("Choose level");
                    ExecuteEvents.Execute(module.latestLevelButton.gameObject, pointer, ExecuteEvents.pointerClickHandler);
                    // StarsLevelSelectorRobot disables itself, because the level has started at this point
                    enabled = false;
                    // The loop ends here, since the while condition reads enabled.
                    robotRoutine = null;
                }
                else
                {
                    ClickRandomClickable();
                    yield return new WaitForSeconds(0.5f);
                }
            }
        }
    }
}
