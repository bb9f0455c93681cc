/*
 * Base class for a trial item object in the scene. Its TrialItem data lives on an ItemHolder
 * component, which is fetched or added the first time it is needed, so every read and write of
 * Item goes through that component. Setting ItemState calls Activate, Deactivate or Disable, but
 * only when the state actually changes. Deactivation unloads the sound clip, which is loaded
 * lazily, and hides the GameObject. ResetTrialObject stops any pending delayed reset before it
 * forces the DEACTIVATED state.
 */
using System;
using System.Collections;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.sound;
using QuateVia.utils;

using UnityEngine;
using UnityEngine.Serialization;

using TMPro;

public abstract class BaseTrialObject : MonoBehaviour
{
    [Tooltip("Set this to > 0 if you need to specify a certain radius for the highlight particles.")]
    public float particleRadiusOverride = 0;

    [FormerlySerializedAs("tmpText")]
    public TMP_Text text;

    protected ItemHolder itemHolder;

    internal ItemHolder ItemHolder
    {
        get
        {
            if (itemHolder == null)
            {
                // An existing holder is reused and a missing one is added, so the holder always
                // exists after the first read.
                itemHolder = gameObject.GetComponent<ItemHolder>();
                if (itemHolder == null)
                {
                    itemHolder = gameObject.AddComponent<ItemHolder>();
                }
            }
            return itemHolder;
        }
    }

    protected TrialItemState _itemState;
	public virtual TrialItemState ItemState
    {
        get { return _itemState; }
        set
        {
            // Assigning the current state again does nothing. The field starts at its default
            // value, ACTIVE, so setting ACTIVE on a fresh object calls no method at all.
            if (_itemState != value)
            {
                _itemState = value;
                switch (value)
                {
                    case TrialItemState.ACTIVE:
                        Activate();
                        break;
                    case TrialItemState.DEACTIVATED:
                        Deactivate();
                        break;
                    case TrialItemState.DISABLED:
                        Disable();
                        break;
                }
            }
        }
    }

    public enum TrialItemState
    {
        ACTIVE,
        DISABLED,
        DEACTIVATED,
        /// <summary>
        /// These aliases share their values with ACTIVE and DISABLED, so the switch in ItemState
        /// handles them as well.
        /// </summary>
        Active = ACTIVE,
        Disabled = DISABLED
    }

    protected abstract void Activate();

    protected abstract void Disable();

    protected AudioClip _soundClip;
    public AudioClip SoundClip
    {
        get
        {
            // The clip is loaded on the first read and then cached. If loading throws, the error
            // is logged and null is returned, and the next read tries again.
            if (_soundClip == null)
            {
                try
                {
                    _soundClip = BaseSoundEngine.LoadClip(Item.FirstItemSound);
                }
                catch (Exception e)
                {
                    Debug.LogError("No sound found for item " + Item.name);
					Debug.LogException(e);
                }
            }
            return _soundClip;
        }
    }


    /// <summary>
    /// Whether the item's text is shown.
    /// </summary>
    public abstract bool TextEnabled { get; set; }

    public virtual TrialItem Item
    {
        get { return ItemHolder.item; }
        set { ItemHolder.item = value; }
    }

    protected virtual void Deactivate()
    {
        //clear sound
        if (_soundClip != null)
        {
            // Releasing the clip and clearing the field lets SoundClip load it again if the object
            // is reused.
            Resources.UnloadAsset(_soundClip);
            _soundClip = null;
        }

        gameObject.SetActive(false);
    }

    public virtual void ResetTrialObject()
    {
        // If there's a delayed reset going on while we want to reset things, cancel and reset directly
        var delayedReset = GetComponent<DelayedTrialItemResetter>();
        if (delayedReset != null)
        {
            delayedReset.StopDelayedReset();
        }

        // If the object is already DEACTIVATED, the setter runs nothing, so Deactivate is not
        // repeated.
        ItemState = TrialItemState.DEACTIVATED;
    }

    public virtual bool IsFadeSupported()
    {
        return true;
    }

    /// <summary>
    /// Subclasses that support fading must override this method, because the base version always
    /// throws.
    /// </summary>
    public virtual IEnumerator Fade()
    {
        throw new System.NotImplementedException("Tried to fade " + GetType().ToString() + " that doesn't implement Fade()!");
    }
}
