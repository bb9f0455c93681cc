using UnityEngine;

/// <summary>
/// Starts and stops the pulsing highlight (PulseAnimation) of an object.
/// </summary>
public static class PulseAnimationExtensions
{
    public static void StartPulseAnimation(this GameObject gameObject)
    {
        gameObject.AddOrGetComponent<PulseAnimation>().enabled = true;
    }

    public static void StopPulseAnimation(this GameObject gameObject)
    {
        // Does nothing on an object that never pulsed. Disabling restores the original scale and
        // leaves the component attached.
        PulseAnimation pulse = gameObject.GetComponent<PulseAnimation>();
        if (pulse != null)
        {
            pulse.enabled = false;
        }
    }
}
