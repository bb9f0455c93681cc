using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using QuateVia.game;

using UnityEngine;

/// <summary>
/// GameObject helpers: input events and clickability (through EventDispatcher), components, bounds and layers,
/// and positions in logical coordinates: x from -1 (left edge of the screen) to 1 (right edge), y in world units
/// of the orthographic game camera (size 1, so -1 is the bottom and 1 the top).
/// </summary>
public static class GameObjectExtensions {

	/// <summary>
	/// When set, every object counts as visible (batch runs of the test robot).
	/// </summary>
	public static bool alwaysVisibleToPlayer;

	/// <summary>
	/// Entries are keyed weakly on the GameObject, so stored data does not keep it alive. Each
	/// object gets its own dictionary on the first write.
	/// </summary>
	static readonly ConditionalWeakTable<GameObject, Dictionary<string, object>> internalData = new ConditionalWeakTable<GameObject, Dictionary<string, object>>();

	#region Events and clickability

	public static void AddEventListener<T>(this GameObject gameObject, GameEventListener<T> listener) where T : BaseEvent {
		EventDispatcher.AddEventListener(gameObject, listener);
	}

	public static void RemoveEventListener<T>(this GameObject gameObject, GameEventListener<T> listener) where T : BaseEvent {
		EventDispatcher.RemoveEventListener(gameObject, listener);
	}

	public static void RemoveEventListeners<T>(this GameObject gameObject) where T : BaseEvent {
		EventDispatcher.RemoveEventListeners<T>(gameObject);
	}

	/// <summary>
	/// Remove all event listeners from the object.
	/// </summary>
	public static void RemoveEventListeners(this GameObject gameObject) {
		EventDispatcher.Reset(gameObject);
	}

	public static void SetClickable(this GameObject gameObject, bool value = true) {
		// Adds an EventDispatcher if the object has none, so this works on any object.
		gameObject.AddOrGetComponent<EventDispatcher>().SetClickable(value);
	}

	public static bool IsClickable(this GameObject gameObject) {
		EventDispatcher dispatcher = gameObject.GetComponent<EventDispatcher>();
		// An object without an EventDispatcher never counts as clickable.
		return dispatcher != null && dispatcher.IsClickable();
	}

	/// <summary>
	/// Whether the object is active and, if checkOnScreen is set, drawn at least partly inside the screen by a camera that renders its layer.
	/// </summary>
	public static bool IsVisibleToPlayer(this GameObject gameObject, bool checkOnScreen = true) {
		// The global override is checked first, so it also makes inactive objects count as
		// visible.
		if (alwaysVisibleToPlayer) return true;
		if (!gameObject.activeInHierarchy) return false;
		if (!checkOnScreen) return true;

		// UI elements are projected to screen pixels. For an overlay canvas the camera is null,
		// which WorldToScreenPoint takes as plain screen space.
		RectTransform rectTransform = gameObject.transform as RectTransform;
		if (rectTransform != null) {
			Canvas canvas = gameObject.GetComponentInParent<Canvas>();
			Camera canvasCamera = canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
			Vector3[] corners = new Vector3[4];
			rectTransform.GetWorldCorners(corners);
			Vector2 min = RectTransformUtility.WorldToScreenPoint(canvasCamera, corners[0]);
			Vector2 max = RectTransformUtility.WorldToScreenPoint(canvasCamera, corners[2]);
			// Any overlap with the screen is enough; a rect from x -50 to 10 counts as visible.
			return max.x > 0 && max.y > 0 && min.x < Screen.width && min.y < Screen.height;
		}

		// Uses the bounds of this object's and its children's renderers, active ones only.
		Bounds bounds = gameObject.GetBounds(true, false);
		List<Camera> cameras = gameObject.RenderingCameras(true);
		for (int i = 0; i < cameras.Count; ++i) {
			Vector3 min = cameras[i].WorldToViewportPoint(bounds.min);
			Vector3 max = cameras[i].WorldToViewportPoint(bounds.max);
			// Tests overlap with the viewport (0..1) using only the min and max corners. The edges
			// are inclusive, so a box that just touches the border counts.
			if (max.x >= 0 && max.y >= 0 && min.x <= 1 && min.y <= 1) return true;
		}
		return false;
	}

	#endregion

	#region Components and hierarchy

	public static T AddOrGetComponent<T>(this GameObject gameObject) where T : Component {
		T component = gameObject.GetComponent<T>();
		if (component == null) component = gameObject.AddComponent<T>();
		return component;
	}

	/// <summary>
	/// Finds the component on the object or on any of its descendants, active or not.
	/// </summary>
	public static T GetComponentInChildrenRecursive<T>(this GameObject gameObject) where T : Component {
		T component = gameObject.GetComponent<T>();
		if (component != null) return component;

		Transform transform = gameObject.transform;
		for (int i = 0; i < transform.childCount; ++i) {
			component = transform.GetChild(i).gameObject.GetComponentInChildrenRecursive<T>();
			if (component != null) return component;
		}
		return null;
	}

	/// <summary>
	/// Finds the root object with the name or creates it.
	/// </summary>
	public static GameObject FindOrCreateGameObject(string name) {
		// GameObject.Find sees only active objects, so when the only object with this name is
		// inactive, a new one is made.
		GameObject gameObject = GameObject.Find(name);
		if (gameObject == null) gameObject = new GameObject(name);
		return gameObject;
	}

	/// <summary>
	/// Puts a new object in the place of this one in the hierarchy and makes this its child, so that the two can be moved separately.
	/// </summary>
	public static GameObject Wrap(this GameObject gameObject, string name) {
		Transform transform = gameObject.transform;
		GameObject wrapper = new GameObject(name);
		// Same layer, so cameras and layer masks treat the wrapper like the object.
		wrapper.layer = gameObject.layer;

		Transform wrapperTransform = wrapper.transform;
		// Parented without keeping its world position, so the local values copied below mean the
		// same thing under the same parent.
		wrapperTransform.SetParent(transform.parent, false);
		wrapperTransform.localPosition = transform.localPosition;
		wrapperTransform.localRotation = transform.localRotation;
		// Takes the object's slot among its siblings, so sibling order does not change.
		wrapperTransform.SetSiblingIndex(transform.GetSiblingIndex());

		// The object's local position and rotation are reset, and the wrapper has scale 1. The
		// object therefore stays where it was in the world and keeps its own scale.
		transform.SetParent(wrapperTransform, false);
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		return wrapper;
	}

	public static GameObject Wrap(this GameObject gameObject) {
		return gameObject.Wrap(gameObject.name + " Wrapper");
	}

	/// <summary>
	/// Instantiates the prefab and calls beforeAwake on the copy before its components wake up.
	/// </summary>
	public static GameObject InstantiateCustom(this GameObject prefab, Action<GameObject> beforeAwake) {
		// Copying an inactive prefab gives an inactive copy, so Awake waits for SetActive below.
		// The prefab's own state is restored right after.
		bool wasActive = prefab.activeSelf;
		prefab.SetActive(false);
		GameObject instance = (GameObject)UnityEngine.Object.Instantiate(prefab);
		prefab.SetActive(wasActive);

		beforeAwake(instance);
		// If the prefab was inactive, the copy stays inactive and wakes only when activated later.
		instance.SetActive(wasActive);
		return instance;
	}

	public static void SetLayerRecursively(this GameObject gameObject, int layer) {
		gameObject.layer = layer;
		Transform transform = gameObject.transform;
		for (int i = 0; i < transform.childCount; ++i) {
			transform.GetChild(i).gameObject.SetLayerRecursively(layer);
		}
	}

	public static void ChangeLayerRecursively(this GameObject gameObject, int layer) {
		gameObject.SetLayerRecursively(layer);
	}

	/// <summary>
	/// Places the object at the depth of the layer, keeping its x and y. The layers lie close together (a hundredth
	/// of a unit apart), as the flow game's worm (Background) reaches its items (WORLD) by their distance.
	/// </summary>
	public static void SetObjectLayer(this GameObject gameObject, ObjectLayer layer) {
		Vector3 position = gameObject.transform.localPosition;
		// The z is the layer value times 0.01; a layer of value 3 lies at z 0.03.
		position.z = (float)layer * 0.01f;
		gameObject.transform.localPosition = position;
	}

	/// <summary>
	/// The cameras whose culling mask includes the object's layer.
	/// </summary>
	public static List<Camera> RenderingCameras(this GameObject gameObject, bool enabledOnly = false) {
		// With enabledOnly set, Camera.allCameras lists only enabled cameras.
		Camera[] cameras = enabledOnly ? Camera.allCameras : UnityEngine.Object.FindObjectsOfType<Camera>();
		List<Camera> result = new List<Camera>();
		// Layer n is bit n of the culling mask; for example, layer 5 gives 32.
		int layerMask = 1 << gameObject.layer;
		for (int i = 0; i < cameras.Length; ++i) {
			if ((cameras[i].cullingMask & layerMask) != 0) result.Add(cameras[i]);
		}
		return result;
	}

	#endregion

	#region Rendering

	/// <summary>
	/// World bounds of the object's renderers; an empty box at its position if it has none.
	/// </summary>
	public static Bounds GetBounds(this GameObject gameObject, bool includeChildren = true, bool includeInactive = false) {
		Renderer[] renderers = includeChildren ? gameObject.GetComponentsInChildren<Renderer>(includeInactive) : gameObject.GetComponents<Renderer>();
		// Returns a zero size box instead of failing on an object with no renderers.
		if (renderers.Length == 0) return new Bounds(gameObject.transform.position, Vector3.zero);

		// Starts from the first renderer's bounds. An empty default Bounds would pull the box
		// toward the world origin.
		Bounds bounds = renderers[0].bounds;
		for (int i = 1; i < renderers.Length; ++i) {
			bounds.Encapsulate(renderers[i].bounds);
		}
		return bounds;
	}

	public static void SetSprite(this GameObject gameObject, Sprite sprite) {
		gameObject.GetComponent<SpriteRenderer>().sprite = sprite;
	}

	public static void SetMaterial(this GameObject gameObject, Material material) {
		gameObject.GetComponent<Renderer>().material = material;
	}

	#endregion

	#region Transform in logical coordinates

	public static void SetLogicalPosition(this GameObject gameObject, float x, float y) {
		Vector3 position = gameObject.transform.localPosition;
		// x is scaled by the aspect. At 16:9 (aspect about 1.78) the view spans x -1.78..1.78, so
		// x 1 is the right edge. The values are local, so they match the screen only under an
		// unmoved, unscaled parent.
		gameObject.transform.localPosition = new Vector3(x * Camera.main.aspect, y, position.z);
	}

	public static void SetLogicalPositionX(this GameObject gameObject, float x) {
		Vector3 position = gameObject.transform.localPosition;
		position.x = x * Camera.main.aspect;
		gameObject.transform.localPosition = position;
	}

	public static void SetLogicalPositionY(this GameObject gameObject, float y) {
		Vector3 position = gameObject.transform.localPosition;
		position.y = y;
		gameObject.transform.localPosition = position;
	}

	public static float GetLogicalPositionX(this GameObject gameObject) {
		// Inverse of SetLogicalPositionX: a local x of 1.78 at aspect 1.78 gives 1.
		return gameObject.transform.localPosition.x / Camera.main.aspect;
	}

	public static float GetLogicalPositionY(this GameObject gameObject) {
		return gameObject.transform.localPosition.y;
	}

	public static float GetLogicalWidth(this GameObject gameObject) {
		// World width divided by the aspect, so 2 means the full screen width. Height needs no
		// division because y is already in world units.
		return gameObject.GetBounds().size.x / Camera.main.aspect;
	}

	public static float GetLogicalHeight(this GameObject gameObject) {
		return gameObject.GetBounds().size.y;
	}

	public static void SetScale(this GameObject gameObject, float scale) {
		gameObject.transform.localScale = new Vector3(scale, scale, scale);
	}

	public static void SetScaleX(this GameObject gameObject, float scaleX) {
		Vector3 scale = gameObject.transform.localScale;
		scale.x = scaleX;
		gameObject.transform.localScale = scale;
	}

	public static void SetScaleY(this GameObject gameObject, float scaleY) {
		Vector3 scale = gameObject.transform.localScale;
		scale.y = scaleY;
		gameObject.transform.localScale = scale;
	}

	/// <summary>
	/// Turns the object in the screen plane; the angle is in radians.
	/// </summary>
	public static void SetAngle(this GameObject gameObject, float angle) {
		// Radians are converted for Quaternion.Euler; Mathf.PI / 2 gives 90 degrees about z.
		gameObject.transform.localRotation = Quaternion.Euler(0, 0, angle * Mathf.Rad2Deg);
	}

	#endregion

	#region Internal data

	/// <summary>
	/// Stores a value on the object under the key.
	/// </summary>
	public static void SetInternalData(this GameObject gameObject, string key, object value) {
		// Replaces any earlier value under the same key.
		internalData.GetOrCreateValue(gameObject)[key] = value;
	}

	/// <summary>
	/// The value stored on the object under the key, or null.
	/// </summary>
	public static object GetInternalData(this GameObject gameObject, string key) {
		Dictionary<string, object> data;
		object value;
		// Returns null both for a missing key and for a stored null.
		if (internalData.TryGetValue(gameObject, out data) && data.TryGetValue(key, out value)) return value;
		return null;
	}

	#endregion
}
