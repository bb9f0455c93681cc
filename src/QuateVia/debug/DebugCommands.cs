/*
 * Registers keyboard shortcuts as BaseDebugCommand entries and polls each one every frame while
 * the app is not paused, so each action runs on its key combination. The time-scale and cheat
 * toggles are added only in debug builds. It also owns an on-demand FPS overlay: a child object
 * whose text is refreshed whenever its FPSScript reports a new reading.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using QuateVia;
using QuateVia.levelselector;
using QuateVia.levelselector.stars;

namespace Quatevia.debug {
	public class DebugCommands : MonoBehaviour {
		public List<BaseDebugCommand> commands;

		private bool focused = false;

		private GUIText _guiText;
		private FPSScript _fpsScript;
			
		private string guiTextStr = "Debug mode\n" +
									"FPS: [FPS]";

		GameObject debugObject;

		void Start () {
			// Polling starts enabled, so commands work before any focus event arrives.
			focused = true;
			commands = new List<BaseDebugCommand>();
			commands.Add(new BaseDebugCommand(ToggleFPSMeter, KeyCode.F1));
			// F2 is bound again below with LeftShift instead of LeftControl.
			commands.Add(new BaseDebugCommand(() => Ekapeli.EkapeliInstance.ToggleTestRobot(), KeyCode.F2, KeyCode.LeftControl));
			commands.Add(new BaseDebugCommand(ShowDebugConsole, KeyCode.F6, KeyCode.LeftControl));
			commands.Add(new BaseDebugCommand(ProfileExporter.ExportProfiles, KeyCode.E, KeyCode.LeftControl, KeyCode.LeftShift));
			commands.Add(new BaseDebugCommand(Ekapeli.EkapeliInstance.TakeScreenShots, KeyCode.F3, KeyCode.LeftControl));
			commands.Add(new BaseDebugCommand(ScreenCapture, KeyCode.F2, KeyCode.LeftShift));

			// Acts only when the current module is a level selector; otherwise the key does
			// nothing.
			commands.Add(new BaseDebugCommand(() => {
				var currentModule = GameModule.FindModule();
				if (currentModule is BaseLevelSelector) {
					((BaseLevelSelector)currentModule).HandleLevelCheat();
				}
			},
				KeyCode.T, KeyCode.LeftControl));

			commands.Add(new BaseDebugCommand(() => {
				// The skip is only attempted in the StarStream scene.
				if (Ekapeli.EkapeliInstance.CurrentSceneName == SceneName.StarStream) {
					GameModule.FindModule<StarsLevelSelector>().SkipStream();
				}
			}, KeyCode.Y, KeyCode.LeftControl, KeyCode.LeftShift));

			if (Game.IsDebugBuild) {
				commands.Add(new BaseDebugCommand(() => {
						Ekapeli.CheatsEnabled = !Ekapeli.CheatsEnabled;
					}, KeyCode.D, KeyCode.LeftControl, KeyCode.LeftShift));

				commands.Add(new BaseDebugCommand(() => {
						// Each trigger lowers timeScale by half the frame's deltaTime, floored at
						// 0. For example, from 1.0 with a deltaTime of 0.02 it goes to 0.99.
						// PageUp raises it with a cap of 5, and Home restores 1.
						float newTime = Time.timeScale - Time.deltaTime * 0.5f;
						Time.timeScale = Mathf.Max(0.0f, newTime);
					}, KeyCode.PageDown, KeyCode.LeftControl));
				
				commands.Add(new BaseDebugCommand(() => {
						float newTime = Time.timeScale + Time.deltaTime * 0.5f;
						Time.timeScale = Mathf.Min(5.0f, newTime);
					}, KeyCode.PageUp, KeyCode.LeftControl));

				commands.Add(new BaseDebugCommand(() => {
						Time.timeScale = 1.0f;
					}, KeyCode.Home, KeyCode.LeftControl));
			}
		}

		/// <summary>
		/// Toggles the console based on DebugConsole.instance, which the console sets in Awake and
		/// clears in OnDestroy; opening it instantiates the "DebugConsole" prefab from Resources.
		/// </summary>
		public static void ShowDebugConsole() {
			if (DebugConsole.instance == null) {
				Debug.Log("Show debug console");
				Instantiate(Resources.Load("DebugConsole"));
			}
			else {
				Debug.Log("Close debug console");
				Destroy(DebugConsole.instance.gameObject);
			}
		}

		void OnApplicationFocus() {
			focused = true;
		}

		/// <summary>
		/// Pausing stops command polling until focus returns.
		/// </summary>
		void OnApplicationPause() {
			focused = false;
		}

		void Update () {
			if (!focused) {
				return;
			}

			if(commands != null && commands.Count > 0) {
				for(int i = 0; i < commands.Count; i++) {
					BaseDebugCommand command = commands[i];
					command.Update();
				}
			}

			// _fpsScript is created together with debugObject, so it is set whenever debugObject
			// exists; clearing the flag rebuilds the text once per reading.
			if (debugObject != null && _fpsScript.updated) {
				_fpsScript.updated = false;
				_guiText.text = guiTextStr.Replace("[FPS]", _fpsScript.fpsStr);
			}
		}

		public void ToggleFPSMeter() {
			if (debugObject == null) {
				debugObject = new GameObject("Debug");
				debugObject.layer = LayerMask.NameToLayer("GUI");
				debugObject.transform.parent = transform;
				// GUIText uses viewport coordinates, so this places the text near the top-left
				// corner.
				debugObject.transform.position = new Vector3(0.02f, 0.9f, 0);

				_guiText = debugObject.AddComponent<GUIText>();
				_guiText.color = Color.magenta;
				_guiText.fontSize = 20;
				_guiText.richText = false;

				_fpsScript = debugObject.AddComponent<FPSScript>();
			}
			else {
				// Destroying the object also removes its GUIText and FPSScript; nulling the field
				// makes the next toggle rebuild them.
				Destroy(debugObject);
				debugObject = null;
			}
		}

		void ScreenCapture() {
			StartCoroutine(TakeScreenshot());
		}

		IEnumerator TakeScreenshot() {
			// Waiting for the end of the frame lets rendering finish before the capture; 4 is the
			// supersize factor.
			yield return new WaitForEndOfFrame();

			Application.CaptureScreenshot(@"c:\temp\screenshots\shotti.png", 4);
		}
	}
}
