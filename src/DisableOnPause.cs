/*
 * Deactivates its own GameObject whenever a pause begins, and unpausing does not reactivate it. It
 * unsubscribes on destroy unless the game has already exited.
 */
using UnityEngine;
using QuateVia;
using static QuateVia.Ekapeli;

public class DisableOnPause : MonoBehaviour 
{
    void Start()
    {
        EkapeliInstance.PauseEvent += PauseListener;
    }

    void OnDestroy()
    {
        if (!QuateVia.Game.Exited)
        {
            EkapeliInstance.PauseEvent -= PauseListener;
        }
    }

    void PauseListener(bool value, PauseCause cause)
    {
        if (value)
        {
            gameObject.SetActive(false);
        }
    } 
}
