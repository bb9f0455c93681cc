using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A strip of colours picked by position (0 = one end, 1 = the other; a slider's value change calls PickColor):
/// the colour of the gradient at that point goes to the colorPicked listeners.
/// </summary>
public class ColorSlider : MonoBehaviour
{
	[Serializable]
	public class ColorPickedEvent : UnityEvent<Color> { }

	public Gradient colors = new Gradient();
	public ColorPickedEvent colorPicked = new ColorPickedEvent();

	public void PickColor(float position)
	{
		// Positions outside 0..1 are clamped, so they pick the colour at the nearer end.
		colorPicked.Invoke(colors.Evaluate(Mathf.Clamp01(position)));
	}
}
