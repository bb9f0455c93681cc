/*
 * Base for score bars that show progress on a UI slider. Setting the value moves the slider and
 * triggers a particle burst and a glow, while derived bars implement the trial callbacks. The
 * static Create either reuses a ScoreBarRadial already in the scene or instantiates a canvas
 * prefab. It then names the canvas, binds it to the GUI camera, activates it, and calls Initialize
 * as the last step.
 */
using System;

using UnityEngine.UI;

using QuateVia.game;
using QuateVia.ingame.scorebar;
using UnityEngine;
using QuateVia.adaptation;
using QuateVia;
using QuateVia.ingame;

/// <summary>
/// Score.
/// </summary>
public abstract class BaseScoreBar : MonoBehaviour, ScoreBarSystem
{

    [SerializeField]
    protected Slider correctSlider;
    [SerializeField]
    protected ScoreBarParticleBurst correctBurst;

    [SerializeField]
    protected GameObject glow;

    /// <summary>
    /// Name given to the canvas returned by Create, whether it was reused or newly loaded.
    /// </summary>
    private const string INSTANCE_NAME = "ScoreBar";
    protected ScoreMeterType scoreMeterType;

    protected BaseScoreBar()
    {

    }

    /// <summary>
    /// True will disable the score bar as a replay button. Use on scenes 
    /// where replay button should not be available - this way replay
    /// behaviour can still be used.
    /// </summary>
    public virtual bool scoreBarActsAsReplayButton
    {
        get { return false; }
    }

    public virtual bool IgnorePracticeTrials { get; set; } // ignore internally but show

    #region Impl.
    public abstract void Initialize(ScoreMeterType scoreMeterType, int trialCount);
    
    public abstract void EndTrial( TrialResult result);

    public abstract void Remove();

    /// <summary>
    /// Slider bounds are floats, so this int view truncates any fractional maximum set elsewhere.
    /// </summary>
    public int MaxValue
    {
        get { return (int)correctSlider.maxValue; }
        set { correctSlider.maxValue = value; }
    }

    protected bool ShowHighlights = true;

    public virtual int CurrentValue
    {
        get
        {
            return (int)correctSlider.value;
        }
        set
        {
            // Effects fire only on a real change; setting the same value again does nothing. A
            // drop is classed WRONG and a rise CORRECT, compared against the slider before it
            // moves: going from 3 to 2 is WRONG, and from 2 to 3 is CORRECT.
            if(value != CurrentValue)
            {
                Highlight.HighlightType highlight =
                    correctSlider.value > value ? Highlight.HighlightType.WRONG : Highlight.HighlightType.CORRECT;

                if(glow != null)
                {
                    // Glow follows the requested value, so a negative value turns it off even
                    // though the slider ends up storing 0.
                    glow.gameObject.SetActive(value > 0);
                }

                if(ShowHighlights)
                {
                    // WRONG bursts before the slider moves and CORRECT bursts after it, so each
                    // burst sees the bar at the higher of the old and new values.
                    if(highlight == Highlight.HighlightType.WRONG)
                        HighlightProgress(highlight);
                }

                // Negative values are clamped to 0. For example, setting -1 when the value is 0
                // still counts as a change: it fires a WRONG burst and then leaves the slider at
                // 0.
                correctSlider.value = Math.Max(0,value);

                if(ShowHighlights)
                {
                    if(highlight == Highlight.HighlightType.CORRECT)
                        HighlightProgress(highlight);
                }

            }
        }
    }
    
    internal virtual void HighlightProgress(Highlight.HighlightType type)
    {
        correctBurst.Burst(type);
    }
    #endregion Impl.

    public static ScoreBarSystem Create(ScoreMeterType meterType, int trialCount)
    {
        GameObject canvasObject = null;
        ScoreBarSystem barSystem = null;

        // Both radial types reuse any ScoreBarRadial already in the scene and take its parent as
        // the canvas. They differ only in which prefab is loaded when none exists, and any other
        // meter type throws.
        switch (meterType)
        {
            case ScoreMeterType.RADIAL:
                barSystem = FindObjectOfType<ScoreBarRadial>();
                if(barSystem != null)
                {
                    canvasObject = ((MonoBehaviour)barSystem).transform.parent.gameObject;
                }
                if (canvasObject == null)
                {
                    canvasObject = Instantiate(Resources.Load("ScoreBarRadialCanvas")) as GameObject;
                    barSystem = canvasObject.GetComponentInChildrenRecursive<ScoreBarRadial>();
                }

                break;
            case ScoreMeterType.RADIAL_BOTH:
                barSystem = FindObjectOfType<ScoreBarRadial>();
                if (barSystem != null)
                {
                    canvasObject = ((MonoBehaviour)barSystem).transform.parent.gameObject;
                }
                if (canvasObject == null)
                {
                    canvasObject = Instantiate(Resources.Load("ScoreBarRadialRedCanvas")) as GameObject;
                    barSystem = canvasObject.GetComponentInChildrenRecursive<ScoreBarRadial>();
                }
                break;
            default:
                throw new NotImplementedException();
        }

        // The canvas comes from either branch, and the next lines need a Canvas component on this
        // object itself, not on a child.
        canvasObject.name = INSTANCE_NAME;

        canvasObject.GetComponent<Canvas>().worldCamera = Game.GetGUICamera();

        canvasObject.gameObject.SetActive(true);

        barSystem.Initialize(meterType, trialCount);

        return barSystem;
    }

    /// <summary>
    /// Does nothing and is not virtual, so derived bars cannot supply a victory sequence through
    /// it.
    /// </summary>
    public void PlayVictorySequence()
    {
        // noop - simplified behaviour
    }

    public abstract void CorrectClick(TrialResult trialResultBefore, TrialResult trialResultAfter);

    public abstract void WrongClick(TrialResult trialResultBefore, TrialResult trialResultAfter);

    public virtual void UndeterminedTrial()
    {
        // noop - the bar's value changes only on correct and wrong answers
    }

    public abstract void LevelFinished();

    public abstract int GetScore();
}
