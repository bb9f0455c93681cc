/*
 * Forwards Unity's application pause, focus and quit callbacks to C# events, so other code can
 * subscribe to them. Each callback invokes its event only when there are subscribers. Focus reuses
 * the pause delegate because both carry one bool.
 */
using UnityEngine;

public class PlayerDataSaverEvents : MonoBehaviour
{
    public delegate void OnApplicationPauseHandler(bool pauseStatus);

    public delegate void OnApplicationQuitHandler();


    public event OnApplicationPauseHandler OnApplicationPauseListener;

    public event OnApplicationPauseHandler OnApplicationFocusListener;

    public event OnApplicationQuitHandler OnApplicationQuitListener;


    /// <summary>
    /// An override that does not call the base method stops this event from firing.
    /// </summary>
    protected virtual void OnApplicationPause(bool pauseStatus)
    {
        if (OnApplicationPauseListener != null)
            OnApplicationPauseListener(pauseStatus);
    }


    protected virtual void OnApplicationFocus(bool focusStatus)
    {
        if (OnApplicationFocusListener != null)
            OnApplicationFocusListener(focusStatus);
    }


    protected virtual void OnApplicationQuit()
    {
        if (OnApplicationQuitListener != null)
            OnApplicationQuitListener();
    }
}
