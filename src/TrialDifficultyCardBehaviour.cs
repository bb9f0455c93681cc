using QuateVia.adaptation;

/// <summary>
/// A card that sets the adaptation's preferred trial difficulty until the card expires, when the
/// difficulty goes back to DEFAULT. On the HARD setting, each trial start grants one bonus coin.
/// </summary>
public class TrialDifficultyCardBehaviour : ExpiringTrialCardBehaviour {
    public TrialDifficulty trialDifficulty;

    /// <summary>
    /// Set on use so that the trial that ends first after use does not reduce the card's duration.
    /// </summary>
    private bool isFirstTrial;
    private bool cardUsed;
    protected override bool CardUsed { get { return cardUsed; } }

    public override bool CanUse() {
        if (!base.CanUse()) {
            return false;
        }

        // Adaptation is non-null here, because base.CanUse has already confirmed the game module.
        if (!Adaptation.IsTrialDifficultySupported()) {
            return false;
        }

        return true;
    }

    public override bool Use() {
        bool canUse = CanUse();
        if (canUse) {
            Adaptation.PreferredTrialDifficulty = trialDifficulty;
            isFirstTrial = true;
            cardUsed = true;
        }
        return canUse;
    }

    protected override void OnExpire() {
        base.OnExpire();
        Adaptation.PreferredTrialDifficulty = TrialDifficulty.DEFAULT;
    }

    protected override void OnTrialStarted() {
        base.OnTrialStarted();
        if (trialDifficulty == TrialDifficulty.HARD) {
            gameModule.BonusCoins = 1;
        }
    }

    /// <summary>
    /// The first trial end after use is skipped and clears the flag; later trial ends use the base
    /// rule for reducing the duration.
    /// </summary>
    protected override void OnTrialEnded(out bool reduceDurationOnTrial) {
        if (isFirstTrial) {
            reduceDurationOnTrial = false;
            isFirstTrial = false;
        } else {
            base.OnTrialEnded(out reduceDurationOnTrial);
        }
    }
}
