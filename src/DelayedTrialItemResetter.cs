/*
 * Resets a BaseTrialObject after a delay, through a factory if one is set or through the object's
 * own ResetTrialObject otherwise. IsResetting is true from the start of the coroutine until the
 * reset runs or StopDelayedReset is called.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(BaseTrialObject))]
public class DelayedTrialItemResetter : MonoBehaviour
{

    private BaseTrialObject trialObject;
    private bool _isResetting;

    public BaseItemFactory factory;
    private Coroutine resetRoutine;
    public bool IsResetting
    {
        get
        {
            return _isResetting;
        }
    }
    void Awake()
    {
        trialObject = GetComponent<BaseTrialObject>();
    }

    /// <summary>
    /// Skips deactivated objects; otherwise adds or reuses the component and cancels any pending
    /// reset before starting a new one, so only the latest delay counts.
    /// </summary>
    public static void AddDelayedResetToTarget(GameObject target, BaseItemFactory factory ,float delay)
    {
        BaseTrialObject o = target.GetComponent<BaseTrialObject>();
        if (o.ItemState != BaseTrialObject.TrialItemState.DEACTIVATED)
        {
            DelayedTrialItemResetter resetter = target.AddOrGetComponent<DelayedTrialItemResetter>();
            resetter.factory = factory;
            resetter.StopDelayedReset();
            resetter.resetRoutine = resetter.StartCoroutine(resetter.DoDelayedReset(delay));
        }
    }

    public void StopDelayedReset()
    {
        if (resetRoutine != null)
        {
            StopCoroutine(resetRoutine);
            resetRoutine = null;
        }
        _isResetting = false;
    }

    /// <summary>
    /// A delay of zero or less runs the reset in the same frame the coroutine is started.
    /// </summary>
    public IEnumerator DoDelayedReset(float delay = 0)
    {
        _isResetting = true;

        if(delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        if(factory != null)
        {
            factory.ResetItemObject(this.trialObject);
        }
        else
        {
            BaseTrialObject trialObject = GetComponent<BaseTrialObject>();
            if (trialObject != null)
            {
                trialObject.ResetTrialObject();
            }
        }
        _isResetting = false;
    }
}
