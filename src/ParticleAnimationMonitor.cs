using UnityEngine;

public class ParticleAnimationMonitor : MonoBehaviour {
    public delegate void AnimationFinishedHandler(ParticleAnimationMonitor star);
    public event AnimationFinishedHandler AnimationFinishedObservers;

    private bool playing = false;

    public bool IsPlaying {
        get { return playing; }
    }

    /// <summary>
    /// Without a ParticleSystem nothing plays and observers are never notified.
    /// </summary>
    public void MonitoredPlay() {
        if (GetComponent<ParticleSystem>() != null) {
            playing = true;

            GetComponent<ParticleSystem>().Play();
            // Call animation finishing with delay. This is not really too nice way, but it's the only way
            // to find out whether the particle animation has finished.
            Invoke("HandleAnimationFinishing", GetComponent<ParticleSystem>().startLifetime);
        }
    }

    /// <summary>
    /// Runs startLifetime seconds after Play. Observers receive this monitor so that one handler
    /// can tell several effects apart.
    /// </summary>
    private void HandleAnimationFinishing() {
        playing = false;

        if (AnimationFinishedObservers != null) {
            AnimationFinishedObservers(this);
        }
    }
}
