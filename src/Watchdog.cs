/*
 * Raises WatchdogTimeoutListeners when timeoutValue seconds of game time pass without a Reset
 * call, checking once per frame. After firing it resets itself, so it fires again after each
 * further full timeout.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

public class Watchdog : MonoBehaviour {
    private const float DEFAULT_WATCHDOG_TIMEOUT = 1000; // sec
    private float watchdogTimer;
    public float timeoutValue = DEFAULT_WATCHDOG_TIMEOUT;

    public delegate void WathdogHandler(Watchdog watchdog);
    public event WathdogHandler WatchdogTimeoutListeners;
    private void Start() {
        Reset();
    }
    private void Update() {
        CheckWatchdog();
    }
    public void Reset() {
        Debug.Log("Watchdog ("+this.gameObject+") resetted.");
        watchdogTimer = Time.time;
    }
    public void WatchdogTimeout() {
        Debug.LogWarning("Wathdog (" + this.gameObject + ") timed out in \"" + SceneManager.GetActiveScene().name + "\"! - Timeout: " + timeoutValue + " seconds, Playtime: " + Time.time + " seconds - " + DateTime.Now.ToString());
        if(WatchdogTimeoutListeners != null) {
            WatchdogTimeoutListeners(this);
        }
        Reset();
    }
    private void CheckWatchdog() {
        float time = Time.time;
        // Time.time follows the time scale and does not advance while the scale is zero, so time
        // spent at scale zero does not count toward the timeout.
        if(time > watchdogTimer + timeoutValue) {
            WatchdogTimeout();
        }
    }
}
