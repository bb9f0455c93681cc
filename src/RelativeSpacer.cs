/*
 * Keeps this component subscribed to a BoundsReader on RelativeTo while it is enabled. When that
 * reader reports a change, or when Size, Aspect or RelativeTo is set, it invalidates the
 * BoundsReader on this object so the space is recomputed. The target's reader is fetched lazily
 * and added to RelativeTo if it has none. StopListening drops the cached reader, so a new target
 * is looked up afresh.
 */
using UnityEngine;

/// <summary>
/// An empty space of Size times the bounds of RelativeTo (Aspect as in RelativeScaler), for other objects to be
/// placed relative to. Its SpacerBoundsReader gives the space's bounds; they are renewed when the bounds of
/// RelativeTo change.
/// </summary>
public class RelativeSpacer : MonoBehaviour
{
	[SerializeField]
	private Transform m_relativeTo;
	[SerializeField]
	private Vector2 m_size = Vector2.one;
	[SerializeField]
	private RelativeScaler.AspectScaling m_aspect = RelativeScaler.AspectScaling.NO;

	private BoundsReader m_parentBounds;

	public Transform RelativeTo
	{
		get { return m_relativeTo; }
		set
		{
			// An object cannot be relative to itself; that case is stored as no target, which
			// makes ParentBounds a zero-size box at this position.
			if (value == transform)
			{
				value = null;
			}
			if (m_relativeTo != value)
			{
				// Unsubscribing first stops callbacks from the old reader and clears the cache, so
				// the new target's reader is fetched.
				StopListening();
				m_relativeTo = value;
				// A disabled spacer subscribes later, in OnEnable.
				if (isActiveAndEnabled)
				{
					StartListening();
				}
				InvalidateSpace();
			}
		}
	}

	public Vector2 Size
	{
		get { return m_size; }
		set
		{
			m_size = value;
			InvalidateSpace();
		}
	}

	public RelativeScaler.AspectScaling Aspect
	{
		get { return m_aspect; }
		set
		{
			m_aspect = value;
			InvalidateSpace();
		}
	}

	public Bounds ParentBounds
	{
		get
		{
			BoundsReader parentBounds = ParentBoundsReader;
			// With no target the bounds are empty and centred on this object.
			return parentBounds != null ? parentBounds.ObjectBounds : new Bounds(transform.position, Vector3.zero);
		}
	}

	private BoundsReader ParentBoundsReader
	{
		get
		{
			if (m_parentBounds == null && m_relativeTo != null)
			{
				m_parentBounds = m_relativeTo.GetComponent<BoundsReader>();
				if (m_parentBounds == null)
				{
					m_parentBounds = m_relativeTo.gameObject.AddComponent<BoundsReader>();
				}
			}
			return m_parentBounds;
		}
	}

	private void OnEnable()
	{
		StartListening();
	}

	private void OnDisable()
	{
		StopListening();
	}

	private void StartListening()
	{
		BoundsReader parentBounds = ParentBoundsReader;
		if (parentBounds != null)
		{
			parentBounds.ChangedListener += HandleParentBoundsChanged;
		}
	}

	private void StopListening()
	{
		if (m_parentBounds != null)
		{
			m_parentBounds.ChangedListener -= HandleParentBoundsChanged;
			m_parentBounds = null;
		}
	}

	private void HandleParentBoundsChanged(BoundsReader sender)
	{
		InvalidateSpace();
	}

	private void InvalidateSpace()
	{
		// Looked up on each call; if this object has no BoundsReader, nothing is invalidated.
		BoundsReader spaceBounds = GetComponent<BoundsReader>();
		if (spaceBounds != null)
		{
			spaceBounds.Invalidate();
		}
	}
}
