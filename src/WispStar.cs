/*
 * Moves an object around its parent on a randomized looping path, while pulsing its scale and
 * spinning it about z.
 */
using UnityEngine;

public class WispStar : MonoBehaviour
{
	public 	float hoverMinDistance 	= 0.05f;
	public 	float hoverMaxDistance 	= 0.2f;
	public 	float hoverMaxSpeed 	= 5f; 	
	public 	float rotationSpeed 	= 10f;
	
	private float hoverDistance;
	private float hoverSpeedX;
	private float hoverSpeedY;
	private float hoverCounterX;
	private float hoverCounterY;
	private float scaleCounter;
	
	private Transform _transform;
	
	void Start()
	{
		_transform = transform;
		
		// Each star draws its own radius, axis speeds and starting phases, so stars drift
		// independently.
		hoverDistance = Random.Range(hoverMinDistance, hoverMaxDistance);
		hoverSpeedX = Random.Range(-hoverMaxSpeed, hoverMaxSpeed);
		hoverSpeedY = Random.Range(-hoverMaxSpeed, hoverMaxSpeed);
		hoverCounterX = Random.value;
		hoverCounterY = Random.value;
		scaleCounter = Random.value;
		
		// Reverses the spin half the time; this overwrites the public field, so the inspector
		// value changes sign at runtime.
		if (Random.value < 0.5f) rotationSpeed = -rotationSpeed;
		
		_transform.localEulerAngles = new Vector3(0,0,Random.value*360);
	}
	
	void Update()
	{
		// Local offsets that stay within ±hoverDistance on each axis; different X and Y speeds
		// trace a Lissajous-style path.
		float velX = hoverDistance*Mathf.Cos(hoverCounterX);
		float velY = hoverDistance*Mathf.Sin(hoverCounterY);
		
		hoverCounterX += Time.deltaTime*hoverSpeedX;
		hoverCounterY += Time.deltaTime*hoverSpeedY;
		
		// Scale swings between 0.75 and 1.25, with a period of 2π/7.5, about 0.84 seconds.
		float scale = 1f + 0.25f*Mathf.Sin(scaleCounter += Time.deltaTime*7.5f);
		
		_transform.localPosition = new Vector3(velX, velY, 0);
		_transform.localScale = new Vector3(scale, scale, scale);
		_transform.Rotate(0, 0, rotationSpeed*Time.deltaTime);
	}
}
