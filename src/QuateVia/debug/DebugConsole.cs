/*
 * Runs an in-game command console. Each submitted line is echoed in green into a StringBuilder log
 * and passed to ConsoleCommands, and any result is appended. Once the log grows past maxLength
 * characters, it is trimmed from the front at a line boundary. The static instance lets
 * DebugCommands toggle the console, clearing and refocusing the input is deferred to LateUpdate,
 * and Tab requests autocompletion.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Text;
using QuateVia;

namespace Quatevia.debug {
	public class DebugConsole : MonoBehaviour {
		private const string userTypeStart = "<color=\"green\">";
		private const string userTypeEnd = "</color>";
		private const string typeMarker = "> ";
		private const string unknownError = "<color=\"red\">Unknown command</color>";

		public static DebugConsole instance = null;

		public ScrollRect scrollRect;
		public InputField inputField;
		public Text text;

		private StringBuilder sb = new StringBuilder();

		private int reset = 0;
		private int maxLength = 5000;

		private ConsoleCommands consoleCommands;

		void Awake() {
			instance = this;
			// The close command destroys the parent object, which leads to OnDestroy clearing
			// instance.
			consoleCommands = new ConsoleCommands(() => { Destroy(gameObject.transform.parent.gameObject); });
			// Seeds the log with the text already shown, so that content is kept.
			sb.AppendLine(text.text);
		}

		void OnDestroy() {
			instance = null;
		}

		public void Submit () {
			if (EventSystem.current.alreadySelecting) return;

			// Only a Submit button press in this frame runs the input.
			if (Input.GetButtonDown("Submit")) {
				HandleInput();
				// LateUpdate in this frame drops the counter to 1, and the next frame reaches 0,
				// clearing and refocusing the field.
				reset = 2;
			}
		}

		void HandleInput () {
			// Resets the axes so the submit key press is not seen by other input readers this
			// frame.
			Input.ResetInputAxes();

			if (string.IsNullOrEmpty(inputField.text.Trim())) {
				return;
			}

			sb.Append("\n");
			sb.Append(userTypeStart);
			sb.Append(typeMarker);

			string unfilteredInput = inputField.text;

			sb.Append(unfilteredInput);
			sb.Append(userTypeEnd);

			var result = consoleCommands.ParseCommand(unfilteredInput);
			if (!string.IsNullOrEmpty(result)) {
				sb.Append("\n");
				sb.Append(result);
			}

			if (sb.Length > maxLength) {
				int overCount = sb.Length - maxLength;
				string tmp = sb.ToString();
				// Example: at length 5300, overCount is 300, and everything up to the first
				// newline at or after index 300 is removed. If no newline is found, IndexOf
				// returns -1 and nothing is removed.
				int lastNewLine = tmp.IndexOf('\n', overCount);
				sb.Remove(0, lastNewLine+1);
			}
				

			text.text = sb.ToString();
		}

		void LateUpdate() {
			if (reset > 0 && --reset == 0) {
				inputField.text = string.Empty;
				inputField.ActivateInputField();
				inputField.Select();
				scrollRect.verticalNormalizedPosition = 0.0f;
				inputField.text = string.Empty;
				inputField.textComponent.text = string.Empty;
			}
			else if (Input.GetKeyDown(KeyCode.Tab)) {
				Input.ResetInputAxes();
				string newInput = consoleCommands.AutoCompleteCommand(inputField.text);
				if (newInput != null) {
					inputField.text = newInput;
					inputField.MoveTextEnd(false);
				}
			}
		}
	}
}
