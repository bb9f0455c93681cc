/*
 * Drives two face blend shapes from a Happiness value clamped to -1..1. Positive values weight
 * shape 2 and negative values weight shape 3. Each Update lets the value drift back to 0, at 0.15
 * per second from the happy side and 0.4 per second from the sad side. While HoldExpressionFor is
 * positive, it only counts down and the value is held.
 */
using UnityEngine;

public class AvatarExpressions : MonoBehaviour
{
	[Candlelight.PropertyBackingField(typeof(AvatarExpressions), "Happiness", typeof(RangeAttribute), -1f, 1f)]
	[SerializeField]
	private float _happiness;
	
	[SerializeField]
	private SkinnedMeshRenderer skin;
		
	public float HoldExpressionFor { get; set; }

	public float Happiness
	{
		get { return _happiness; }
		set {
			_happiness = Mathf.Clamp(value, -1f, 1f);
			UpdateSkin();
		}
	}
	
	public void Start()
	{
		if (skin == null)
		{
			// Throws if no child named HeadModel is found, because .gameObject is read from the
			// result.
			GameObject headObj = gameObject.transform.FindTransformInChildren("HeadModel").gameObject;
			
			skin = headObj.GetComponent<SkinnedMeshRenderer>();
		}
		
		UpdateSkin();
	}

	private void UpdateSkin()
	{
		if (skin != null)
		{
			// Example: Happiness -0.5 gives shape 3 a weight of 50 and shape 2 a weight of 0. Only
			// one of the two shapes is non-zero at a time.
			skin.SetBlendShapeWeight(3, _happiness < 0 ? -_happiness * 100 : 0f);
			skin.SetBlendShapeWeight(2, _happiness > 0 ? _happiness * 100 : 0);
		}
	}
	
	public void Update()
	{
		if (HoldExpressionFor > 0)
		{
			HoldExpressionFor -= (Time.deltaTime);
			return;
		}
		
		if (Happiness > 0)
		{
			Happiness -= (Time.deltaTime) * 0.15f;	
			// Setting the value to 0 on overshoot keeps the negative branch below from running in
			// the same frame.
			if (Happiness < 0) Happiness = 0f;
		}
		
		if (Happiness < 0)
		{	
			Happiness += (Time.deltaTime) * 0.4f;
			if (Happiness > 0) Happiness = 0f;
		}
	}
}
