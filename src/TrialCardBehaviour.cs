/*
 * Base for cards used inside a trial game. It finds the trial game module lazily and caches it. It
 * exposes the module's adaptation, and lets the card be used only when a module exists and the
 * current level allows cards.
 */
using QuateVia.adaptation;
using QuateVia.ingame;
using UnityEngine;

public abstract class TrialCardBehaviour : BaseCardBehaviour {
    private BaseTrialGame _gameModule;
    public BaseTrialGame gameModule {
        get {
            // Unity's == also treats a destroyed module as null, so a lost or missing module is
            // searched for again on each access.
            if (_gameModule == null)
                _gameModule = GameModule.FindModule<BaseTrialGame>();
            return _gameModule;
        }
    }

    protected TrialCardBehaviour() {}

    public AdaptationBase Adaptation {
        get {
            // Null when no module is found, so callers must check the module or use CanUse first.
            if (!gameModule) {
                return null;
            }

            return gameModule.adaptation;
        }
    }

    public override bool CanUse() {
        if (gameModule == null || gameModule.currentLevel.settings.AllowCards == false)
            return false;

        return true;
    }

    public override CardCategory GetCategory() {
        return CardCategory.INGAME;
    }
}
