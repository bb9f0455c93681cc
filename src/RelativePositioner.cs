using UnityEngine;

/// <summary>
/// Moves its object so that the point Pivot of its bounds lies at the point Position of the bounds it is
/// relative to (the camera view when RelativeTo is not set). Both points are fractions of the bounds:
/// (0,0) is the lower left corner, (1,1) the upper right one.
/// </summary>
public class RelativePositioner : RelativeTransformerBase
{
	private const float SQR_EPSILON = 0.00001f;

	[SerializeField]
	private Vector2 m_position = new Vector2(0.5f, 0.5f);
	[SerializeField]
	private Vector2 m_pivot = new Vector2(0.5f, 0.5f);

	public Vector2 Position
	{
		get { return m_position; }
		set { ApplyPropertyValue(ref m_position, value); }
	}

	public Vector2 Pivot
	{
		get { return m_pivot; }
		set { ApplyPropertyValue(ref m_pivot, value); }
	}

	protected override void OrderedUpdate()
	{
		Bounds parentBounds = ParentBounds;
		Bounds ownBounds = OwnBounds;
		// E.g. parent min (0,0), size (10,4) and Position (0.5,0.5) give target (5,2).
		Vector2 target = (Vector2)parentBounds.min + Vector2.Scale(parentBounds.size, m_position);
		Vector2 pivot = (Vector2)ownBounds.min + Vector2.Scale(ownBounds.size, m_pivot);
		Vector2 offset = target - pivot;
		changedViaProperty = false;

		// Moves under about 0.003 (the root of SQR_EPSILON) are skipped, so rounding noise does
		// not invalidate the bounds.
		if (offset.sqrMagnitude > SQR_EPSILON)
		{
			// Only x and y move; z is kept.
			transform.position += new Vector3(offset.x, offset.y, 0f);
			OwnBoundsReader.Invalidate();
		}
	}
}
