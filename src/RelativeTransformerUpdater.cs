/*
 * Lazily created singleton that runs all registered RelativeScaler and RelativePositioner
 * components in LateUpdate, only when something has marked it dirty. Registration subscribes to
 * each transformer's ChangedListeners and Start attaches to resolution changes, all of which set
 * requiresUpdate; LateUpdate then repeats passes until one leaves the flag clear or the pass limit
 * is hit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RelativeTransformerUpdater : MonoBehaviour
{
    private static RelativeTransformerUpdater instance = null;

    public static RelativeTransformerUpdater Instance
    {
        get
        {
            // The object is made on first access; once the game has exited, access throws instead
            // of creating a new one.
            if (instance == null)
            {
                if (QuateVia.Game.Exited)
                {
                    throw new Exception("Trying to instantiate RelativeTransformerUpdater after game has exited");
                }
                var obj = new GameObject("RelativeTransformerUpdater");
                instance = obj.AddComponent<RelativeTransformerUpdater>();
            }

            return instance;
        }
    }

    private RelativeTransformerUpdater() { }

    // Members
    private List<RelativeScaler> transformerRescalers;
    private List<RelativePositioner> transformerPositioners;
    /// <summary>
    /// Starts true so the first LateUpdate runs a full pass.
    /// </summary>
    private bool requiresUpdate = true;


    private void Awake()
    {
        transformerRescalers = new List<RelativeScaler>();
        transformerPositioners = new List<RelativePositioner>();
    }

    private void Start()
    {
        ResolutionChange.Instance.AttachListener(Invalidate);
    }

    private void OnDestroy()
    {
        if (!QuateVia.Game.Exited)
        {
            ResolutionChange.DetachListener(Invalidate);
        }
    }

    private static void UpdateTransformer(RelativeTransformerBase transformer)
    {
        if (transformer != null && transformer.enabled)
        {
            transformer.OrderedBaseUpdate();
        }
    }

    // Processing

    private void LateUpdate()
    {
        int sanity = 0;
        // The flag is cleared before each pass, so any invalidation raised during it makes the
        // loop go again. ++sanity is only evaluated while the flag is set, so sanity reaches 100
        // only when work is still pending after 99 passes.
        while (requiresUpdate && ++sanity < 100)
        {
            requiresUpdate = false;

            if (transformerRescalers != null)
            {
                for (int i = 0; i < transformerRescalers.Count; ++i)
                {
                    UpdateTransformer(transformerRescalers[i]);
                }

                // Positioners run only in a pass where no scaler raised a new invalidation, so
                // they read sizes that have settled.
                if (!requiresUpdate)
                {
                    for (int i = 0; i < transformerPositioners.Count; ++i)
                    {
                        UpdateTransformer(transformerPositioners[i]);
                    }
                }
            }
        }

        if (sanity >= 100)
        {
            Debug.LogError("Too many updates on relative updater!");
        }
    }

	// Registering
	
	public void Register(RelativeTransformerBase transformer)
	{
        bool contains = false;
	    // Each transformer is stored once in the list for its type; a repeat call is ignored and
	    // is not subscribed twice.
	    if (transformer is RelativeScaler)
	    {
		    RelativeScaler tmp = transformer as RelativeScaler;

            if (!transformerRescalers.Contains(tmp))
            {
                transformerRescalers.Add(tmp);
            }
            else
            {
                contains = true;
            }
        }
        else if (transformer is RelativePositioner)
        {
            RelativePositioner pos = transformer as RelativePositioner;

            if (!transformerPositioners.Contains(pos))
            {
                transformerPositioners.Add(pos);
            }
            else
            {
                contains = true;
            }
        }

        // A transformer that is neither a scaler nor a positioner is still subscribed and marks
        // the updater dirty, but is not added to either list.
        if (!contains)
        {
		    transformer.ChangedListeners += HandleRelativeTransformerChanged;
		    Invalidate();
	    }
    }

	public static void Unregister(RelativeTransformerBase transformer)
	{
		// Does nothing when no updater exists, so unregistering never creates one.
		if(instance != null)
		{
            bool removed = false;
		    if (transformer is RelativeScaler)
		    {
                removed = instance.transformerRescalers.Remove(transformer as RelativeScaler);
            }
            else if (transformer is RelativePositioner)
            {
                removed = instance.transformerPositioners.Remove(transformer as RelativePositioner);
            }

            if (removed)
            {
                transformer.ChangedListeners -= instance.HandleRelativeTransformerChanged;
                instance.Invalidate();
            }
        }
    }

    // Updater events
    private void HandleRelativeTransformerChanged(RelativeTransformerBase sender)
    {
        Invalidate();
    }

    private void HandleResolutionChanged()
    {
        Invalidate();
    }

    private void Invalidate()
    {
        requiresUpdate = true;
    }
}
