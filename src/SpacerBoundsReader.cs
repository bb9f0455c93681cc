/*
 * Gives a RelativeSpacer a box centred on this transform, sized from the parent bounds times the
 * spacer's Size, and zero-sized when there is no RelativeTo or either Size component is not
 * positive.
 */
using UnityEngine;

[RequireComponent(typeof(RelativeSpacer))]
public class SpacerBoundsReader : BoundsReader
{
	RelativeSpacer m_spacer;

	RelativeSpacer Spacer
	{
		get
		{
			if(m_spacer == null)
			{
				m_spacer = gameObject.GetComponent<RelativeSpacer>();
			}
			return m_spacer;
		}
	}

	protected override Bounds GetBounds()
	{
		if(Spacer.RelativeTo != null)
		{
			if(Spacer.Size.x > 0)
			{
				if(Spacer.Size.y > 0)
				{
					Bounds parentBounds = Spacer.ParentBounds;
			
					// FROM_VERTICAL takes both sides from parent height, FROM_HORIZONTAL from
					// parent width; with parent 10×4, Size (0.5, 0.25) and FROM_VERTICAL, both are
					// 4 × 0.25 = 1.
					float width = (Spacer.Aspect == RelativeScaler.AspectScaling.FROM_VERTICAL)? parentBounds.size.y * Spacer.Size.y : parentBounds.size.x * Spacer.Size.x;
					float height= (Spacer.Aspect == RelativeScaler.AspectScaling.FROM_HORIZONTAL)? parentBounds.size.x * Spacer.Size.x : parentBounds.size.y * Spacer.Size.y;
			
					return new Bounds(transform.position,new Vector3(width,height,0.0f));
				}
			}
		}
		
		return new Bounds(transform.position,Vector3.zero);
	}
}
