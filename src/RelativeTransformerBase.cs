/*
 * Base for components that place their object relative to a parent transform's bounds, or to the
 * camera bounds when no parent is set. Setting RelativeTo subscribes to the parent's BoundsReader,
 * adding one if it is absent, so that bounds changes on either object raise ChangedListeners.
 * Start hooks the object's own bounds and registers it with RelativeTransformerUpdater. Subclasses
 * implement OrderedUpdate and write values through ApplyPropertyValue.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(BoundsReader))]
public abstract class RelativeTransformerBase : MonoBehaviour
{
    private BoundsReader m_ownBounds;
    private int m_frameId;

	[SerializeField]
    private Transform m_parentTransform;
	[SerializeField]
	private BoundsReader m_parentBounds;
	[SerializeField]
	private RelativeTransformerBase m_parentUpdater;
    protected bool changedViaProperty;


    public delegate void ChangedHandler(RelativeTransformerBase sender);
    public ChangedHandler ChangedListeners;
    protected abstract void OrderedUpdate();


    public Transform RelativeTo
    {
        get { return m_parentTransform; }
        set
        {
            // Don't allow relative parents of self
            //  (as in recursion not a good idea)
            if (value == transform)
            {
                value = null;
            }

			// Only update target transform, if it has changed.
			if( m_parentTransform != value )
			{
				m_parentTransform = value;
				if( m_parentBounds != null )
				{
					// Unsubscribe from the previous parent first, so the old parent stops raising
					// this component's change events.
					m_parentBounds.ChangedListener -= HandleBoundsChanged;
				}
            
	            if( value != null )
				{
					// Stays null when the parent has no transformer, which skips the parent-first
					// step in OrderedBaseUpdate.
					m_parentUpdater = value.GetComponent<RelativeTransformerBase>();
					m_parentBounds = value.GetComponent<BoundsReader>();
					if( m_parentBounds == null )
					{
						m_parentBounds = value.gameObject.AddComponent<BoundsReader>();
					}
					m_parentBounds.ChangedListener += HandleBoundsChanged;
				}
	            else
	            {
					m_parentBounds = null;
					m_parentUpdater = null;
	            }
			}
        }
    }

	protected internal Camera RenderingCamera
	{
		get 
		{
			return OwnBoundsReader.RenderingCamera;
		}
	}

	internal BoundsReader OwnBoundsReader
	{
		get 
		{
			if(m_ownBounds == null)
			{
				m_ownBounds = GetComponent<BoundsReader>();
			}

			if(m_ownBounds == null)
			{
				m_ownBounds = gameObject.AddComponent<BoundsReader>();
			}
			return m_ownBounds;
		}
	}

	public virtual Bounds OwnBounds
	{
		get { return OwnBoundsReader.ObjectBounds; }
	}
	
	public virtual Bounds ParentBounds
	{
		get
		{
			// With no parent, the camera bounds serve as the reference area.
			if(m_parentBounds == null)
				return OwnBoundsReader.CameraBounds;
			
			return m_parentBounds.ObjectBounds;
		}
	}

	private void Start()
	{
		OwnBoundsReader.ChangedListener += HandleBoundsChanged;
		if(m_parentBounds != null)
		{
			// Removing before adding keeps a subscription already made by the RelativeTo setter
			// from being attached twice.
			m_parentBounds.ChangedListener -= HandleBoundsChanged;
			m_parentBounds.ChangedListener += HandleBoundsChanged;
		}

		RelativeTransformerUpdater.Instance.Register(this);
	}

	private void HandleBoundsChanged(BoundsReader sender)
	{
		if(ChangedListeners != null)
		{
			ChangedListeners(this);
		}
	}

	public void Invalidate()
	{
		BoundsReader breader = GetComponent<BoundsReader>();
		if(breader)
		{
			breader.Invalidate();
		}
	}

	internal void OrderedBaseUpdate()
	{	
		// The parent is updated first whenever this frame id is ahead of the parent's, so
		// OrderedUpdate reads parent values for the same frame.
		if(m_parentUpdater != null && m_frameId > m_parentUpdater.m_frameId)
		{
			m_parentUpdater.OrderedBaseUpdate();
		}

		OrderedUpdate();
	}

	protected void ApplyPropertyValue<T>(ref T property,T newValue)
	{
		var oldValue = property;
		property = newValue;
		// Only a real change sets the flag and invalidates the bounds; assigning an equal value
		// does nothing more.
		if(!oldValue.Equals(newValue))
		{
			changedViaProperty = true;
			OwnBoundsReader.Invalidate();
		}
	}
}
