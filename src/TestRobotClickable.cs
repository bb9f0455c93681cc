/*
 * Lets the test robot find and press a control on this object or its children. IsClickable and
 * Click both check an EventDispatcher first, then a UI Button, then a ColorSlider. Click fires the
 * first component found and picks a random colour on a slider, without repeating IsClickable's
 * enabled and active checks.
 */
using UnityEngine;

public class TestRobotClickable : MonoBehaviour {
	public float ClickProbability = 1.0f;

	public virtual  bool IsClickable {
		get {
            EventDispatcher dispatcher = gameObject.GetComponentInChildrenRecursive<EventDispatcher>();
			var button = gameObject.GetComponentInChildrenRecursive<UnityEngine.UI.Button>();
   			var colorSlider = gameObject.GetComponentInChildrenRecursive<ColorSlider>();
			if(dispatcher != null && dispatcher.enabled && dispatcher.gameObject.activeInHierarchy && dispatcher.IsClickable()) {
				return true;
			} else if(button != null && button.enabled && button.gameObject.activeInHierarchy && button.IsInteractable()) {
				return true;
			} else {
				return (colorSlider != null && colorSlider.gameObject.activeInHierarchy && colorSlider.enabled);
			}
        }
	}

	/// <summary>
	/// Returns false only when none of the three components is found.
	/// </summary>
	public virtual bool Click() {
        EventDispatcher dispatcher = gameObject.GetComponentInChildrenRecursive<EventDispatcher>();
		if(dispatcher != null) {
			dispatcher.NotifyMouseClicked();
			return true;
		}		
		var button = gameObject.GetComponentInChildrenRecursive<UnityEngine.UI.Button>();
		if(button != null) {
			button.onClick.Invoke();
			return true;
		}
   		var colorSlider = gameObject.GetComponentInChildrenRecursive<ColorSlider>();
   		if(colorSlider != null) {
			colorSlider.PickColor(RandRange.RandFloat(0, 1));
			return true;
		}
		return false;
	}
}
