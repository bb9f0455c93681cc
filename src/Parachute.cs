/*
 * Deploys a parachute: it fires an animator trigger, wears the parachute item at 1% scale and
 * starts a linear world-space descent, after which Update grows the parachute in step with the
 * animator's transition.
 */
using UnityEngine;
using Prime31.GoKitLite;
using QuateVia.avatar;
using QuateVia.avatar.items;

[RequireComponent(typeof(PlayerAvatar))]
public class Parachute : MonoBehaviour
{
    private const float VERTICAL_DROP_SPEED = 4f;   // units/sec
    private const float DROP_DISTANCE = 40f;

    private static readonly int AVATAR_PARACHUTE_TRIGGER_ID = Animator.StringToHash("DeployParachute");

    public PlayerAvatar avatar;
    public WearableItem parachuteItem;
    private Animator animator;

    private GameObject instantiatedParachuteObject;
    public Vector3 droppingSpeed = new Vector3(0, -VERTICAL_DROP_SPEED, 0);



    /// <summary>
    /// Detaching the object makes the descent run in world space; it covers DROP_DISTANCE along
    /// droppingSpeed's direction at its magnitude, 40 / 4 = 10 s with the defaults.
    /// </summary>
    public void Deploy()
    {
        animator = GetComponentInChildren<Animator>();
        animator.SetTrigger(AVATAR_PARACHUTE_TRIGGER_ID);
        instantiatedParachuteObject = avatar.WearItem(parachuteItem.gameObject, false, true);
        instantiatedParachuteObject.transform.localScale = Vector3.one * 0.01f;
        transform.parent = null;

        float duration = DROP_DISTANCE / droppingSpeed.magnitude;
        GoKitLite.instance.positionTo(transform, duration, transform.position + droppingSpeed.normalized * DROP_DISTANCE).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
    }

    /// <summary>
    /// While layer 0 is transitioning, the parachute's scale follows the transition's normalized
    /// time, clamped to 0.01 to 1; before Deploy, animator is still null so nothing happens.
    /// </summary>
    private void Update()
    {
        if(animator != null && instantiatedParachuteObject != null && animator.IsInTransition(0))
        {
            var info = animator.GetAnimatorTransitionInfo(0);
            float time = Mathf.Clamp(info.normalizedTime, 0.01f, 1f);
            instantiatedParachuteObject.transform.localScale = Vector3.one * time;
        }
    }
}
