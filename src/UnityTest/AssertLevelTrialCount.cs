/*
 * During Active trials, checks that the level's trial count stays constant: the current trial
 * number plus one plus the trials still left must equal the trials left recorded when the module
 * loaded. Outside Active, the current value mirrors the expected one, so the comparison passes.
 */
namespace UnityTest
{
    using System;

    using UnityEngine;


    using QuateVia.adaptation;
    using QuateVia.ingame;

    public class AssertLevelTrialCount : AssertionTestInteger
    {
		int levelTrialCount = -1;

        public override int CurrentInteger
        {
            get
            {
                // Example: 10 recorded at load, with trialNumber 3 and 6 left, gives 3 + 1 + 6 =
                // 10.
                if(Module.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active)
                    return Module.trialNumber + 1 + Module.adaptation.GetTrialsLeft(true);
                return ExpectedInteger;
            }
        }

        public override int ExpectedInteger
        {
            get
            {
                return levelTrialCount;
            }
        }

        protected override IntComparer.CompareType Type
        {
            get
            {
                return IntComparer.CompareType.Equal;
            }
        }

        public override void ModuleLoaded()
        {
            base.ModuleLoaded();

            
			// The base call enables the assertion, but comparisons run in a later Update, so the
			// initial -1 is replaced before it is ever compared.
			levelTrialCount = Module.adaptation.GetTrialsLeft(true);
        }
    }
}
