/*
 * Checks every frame that the trial state moves only along allowed transitions: Ready to Starting,
 * Active or Ending; Starting to Active; Active to Ending; Ending to Finished, Ready or Starting;
 * and Finished to Ready. A state that has not changed passes.
 */
namespace UnityTest
{
    using UnityEngine;

    using QuateVia.ingame;

    using State = QuateVia.ingame.BaseTrialBehaviour.TrialState;

    public class AssertTrialStateChanging : AssertionTestBoolean
    {
        /// <summary>
        /// Starts at Ready, so the first state observed must be one that Ready may lead to.
        /// </summary>
        State previousState = State.Ready;

        #region Validity
        public override bool IsValid
        {
            get
            {
                var state = Module.trialBehaviour.trialState;
                if (state != previousState)
                {
                    State[] allowedStates = null;
                    switch (previousState)
                    {
                        case State.Ready:
                            allowedStates = new State[] { State.Starting, State.Active, State.Ending };
                            break;

                        case State.Starting:
                            allowedStates = new State[] { State.Active };
                            break;

                        case State.Active:
                            allowedStates = new State[] { State.Ending };
                            break;

                        case State.Ending:
                            allowedStates = new State[] { State.Finished, State.Ready, State.Starting }; // Finished passes to Ready at once
                            break;

                        case State.Finished:
                            allowedStates = new State[] { State.Ready };
                            break;
                    }

                    bool foundState = false;
                    for (int i = 0; i < allowedStates.Length; ++i)
                    {
                        if (state == allowedStates[i])
                        {
                            foundState = true;
                            break;
                        }
                    }

                    // Example: Starting followed directly by Ending fails, with Active listed as
                    // the expected state.
                    if (foundState == false)
                    {
                        string expectedStates = string.Empty;
                        for(int i = 0; i < allowedStates.Length; ++i)
                        {
                            if(i > 0)
                                expectedStates += ", ";
                            expectedStates += allowedStates[i].ToString();
                        }
                        Debug.LogWarning("Expecting trial state [" + expectedStates + "] but got " + state + ". Previous state: " + previousState);
                        // previousState is not updated on failure, so later polls still compare
                        // against the last accepted state.
                        return false;
                    }

                    // Only accepted transitions become the new reference.
                    previousState = state;
                }

                return true;
            }
        }
        #endregion


    }
}
