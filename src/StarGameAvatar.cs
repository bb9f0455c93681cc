/*
 * Makes the star game avatar look through its telescope. A trigger starts the look animation and
 * the eyes are pointed at the telescope end. A coroutine then checks every half second until the
 * base layer is back in the idle state with the parameter cleared, and only then frees the eyes.
 */
using UnityEngine;
using System.Collections;
using QuateVia.avatar;

public class StarGameAvatar : MonoBehaviour {
    private const string AVATAR_IDLE_STATE_NAME = "Idle";
    private static readonly int AVATAR_LOOK_ANIMATION_ID = Animator.StringToHash ("LookThroughTelescope");

    internal Animator avatarAnimator;
    private EyeFollower avatarEyes;
    public Transform telescopeEnd;

    private void Start() {
        // Both components are fetched in Start, so calling LookThroughTelescope before Start has
        // run would use unset fields.
        this.avatarEyes = gameObject.GetComponent<EyeFollower>();
        this.avatarAnimator = gameObject.GetComponentInChildren<Animator>();
        if (avatarAnimator == null)
            Debug.LogError("Unable to find Animator instance in object " + this);
    }

    public void LookThroughTelescope() {
        StartCoroutine(LookThroughTelescopeRoutine());
    }

    private IEnumerator LookThroughTelescopeRoutine() {
        this.avatarEyes.lookAt = this.telescopeEnd;
        this.avatarAnimator.SetTrigger (AVATAR_LOOK_ANIMATION_ID);

        // Wait as long as we are not in an idle (= no looking) animation
        AnimatorStateInfo stateInfo = this.avatarAnimator.GetCurrentAnimatorStateInfo(0);
        // GetBool on the trigger's hash stays true while the trigger is still pending, so the loop
        // cannot end before the animator has consumed the trigger.
        while (!stateInfo.IsName(AVATAR_IDLE_STATE_NAME) || this.avatarAnimator.GetBool(AVATAR_LOOK_ANIMATION_ID)) {
            yield return new WaitForSeconds(0.5f);
            stateInfo = this.avatarAnimator.GetCurrentAnimatorStateInfo(0);
        }

        this.avatarEyes.lookAt = null;
    }
}
