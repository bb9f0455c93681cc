/*
 * Runs a scripted demo trial in which the trial's MODEL item is built from the other items. The
 * other items appear one by one with their sounds, slide toward the model, then spin and shrink
 * into it while the model grows in. GenerateTrial creates and lays out the objects and starts
 * AppearRoutine, which reads the same model and joinItems fields. EndLevel stops that coroutine
 * through the stored handle. When the routine ends, the buttons object appears, and ReplayTrial or
 * NextTrial records a result and ends the trial.
 */
using QuateVia.adaptation;
using QuateVia.levels;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuateVia.game;
using QuateVia.sound;
using Prime31.GoKitLite;
using TMPro;

namespace QuateVia.ingame
{
public class JoinDemo : BaseTrialGame
{
    
    /// <summary>
    /// Set by GenerateTrial to the item whose type is MODEL; if several are present, the last one
    /// wins.
    /// </summary>
    private BaseTrialObject model;
    /// <summary>
    /// Every non-MODEL item of the current trial, in trial order; cleared at the start of each
    /// GenerateTrial.
    /// </summary>
    List<BaseTrialObject> joinItems;

    [Header("JoinDemo")]
    public GameObject appearEffect;
    public GameObject buttons;
    /// <summary>
    /// Handle of the running AppearRoutine, kept so EndLevel can stop the animation when the level
    /// ends while it plays.
    /// </summary>
    private Coroutine appearRoutine;

    protected override void Start()
    {
        base.Start();
        joinItems = new List<BaseTrialObject>();
        PlayLevelInstructionsAndStartTrial(0.2f);
    }

    protected internal override void EndLevel(float waitTime = 0.5f)
    {
        if (appearRoutine != null) {
            ErrorLog.LogInfo("stopping demo!");
            StopCoroutine(appearRoutine);
        }
        base.EndLevel(waitTime);
    }

    /// <summary>
    /// Builds a standalone level from the default sound folder and a single content line, so the
    /// demo runs without level data.
    /// </summary>
    public override GameLevel GetLevelForTesting() {
        var level = new GameLevel("JoinDemo");
        level.settings.trialSettings.soundFolder = QuateVia.game.GameSettings.DefaultSoundFolder;
        level.AddContentRawData("it ip ap");
        return level;
    }

    protected internal override List<TrialItem> GenerateTrial()
    {
        List<TrialItem> trialItems = activeTrial.Items;
        joinItems.Clear();

        int count = trialItems.Count;
        for (int i = 0; i < count; i++) {
            TrialItem trialItem = trialItems[i];
            BaseTrialObject trialItemObject = trialItemFactory.CreateItem(trialItem);
            if (trialItem.itemType == ItemType.MODEL) {
                this.model = trialItemObject;
            } else {
                joinItems.Add(trialItemObject);
            }
        }
        
        // Spreads the join items evenly across 1.5 logical units centred on zero, below the model;
        // with three items the increment is 0.75, giving x positions -0.75, 0 and 0.75 at y -0.66.
        int joinCount = joinItems.Count;
        float xSpan = 1.5f;
        float increment = xSpan / (joinCount - 1);
        float currentX = -xSpan * 0.5f;

        for (int i = 0; i < joinCount; i++) {
            GameObject join = joinItems[i].gameObject;
            join.SetLogicalPosition(currentX, -0.66f);
            currentX += increment;
            join.GetComponent<SpriteRenderer>().sortingOrder = -1;
            join.GetComponentInChildren<TextMeshPro>().sortingOrder = 1;
        }

        // Text sizes are normalised while every item is still active, before the items are hidden
        // until AppearRoutine reveals them.
        ItemTextResizer.NormalizeTextSize(joinItems);

        for (int i = 0; i < joinCount; i++) {
            joinItems[i].gameObject.SetActive(false);
        }

        model.GetComponent<SpriteRenderer>().sortingOrder = 3;
        model.transform.position = new Vector3(0f, 0f, -0.2f);
        model.GetComponentInChildren<TextMeshPro>().enableAutoSizing = true;
        model.GetComponentInChildren<TextMeshPro>().sortingOrder = 4;
        model.ItemState = BaseTrialObject.TrialItemState.DEACTIVATED;

        // The animation waits for the trial instruction to finish when there is one, and otherwise
        // starts at once.
        if (activeTrial.HasInstructions()) {
            PlayTrialInstruction(0.2f, (sound) => {
                appearRoutine = StartCoroutine(AppearRoutine());
            }, false);
        } else {
            appearRoutine = StartCoroutine(AppearRoutine());
        }
        return trialItems;
    }

    /// <summary>
    /// In the first two phases the loop polls trialSoundEngine.IsPlaying every frame after queuing
    /// an item's sound, so the next item follows only once playback stops.
    /// </summary>
    IEnumerator AppearRoutine() {
        int count = joinItems.Count;
        float moveTime = 0.6f;
        WaitForSeconds tinyWait = new WaitForSeconds(0.2f);
        WaitForSeconds smallWait = new WaitForSeconds(0.5f);
        WaitForSeconds moveWait = new WaitForSeconds(moveTime);
        yield return smallWait;
        for (int i = 0; i < count; i++) {
            var joinItem = joinItems[i];
            joinItem.gameObject.SetActive(true);
            joinItem.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
            trialSoundEngine.QueueSound(joinItem.SoundClip);
            while (trialSoundEngine.IsPlaying()) yield return null;
            yield return smallWait;
            joinItem.ItemState = BaseTrialObject.TrialItemState.DISABLED;
        }
        yield return smallWait;
        for (int i = 0; i < count; i++) {
            var joinItem = joinItems[i];
            // Moves the item halfway from its current position toward the model over 0.6 seconds
            // while its sound plays.
            GoKitLite.instance.positionTo(joinItem.transform, moveTime, Vector3.Lerp(joinItem.transform.position, model.transform.position, 0.5f));
            trialSoundEngine.QueueSound(joinItem.SoundClip);
            joinItem.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
            while (trialSoundEngine.IsPlaying()) yield return null;
            joinItem.ItemState = BaseTrialObject.TrialItemState.DISABLED;
        }
        yield return tinyWait;
        for (int i = 0; i < count; i++) {
            var joinItem = joinItems[i];
            // All items tween together: in 0.6 seconds each reaches the model's position, rotates
            // to 720 degrees on z and shrinks to a tenth of its size.
            GoKitLite.instance.positionTo(joinItem.transform, moveTime, model.transform.position).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
            GoKitLite.instance.rotationTo(joinItem.transform, moveTime, new Vector3(0f, 0f, 720f)).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
            GoKitLite.instance.scaleTo(joinItem.transform, moveTime, new Vector3(0.1f, 0.1f, 0.1f)).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
        }
        var effect = Instantiate(appearEffect);
        Destroy(effect, 1.55f);
        model.gameObject.SetActive(true);
        // The model grows from a tenth to full size over the same 0.6 seconds in which the join
        // items shrink into it.
        model.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        GoKitLite.instance.scaleTo(model.transform, moveTime, new Vector3(1f, 1f, 1f)).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
        trialSoundEngine.QueueSound(model.SoundClip);
        yield return moveWait;
        for (int i = 0; i < count; i++) {
            joinItems[i].ItemState = BaseTrialObject.TrialItemState.DEACTIVATED;
        }
        // When the model's second sound finishes, the model is disabled and the buttons object is
        // shown.
        SoundListener finishedListener = (sound) => {
            model.ItemState = BaseTrialObject.TrialItemState.DISABLED;
            buttons.SetActive(true);
        };
        trialSoundEngine.QueueSound(model.SoundClip, finishedListener, null, 0.75f);
        yield return null;
    }

    protected override void StartReward(bool passedLevel)
    {
        // Disables this component and reports the level finished through GameHandler without
        // calling the base implementation.
        this.enabled = false;
        GameHandler.Instance.LevelFinished(SceneName.Game);
    }

    /// <summary>
    /// Marks the trial Wrong, hides the buttons and ends the trial; NextTrial does the same with
    /// CorrectOnFirst.
    /// </summary>
    public void ReplayTrial() {
        trialResult = TrialResult.Wrong;
        buttons.SetActive(false);
        trialBehaviour.EndTrial();
    }
    public void NextTrial() {
        trialResult = TrialResult.CorrectOnFirst;
        buttons.SetActive(false);
        trialBehaviour.EndTrial();
    }
    
    public override void ProcessModuleCheat()
    {
        SkipLevel();
    }
}
}
