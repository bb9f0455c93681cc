using UnityEngine;

/// <summary>
/// Listener for when the player leaves a menu. This does not include transitions
/// from window to window within the same menu -- only when the animator for a menu
/// has completely completed its leave animation. For example, if you move back
/// and forth between different animations in a toolbar (accumulating separate
/// animators that are attached to different GameObjects in a hierarchy) the listener
/// will only trigger when the final leave animation has been completed on the main
/// animator.
/// 
/// The GameObject returned is the one that was assigned to the main menuAnimator.
/// </summary>
public delegate void OnLeavingMenus(GameObject lastMenu);
