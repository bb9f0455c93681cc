/*
 * On Start, tweens this transform to the target's position at that moment over moveTime seconds,
 * then shows the pointer when the move completes.
 */
using Prime31.GoKitLite;
using UnityEngine;

public class TutorialSelection : MonoBehaviour
{
    public Transform target;
    public float moveTime;
    public GameObject pointer;

    private void Start()
    {
        GoKitLite.instance.positionTo(transform, moveTime, target.position)
            .setCompletionHandler(trans =>
            {
                pointer.SetActive(true);
            });
    }
}
