/*
 * Static gate over UnityEngine.Input. While inputEnabled is false, every query reports no input,
 * returning false, 0 or an empty string, and mousePosition returns the last value read while input
 * was enabled. The setter logs each change in debug builds.
 */
using UnityEngine;

public class GInput {
	
	private static bool _inputEnabled = true;
	public static bool inputEnabled {
        get {
            return _inputEnabled;
        }
		set {
            _inputEnabled = value;
            if (QuateVia.Game.IsDebugBuild) Debug.Log("*** inputEnabled: " + _inputEnabled);
        }
	}

	public static bool GetKey(KeyCode keyCode) {
		return inputEnabled && Input.GetKey(keyCode);
	}

	public static bool GetKeyDown(KeyCode keyCode) {
		return inputEnabled && Input.GetKeyDown(keyCode);
	}

	public static bool GetKeyUp(KeyCode keyCode) {
		return inputEnabled && Input.GetKeyUp(keyCode);
	}

	/// <summary>
	/// Updated only by reads made while input is enabled. It holds Vector3.zero until the first
	/// such read, and when input is disabled it stays at the last value read.
	/// </summary>
	static Vector3 mousePositionInternal;
	public static Vector3 mousePosition {
		get {
			if (inputEnabled) mousePositionInternal = Input.mousePosition;

			return mousePositionInternal;
		}
	}

	public static string inputString {
		get {
			if (inputEnabled)
				return Input.inputString;
			else
				return string.Empty;
		}
	}

	public static bool GetMouseButton(int key) {
		return inputEnabled && Input.GetMouseButton(key);
	}

	public static bool GetMouseButtonDown(int key) {
		return inputEnabled && Input.GetMouseButtonDown(key);
	}

	public static bool GetMouseButtonUp(int key) {
		return inputEnabled && Input.GetMouseButtonUp(key);
	}

	public static float GetAxis(string axisName) {
		if (!inputEnabled)
			return 0;
		
		return Input.GetAxis(axisName);
	}

	public static bool anyKey {
		get {
			return inputEnabled && Input.anyKey;
		}
	}
}
