using System;
using UnityEngine;

namespace Quatevia.debug {
	/// <summary>
	/// A debug hotkey: runs the action in the frame the first key goes down while the other keys (modifiers) are held.
	/// </summary>
	public class BaseDebugCommand {
		private readonly Action action;
		private readonly KeyCode[] keys;

		public BaseDebugCommand(Action action, params KeyCode[] keys) {
			this.action = action;
			this.keys = keys;
		}

		public void Update() {
			// Fires once per press of the first key, only if all other keys are already held. An
			// empty key list never fires.
			if (keys.Length == 0 || !Input.GetKeyDown(keys[0])) {
				return;
			}
			for (int i = 1; i < keys.Length; i++) {
				if (!Input.GetKey(keys[i])) {
					return;
				}
			}
			action();
		}
	}
}
