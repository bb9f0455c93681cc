/*
 * Runs the star game level. Each trial lays its items out in a line. When a trial ends, a star is
 * shot into a star pattern that persists across sessions, but only if the answer was correct on
 * the first try or no correct-trial feedback is configured. The pattern id and star count are read
 * from the current player's progress in Awake and written back in EndLevel. levelAnimPlaying is
 * set true when a star is shot and cleared by the pattern's animation-finished event. The ending
 * animation waits until no star is still animating.
 */
using System.Collections;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.ingame.stargame;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.sound;
using Prime31.GoKitLite;
using UnityEngine;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.avatar;

public class StarGame : BaseTrialGame {
    [Header("StarGame")]
    public Sputnik sputnik;
    public CarNavigation car;
    public EyeFollower avatarEyes;
    public StarGameAvatar avatar;

    private StarPattern starPattern;

    public override GameLevel GetLevelForTesting() {
        GameLevel testLevel = null;
        // The Words game uses its named level; any other game id gets a fresh "StarGame" level
        // with the default sound folder and 10 trials.
        switch (LaunchConfig.Instance.gameID) {
            case GameID.Words:
                testLevel = GameLevels.Instance.GetLevel("Words:StarGame");
                break;

            default:
                testLevel = new GameLevel("StarGame");
                testLevel.settings.trialSettings.soundFolder = GameSettings.DefaultSoundFolder;
                testLevel.settings.adaptationSettings.trialCount = 10;
                break;
        }

        ApplyFeedbackTestSettings(testLevel);
        return testLevel;
    }

    protected override void Awake() {
        base.Awake();

        var starPatternObj = GameObject.Find("StarPattern");
        starPattern = starPatternObj.GetComponent<StarPattern>();
        starPattern.AnimationFinishedObservers += HandleAnimationFinished;
        // PatternId is assigned before Progress because both setters rebuild the stars, and the
        // stored star count has to be applied to the restored pattern, not to a random fallback.
        starPattern.PatternId = PlayerHandler.CurrentPlayer.progress.GetSetting<string>(ProgressID.starGamePatterId, string.Empty);
        starPattern.Progress = PlayerHandler.CurrentPlayer.progress.GetSetting<int>(ProgressID.starGameProgress, 0);

        // The sputnik flies once, at a random moment between 5 and 15 seconds after the level
        // wakes, called by method name through Invoke.
        float delayTime = RandRange.RandFloat(5f, 15f);
        sputnik.gameObject.SetActive (true);
        sputnik.Invoke("StartFlyingOnce", delayTime);
        Debug.Log("Sputnik starts flying after " + delayTime + " seconds.");

        Terrain terrain = FindObjectOfType<Terrain>();
        if (terrain != null) {
            // With no full-detail trees allowed and a billboard distance of 0, every terrain tree
            // is drawn as a billboard.
            terrain.treeMaximumFullLODCount = 0;
            terrain.treeBillboardDistance = 0f;
        }
    }

    protected override void Start() {
        base.Start();

        // Star shooting is tied to the end of each trial, so a star appears only after a trial
        // result is known.
        trialBehaviour.trialEvents.TrialEndingEvent += ShootNextStar;
        PlayLevelInstructionsAndStartTrial(1f);
    }

    void HandleAnimationFinished() {
        levelAnimPlaying = false;
    }

    protected internal override void EndLevel(float waitTime = 0) {
        // The placed-star count and the pattern id are saved before the base EndLevel runs, so the
        // next session can rebuild the same partially filled pattern.
        PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.starGameProgress, starPattern.Progress, DataChangeImportance.Normal);
        PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.starGamePatterId, starPattern.PatternId, DataChangeImportance.Normal);
        base.EndLevel(waitTime);
    }

    protected override IEnumerator PlayEndingAnimationRoutine() {
        var rot = new Vector3(371f, 204f, 3.76f);
        // Turns the avatar to a fixed local rotation over 1 second with a quartic ease in/out.
        GoKitLite.instance.localRotationTo(this.avatar.transform, 1f, rot).setEaseFunction(GoKitLiteEasing.Quartic.EaseInOut);

        this.avatar.avatarAnimator.SetLayerWeight(1, 0.5f);
        this.PlayVictorySequence(true, avatar.avatarAnimator, "Dance");

        WaitForSeconds wait = new WaitForSeconds(0.1f);
        // Polls every 0.1 seconds until no star is animating, such as the final explosions, then
        // holds for 3 more seconds.
        while (starPattern.IsAnimating)
            yield return wait;

        yield return new WaitForSeconds(3f);
    }

    protected internal override System.Collections.Generic.List<TrialItem> GenerateTrial() {
        // The returned list is the active trial's item data, captured before the item objects are
        // generated; the generated objects are only adjusted here.
        var items = activeTrial.Items;
        SetTrialInstruction();

        PositioningItemFactory itemFactory = trialItemFactory as PositioningItemFactory;
        var trial = itemFactory.GenerateLineTrial(activeTrial, 0, itemBehaviour.ItemClicked);


        foreach (BaseTrialObject item in trial) {
            // Lifts each generated item 0.25 units along its own up axis.
            item.transform.Translate(0, 0.25f, 0);
        }

        PlayTrialInstruction();

        return items;
    }

    internal void ShootNextStar() {
        // Only a first-try correct answer, or a setup without correct-trial feedback, earns a
        // star; levelAnimPlaying stays true until StarPattern raises AnimationFinishedObservers.
        if (trialResult == TrialResult.CorrectOnFirst || !trialBehaviour.feedback.HasCorrectTrialFeedback) {
            levelAnimPlaying = true;
            this.avatar.LookThroughTelescope();
            starPattern.ShootNextStar();
        }
    }

    protected override void Update() {
        base.Update();
    }

    private IEnumerator CheatStarPattern() {
        // Shoots one star every half second until every pattern position holds a star.
        while (!starPattern.IsComplete) {
            yield return new WaitForSeconds(0.5f);
            starPattern.ShootNextStar();
        }
    }
}
