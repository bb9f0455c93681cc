/*
 * Ends each trial without an animation: resets the factory's trial items, then finishes one frame
 * later.
 */
using System.Collections;

namespace QuateVia.ingame
{
public class JoinDemoTrialBehaviour : BaseTrialBehaviour
{
    protected override IEnumerator PlayTrialEndAnimationRoutine()
    {
        baseModule.trialItemFactory.ResetTrialItems();
        yield return null;
    }
}
}
