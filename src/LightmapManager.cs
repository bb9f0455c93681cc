using UnityEngine;
using System;

/// <summary>
/// Listeners receive the manager itself, so one handler can serve several managers.
/// </summary>
public delegate void LightingChangeListener(LightmapManager manager);

/**
* Struct storing all environmental lighting information
*/

[System.Serializable]
public struct LightingInfo
{
	/// <summary>
	/// Copying this struct copies array references, not the arrays themselves.
	/// </summary>
	public Texture2D[]  lightmaps;
	public string[] 	lightmapResources;

	public Color  		ambientLightColor;

	public Transform   	sunLightDirection;
	public Vector3      sunLightDirectionVector;
	public Color  		sunLightColor;
	public float 		sunLightIntensity;

	public Vector3   	playerLightDirection;
	public Color  		playerLightColor;
	public float 		playerLightIntensity;

	// Colors for the skybox shader
	public Gradient		skyGradient;
	public Color   		fogColor;
	public GameObject 	cloudPrefab;

	// The color the raycast backdrop will have behind text
	public Color 		backgroundColor;
}
