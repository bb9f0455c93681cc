/*
 * Base class for scene trial items whose label is a TextMeshPro found among the children. It maps
 * the item state hooks onto GameObject activity and clickability.
 */
using UnityEngine;

using TMPro;

public abstract class TrialObject : BaseTrialObject
{
    protected TrialObject()
    {
    }

    protected virtual void Awake()
    {
        if (text == null)
        {
            // The child search runs only when no text was assigned in the inspector.
            text = gameObject.GetComponentInChildrenRecursive<TextMeshPro>();
        }
    }

    #region BaseTrialObject
    public override bool TextEnabled
    {
        get
        {
            if (text != null)
            {
                return text.gameObject.activeSelf;
            }
            return false;
        }
        set
        {
            if (text != null)
            {
                text.gameObject.SetActive(value);
            }
        }
    }

    protected override void Activate()
    {
        // Sometimes we removed it from the scene (SpriteCounter)
        gameObject.SetActive(true);
        gameObject.SetClickable(true);
    }

    protected override void Deactivate()
    {
        gameObject.SetClickable(false);
        base.Deactivate();
    }

    protected override void Disable()
    {
        // Make sure it is visible
        gameObject.SetActive(true);
        // The item stays visible but cannot be clicked; unlike Deactivate, this does not call the
        // base method.
        gameObject.SetClickable(false);
    }
    #endregion BaseTrialObject

}
