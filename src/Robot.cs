/*
 * Drives automated test play by clicking in-game objects. Awake enables the component only when
 * the game's test robot flag is on, and attaches a Watchdog with a 600-second timeout that ends a
 * batch run when it expires. ClickObject clicks a given object, ClickRandomClickable picks a
 * visible, clickable target at random weighted by its click probability, and GetRuntimeParam reads
 * numeric options from the command line.
 */
using UnityEngine;
using System.Collections.Generic;

using QuateVia.RobotRunner;

using UnityEngine.UI;
using UnityEngine.EventSystems;

using QuateVia;

public class Robot : MonoBehaviour
{
    /// <summary>
    /// The list is reused across calls so that each random pick does not allocate a new one.
    /// </summary>
    private List<TestRobotClickable> clickTargets = new List<TestRobotClickable>(20); // cache
    private const float robotIdleTimeout = 600f;

    public virtual void Awake()
    {
        // Game.Instance must be an Ekapeli; otherwise the as-cast yields null and reading the flag
        // throws.
        enabled = (Game.Instance as Ekapeli).testRobotActive;
        if (enabled)
        {
            var watchdog = gameObject.AddOrGetComponent<Watchdog>();
            watchdog.timeoutValue = robotIdleTimeout;
            if (RobotBatchRunner.isRunning)
            {
                watchdog.WatchdogTimeoutListeners += (wd) =>
                {
                    RobotBatchRunner.Exit(false);
                };
            }
        }
	}

    public void ClickObject(GameObject targetObject)
    {
        var ed = targetObject.GetComponentInChildrenRecursive<EventDispatcher>();
        // An EventDispatcher takes precedence. If one exists but is disabled or inactive, nothing
        // is clicked and no Selectable is tried.
        if (ed != null)
        {
            if(ed.enabled && ed.gameObject.activeInHierarchy)
            {
                ed.NotifyMouseClicked();
            }
        }
        else
        {
            var selectable = targetObject.GetComponentInChildrenRecursive<Selectable>();
            if(selectable != null)
            {
                if(selectable.enabled && selectable.gameObject.activeInHierarchy && selectable.IsInteractable())
                {
                    var data = new PointerEventData(EventSystem.current);
                    ExecuteEvents.Execute(selectable.gameObject, data, ExecuteEvents.pointerClickHandler);
                }
            }
            else
            {
                Debug.LogError("Wisp/Robot didn't find a way to click an item!");                
            }
        }
    }

    public bool ClickRandomClickable()
    {
        clickTargets.Clear();
        float totalProbability = 0f;
        
        var clickables = GameObject.FindObjectsOfType<TestRobotClickable>();
        foreach (var clickable in clickables)
        {
            if (clickable.gameObject.activeInHierarchy &&
                clickable.enabled &&
                clickable.ClickProbability > 0f &&
                clickable.gameObject.IsVisibleToPlayer() &&
                clickable.IsClickable)
            {
                clickTargets.Add(clickable);
                totalProbability += clickable.ClickProbability;
            }
        }
        // Picks a target by weight: weights 1 and 3 give a total of 4, and a draw of 2.5 passes
        // the first (sum 1) and stops at the second (sum 4). If that target's Click fails, later
        // targets are tried in order, because the running sum stays above the draw.
        float val = UnityEngine.Random.Range(0f,totalProbability);
        float accumulated = 0f;
        for (int i = 0; i < clickTargets.Count; i++)
        {
            accumulated += clickTargets[i].ClickProbability;
            if (val < accumulated)
            {
                if (clickTargets[i].Click())
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// A number given to the robot run on the command line ("-name value"), or the default.
    /// </summary>
    public static float GetRuntimeParam(string name, float defaultValue)
    {
        string[] args = System.Environment.GetCommandLineArgs();
        // The loop stops one short of the end so that args[i+1] always exists. Invariant culture
        // makes "0.5" parse on any locale, and the first pair that parses wins, so "-speed 2.5"
        // returns 2.5.
        for (int i = 0; i < args.Length - 1; i++)
        {
            float value;
            if (args[i] == "-" + name && float.TryParse(args[i + 1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
        }
        return defaultValue;
    }
}
