/*
 * Gives a diamond a random bright colour, hides its highlight sprites until GrowHighlights scales
 * them back up, spins those highlights every frame and, one second after Start, plays a sparkle
 * effect in the diamond's colour. Awake must run before GrowHighlights because it saves the
 * authored scales that the tween uses as targets. The two static helpers convert between Unity
 * colours and hue in degrees, with saturation and value from 0 to 1.
 */
using System.Collections;
using UnityEngine;
using Prime31.GoKitLite;

public class Diamond : MonoBehaviour {

	public GameObject diamond;
	public Transform[] highlights;
	private Vector3[] highlightScales;
	public float highlightRotationSpeed = 1f;
	public float highlightGrowTime = 1f;
	
	void Awake ()
	{
		// Full saturation and value give a pure hue. Each channel is then raised by 0.05 and
		// clamped, so a channel at 0 becomes 0.05 and a channel at 1 stays at 1.
		Color color = ColorFromHSV(Random.Range(0, 360), 1, 1);
		color = new Color(Mathf.Clamp01(color.r + .05f), Mathf.Clamp01(color.g + .05f), Mathf.Clamp01(color.b + .05f), color.a);
		diamond.GetComponent<Renderer>().material.color = color;
		
		highlightScales = new Vector3[highlights.Length];
		
		// Saves each highlight's authored scale and collapses the highlight to zero, so nothing
		// shows until GrowHighlights runs.
		for(int i = 0; i < highlightScales.Length; ++i){
			highlightScales[i] = highlights[i].localScale;
			highlights[i].localScale = Vector3.zero;
		}
		
		// Needs at least one highlight; only the first is tinted with the diamond colour.
		highlights[0].GetComponent<SpriteRenderer>().color = color;
	}
	
	void Start()
	{
		StartCoroutine(StartSparkling());
	}
	
	/// <summary>
	/// Waits one second, then colours and plays the first ParticleSystem found on this object or
	/// its children.
	/// </summary>
	IEnumerator StartSparkling()
	{
		yield return new WaitForSeconds(1f);
		ParticleSystem sparkles = GetComponentInChildren<ParticleSystem>();
		
		sparkles.startColor = diamond.GetComponent<Renderer>().material.color;
		sparkles.Play();
	}
	
	void Update ()
	{
		for(int i = 0; i < highlights.Length; ++i){
			// Turns each highlight about its z axis at highlightRotationSpeed degrees per second,
			// whatever the frame rate.
			highlights[i].Rotate(Vector3.forward * highlightRotationSpeed * Time.deltaTime);
		}
	}
	
	public void GrowHighlights(float time)
	{
		for(int i = 0; i < highlights.Length; ++i){
			// Tweens linearly over time seconds to the scale saved in Awake. The indices line up
			// because both arrays are built from highlights.
			GoKitLite.instance.scaleTo(highlights[i], time, highlightScales[i], false)
				.setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
		}
	}
	
	
	/// <summary>
	/// Expects h in degrees from 0 up to 360. h / 60 picks one of six sectors and f is the position
	/// inside it. Example with h = 90 and s = v = 1: i = 1, f = 0.5, pv = 0 and qv = 0.5, giving
	/// (0.5, 1, 0).
	/// </summary>
	public static Color ColorFromHSV(float h, float s, float v, float a = 1)
	{
		if (s == 0) {
			return new Color(v,v,v, a);
		}
		
		float hf = h / 60.0f;
		int i = (int)hf;
		float f = hf - i;
		float pv = v * (1 - s);
		float qv = v * (1 - s * f);
		float tv = v * (1 - s * (1 - f));
		
		Color newColor = new Color(0f,0f,0f, a);
		switch(i)
		{
		case 0:
			newColor.r = v;
			newColor.g = tv;
			newColor.b = pv;
			break;
		case 1:
			newColor.r = qv;
			newColor.g = v;
			newColor.b = pv;
			break;
		case 2:
			newColor.r = pv;
			newColor.g = v;
			newColor.b = tv;
			break;
		case 3:
			newColor.r = pv;
			newColor.g = qv;
			newColor.b = v;
			break;
		case 4:
			newColor.r = tv;
			newColor.g = pv;
			newColor.b = v;
			break;
		// Covers sector 5 and any larger one, such as h = 360.
		default:
			newColor.r = v;
			newColor.g = pv;
			newColor.b = qv;
			break;
		}
		
		return newColor;
	}
	
	
	/// <summary>
	/// Reverses ColorFromHSV for coloured input and gives h = -1 for black or grey. Example with
	/// (1, 0.5, 0): max 1, min 0, delta 1, red is the max, so h = 0.5 * 60 = 30.
	/// </summary>
	public static void ColorToHSV(Color color, out float h, out float s, out float v)
	{
		float min = Mathf.Min (Mathf.Min (color.r, color.g), color.b);
		float max = Mathf.Max (Mathf.Max (color.r, color.g), color.b);
		float delta = max - min;
		
		v = max;
		
		if(!Mathf.Approximately(max, 0)){
			s = delta / max;
		}
		else{
			// r = g = b = 0		// s = 0, v is undefined
			s = 0;
			h = -1;
			return;
		}
		
		if(Mathf.Approximately(min, max)){
			v = max;
			s = 0;
			h = -1;
			return;
		}
		if(color.r == max)
			h = ( color.g - color.b ) / delta;// between yellow & magenta
		else if( color.g == max )
			h = 2 + ( color.b - color.r ) / delta;	// between cyan & yellow
		else
			h = 4 + ( color.r - color.g ) / delta;	// between magenta & cyan
		
		h = h * 60;				// degrees
		
		// h is negative when red is the max and blue exceeds green; adding 360 keeps it in 0 to
		// 360.
		if( h < 0 )
			h += 360;
	}
}
