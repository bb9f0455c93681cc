using UnityEngine;

/// <summary>
/// Scales its object so that its bounds are Size times the bounds it is relative to (the camera view when
/// RelativeTo is not set). Aspect tells where the size is taken from: NO scales width and height each on
/// its own, FROM_HORIZONTAL and FROM_VERTICAL keep the object's aspect and take the size from the width or
/// from the height.
/// </summary>
public class RelativeScaler : RelativeTransformerBase
{
	private const float EPSILON = 0.0001f;

	public enum AspectScaling
	{
		NO,
		FROM_HORIZONTAL,
		FROM_VERTICAL
	}

	[SerializeField]
	private Vector2 m_size = Vector2.one;
	[SerializeField]
	private AspectScaling m_aspect = AspectScaling.NO;

	public Vector2 Size
	{
		get { return m_size; }
		set { ApplyPropertyValue(ref m_size, value); }
	}

	public AspectScaling Aspect
	{
		get { return m_aspect; }
		set { ApplyPropertyValue(ref m_aspect, value); }
	}

	protected override void OrderedUpdate()
	{
		Vector3 parentSize = ParentBounds.size;
		Vector3 ownSize = OwnBounds.size;
		float factorX, factorY;
		switch (m_aspect)
		{
			case AspectScaling.FROM_HORIZONTAL:
				// E.g. parent width 10, Size.x 0.5 and own width 2 give factor 2.5 on both axes;
				// Size.y is not used.
				factorX = factorY = Factor(parentSize.x * m_size.x, ownSize.x);
				break;
			case AspectScaling.FROM_VERTICAL:
				factorX = factorY = Factor(parentSize.y * m_size.y, ownSize.y);
				break;
			default:
				factorX = Factor(parentSize.x * m_size.x, ownSize.x);
				factorY = Factor(parentSize.y * m_size.y, ownSize.y);
				break;
		}
		changedViaProperty = false;

		// Factors within 0.0001 of 1 leave the scale and the cached bounds alone.
		if (Mathf.Abs(factorX - 1f) > EPSILON || Mathf.Abs(factorY - 1f) > EPSILON)
		{
			Vector3 scale = transform.localScale;
			// The measured size already includes the current scale, so the factors multiply it; z
			// is kept.
			transform.localScale = new Vector3(scale.x * factorX, scale.y * factorY, scale.z);
			OwnBoundsReader.Invalidate();
		}
	}

	// An object without a size (nothing drawn yet) is left as it is.
	private static float Factor(float targetSize, float currentSize)
	{
		return currentSize > 0f ? targetSize / currentSize : 1f;
	}
}
