using UnityEngine;
using QuateVia.game;

/**
 * Listens to mouse clicked events on this object and ignores them.
 */
public class IgnoreMouseClicked : MonoBehaviour
{

    void Start()
    {
        // Registering this empty handler is the whole behaviour, and the event is never acted on.
        gameObject.AddEventListener<MouseClickedEvent>(MouseClicked);
    }

    /**
     * Remove event listeners.
     */
    void OnDestroy()
    {
        gameObject.RemoveEventListeners<MouseClickedEvent>();
    }

    /**
     * Mouse clicked event listener.
     */
    void MouseClicked(MouseEvent e)
    { 
    }
}
