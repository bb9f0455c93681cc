using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the lighting setups of a scene, applies the active one and tells the listeners whenever the lighting changes.
/// (The delegate and LightingInfo are declared in LightmapManager.cs.)
/// </summary>
public class LightmapManager : MonoBehaviour
{
	[Serializable]
	public class LightingSetup
	{
		public string name;
		public LightingInfo lighting;

		// Tint for what the scene lights do not light (particles, balloons)
		public Color globalTint = Color.white;
	}

	public static event LightingChangeListener OnLightingChanged;

	public List<LightingSetup> lightingSetups = new List<LightingSetup>();

	// Take the lighting of the loaded scene into the active setup when a level starts
	public bool sampleSceneLighting;

	// Pick a random setup when a level starts
	public bool chooseRandomLighting;

	[SerializeField]
	int activeLightingIndex;

	public LightingSetup ActiveLightingSetup
	{
		// Throws when the list is empty or the index is out of range.
		get { return lightingSetups[activeLightingIndex]; }
	}

	public Color globalTint
	{
		get { return ActiveLightingSetup.globalTint; }
	}

	public int ActiveLightingIndex
	{
		get { return activeLightingIndex; }
		set
		{
			// The index is not range-checked. An invalid one throws inside ApplyLighting.
			activeLightingIndex = value;
			ApplyLighting();
		}
	}

	void Start()
	{
		// Skipped without setups, because ActiveLightingSetup would throw.
		if (lightingSetups.Count > 0)
		{
			ApplyLighting();
		}
	}

	/// <summary>
	/// Reads the scene's sun (direction and colour) into the active setup; the scene's lighting becomes the first setup if there is none.
	/// </summary>
	public void GrabSceneLighting(bool notifyListeners)
	{
		if (lightingSetups.Count == 0)
		{
			lightingSetups.Add(new LightingSetup { name = "Scene" });
			activeLightingIndex = 0;
		}

		LightingSetup setup = ActiveLightingSetup;
		LightingInfo info = setup.lighting;
		if (info.sunLightDirection == null)
		{
			// Falls back to the first Light found, of any kind.
			Light sceneLight = FindObjectOfType<Light>();
			if (sceneLight != null)
			{
				info.sunLightDirection = sceneLight.transform;
			}
		}
		if (info.sunLightDirection != null)
		{
			info.sunLightDirectionVector = info.sunLightDirection.forward;
			Light sun = info.sunLightDirection.GetComponent<Light>();
			if (sun != null)
			{
				info.sunLightColor = sun.color;
			}
		}
		setup.lighting = info;

		if (notifyListeners)
		{
			NotifyLightingChanged();
		}
	}

	void ApplyLighting()
	{
		LightingInfo info = ActiveLightingSetup.lighting;
		if (info.sunLightDirection != null)
		{
			// A zero vector counts as unset and keeps the transform's current direction.
			if (info.sunLightDirectionVector != Vector3.zero)
			{
				info.sunLightDirection.forward = info.sunLightDirectionVector;
			}
			Light sun = info.sunLightDirection.GetComponent<Light>();
			if (sun != null)
			{
				sun.color = info.sunLightColor;
			}
		}
		// Listeners are told even when there is no sun to change.
		NotifyLightingChanged();
	}

	void NotifyLightingChanged()
	{
		// The event is null while nothing is subscribed.
		if (OnLightingChanged != null)
		{
			OnLightingChanged(this);
		}
	}
}
