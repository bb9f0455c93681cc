/*
 * Robot driver for the desk level selector. Once the component is enabled, a coroutine clicks the
 * level button through its EventDispatcher every second, with no end. About every 30 seconds it
 * also checks whether a next level remains. When none does, it resets a Watchdog component on the
 * same object, which is found once and then cached.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuateVia.levelselector;

public class RobotDeskLevelSelector : Robot
{
    private const float WATCHDOG_TEST_INTERVAL = 30;
    private float lastWatchdogTest;
    
    private DeskLevelSelector _module;
    /// <summary>
    /// Looked up once and cached. While the lookup returns null, the search repeats on every
    /// access.
    /// </summary>
    public DeskLevelSelector Module
    {
        get
        {
            if (_module == null)
            {
                _module = GameModule.FindModule<DeskLevelSelector>();
            }
            return _module;
        }
    }

    private Watchdog _watchdog;

    void Start()
    {
        lastWatchdogTest = Time.time;
    }
    
    void OnEnable()
    {
        StartCoroutine(RunRobot());
    }

    private IEnumerator RunRobot()
    {
        while (true)
        {
            yield return new WaitForSeconds(1);
            Module.levelButton.GetComponent<EventDispatcher>().NotifyMouseClicked();
            
            // Watchdog refresh test
            float now = Time.time;
            if (now - lastWatchdogTest >= WATCHDOG_TEST_INTERVAL)
            {
                var nextLevel = Module.GetNextLevel();
                if (nextLevel == null)
                {
                    if (_watchdog == null)
                    {
                        _watchdog = gameObject.GetComponent<Watchdog>();
                    }
                    if (_watchdog != null)
                    {
                        _watchdog.Reset();
                    }
                }
                lastWatchdogTest = now;
            }
        }
    }
}
