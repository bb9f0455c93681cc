/*
 * Hides a configured object when this object's collider is clicked. It subscribes to the click
 * event in Start and unsubscribes in OnDestroy.
 */
using QuateVia.game;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class DeactivateObjectWhenClicked : MonoBehaviour
{
    public GameObject objectToDeactivate;

    void Start()
    {
        gameObject.AddEventListener<MouseClickedEvent>(HandleMouseClicked);
    }

    void OnDestroy()
    {
        gameObject.RemoveEventListener<MouseClickedEvent>(HandleMouseClicked);
    }

    void HandleMouseClicked(MouseEvent e)
    {
        // An unassigned or destroyed target is ignored.
        if (objectToDeactivate)
        {
            objectToDeactivate.SetActive(false);
        }
    }
}
