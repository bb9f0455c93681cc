/*
 * Trial item that shrinks away when faded and, when recycled, restores its fade, pulse, scale,
 * listeners, item and text before the base reset.
 */
using UnityEngine;
using System.Collections;
using Prime31.GoKitLite;
using QuateVia.game;

public class FlowTrialObject : TrialObject {
	public override IEnumerator Fade() {
		// Tweens to zero scale over one second with a back ease-in; yielding until the tween ends
		// lets callers wait on the fade.
		int scaleTweenId = GoKitLite.instance.scaleTo(transform, 1, Vector3.zero).setEaseFunction(GoKitLiteEasing.Back.EaseIn).getId();
		while (GoKitLite.instance.isTweenActive(scaleTweenId)) yield return null;
	}

	public override void ResetTrialObject() {
		ItemFadeOut itemFadeOutScript = GetComponent<ItemFadeOut>();
		if (itemFadeOutScript != null) {
			itemFadeOutScript.SetAlpha(1);
			itemFadeOutScript.enabled = false;
		}
		gameObject.StopPulseAnimation();
		transform.localScale = Vector3.one;

		gameObject.RemoveEventListeners<MouseClickedEvent>();

		Item = null;

		// Text script
		var tm = GetComponentInChildren<TextMesh>();
		if (tm != null) {
			tm.GetComponent<Renderer>().enabled = true;
			tm.text = string.Empty;
		}

		base.ResetTrialObject();
	}
}
