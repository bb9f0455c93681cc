/*
 * Drives a card button's icon from the events of the Card assigned to it. Assigning Card moves the
 * three event subscriptions from the old card to the new one and resets the icon to full. Each use
 * of an expiring card recomputes Progress from its remaining trials, and Update drains the icon
 * fill toward that value each frame. When use ends, the button color is restored, the button is
 * locked and the icons shrink away.
 */
using System;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.UI;

/**
 * Holds information about a card for the card button at the bottom of
 * the screen in the trial card gui.
 */
public class CardIconHolder : MonoBehaviour
{
    private Image buttonImage;

    private Card card;

    // Some lovely fixed up state for the expiring card
    private ExpiringTrialCardBehaviour expiringCard;
    /// <summary>
    /// Captured only when the card is assigned, so later trial counts are measured against the
    /// count at that moment.
    /// </summary>
    private int maxCardDuration;

    private float currentProgress;

    // Progress shown on the icon, animated down towards the real progress
    private float animatedProgress = 0f;

    public Image icon;
    public Image iconShade;

    private Color origColor;


    public Card Card
    {
        get { return card; }
        set
        {
            // Unsubscribe from the previous card first, or its events would keep driving this
            // button after reassignment.
            if (card != null)
            {
                card.CardUsingEndedListeners -= HandleCardUsingEnded;
                card.CardUsingStartedListeners -= HandleCardUsingStarted;
                card.CardUsedListeners -= HandleCardUse;
            }

            expiringCard = null;
            card = value;

            if (value != null)
            {
                value.CardUsingEndedListeners += HandleCardUsingEnded;
                value.CardUsingStartedListeners += HandleCardUsingStarted;
                value.CardUsedListeners += HandleCardUse;
                icon.sprite = card.picture;
                iconShade.sprite = card.picture;
                icon.fillAmount = 1;
                iconShade.fillAmount = 0;

                // Only an ExpiringTrialCardBehaviour gives a draining display; for any other card,
                // or null, expiringCard stays null and the icon stays full.
                expiringCard = value.CardBehaviour as ExpiringTrialCardBehaviour;
            }

            if (expiringCard != null)
            {
                maxCardDuration = expiringCard.durationInTrials;
            }
            // Both are reset together, so Update has nothing to animate until a use lowers
            // Progress.
            Progress = 1;
            animatedProgress = 1f;
        }
    }

    public float Progress
    {
        get { return currentProgress; }
        set
        {
            currentProgress = value;
            // Without an expiring card there is no fill animation, so whatever value is set, the
            // icon stays full and the shade empty.
            if (expiringCard == null)
            {
                icon.fillAmount = 1;
                iconShade.fillAmount = 0;
            }
        }
    }

    /**
     * Is the card used?
     */
    public bool IsUsed { private set; get; }

    /**
     * Is the game currently using this card?
     */
    public bool IsInUse { private set; get; }

    private void Awake()
    {
        buttonImage = GetComponent<Image>();
        IsUsed = false;
        IsInUse = false;
        origColor = buttonImage.color;
    }

    /**
     * Event handler for when the current card starts being used.
     */
    private void HandleCardUsingStarted(Card card)
    {
        // Blocks clicks while the card is in use; HandleCardUsingEnded turns the component back
        // on.
        GetComponent<Button>().enabled = false;
        buttonImage.color = new Color(0.5f, 1f, 0.1f);
        IsInUse = true;
    }

    /**
     * Event handler for when the current card is finished
     */
    private void HandleCardUsingEnded(Card card)
    {
        IsInUse = false;
        IsUsed = true;
        // For an expiring card this makes Update drain the fill down to zero; otherwise the setter
        // just keeps the icon full.
        Progress = 0;

        var button = GetComponent<Button>();

        buttonImage.color = origColor;
        // The button is enabled again but cannot be interacted with, so a used card cannot be
        // pressed.
        button.interactable = false;
        button.enabled = true;

        // Also animate the icon and icon shade
        var iconHolder = icon.gameObject;
        // Icon and shade both shrink over 0.6 s after a 0.1 s delay; only this tween's completion
        // handler hides them and the card object.
        GoKitLite.instance.scaleTo(iconHolder.transform, 0.6f, Vector3.zero, false).setDelay(0.1f)
            .setEaseFunction(GoKitLiteEasing.Back.EaseIn)
            .setCompletionHandler(
                (t) =>
                {
                    iconHolder.SetActive(false);
                    iconShade.gameObject.SetActive(false);
                    Card.gameObject.SetActive(false);
                });

        GoKitLite.instance.scaleTo(iconShade.transform, 0.6f, Vector3.zero, false).setDelay(0.1f).setEaseFunction(GoKitLiteEasing.Back.EaseIn);
    }

    private void Update()
    {
        if (expiringCard != null)
        {
            if (animatedProgress > Progress)
            {
                // Falls by Time.deltaTime each frame, so a drop from 1 to 0.5 takes half a second;
                // the clamp keeps it from passing below Progress.
                animatedProgress = Mathf.Clamp(animatedProgress - Time.deltaTime, Progress, 1);
                icon.fillAmount = animatedProgress;
                iconShade.fillAmount = 1 - animatedProgress;

                icon.enabled = icon.fillAmount > 0;
                iconShade.enabled = iconShade.fillAmount > 0;
            }
        }
    }

    private void HandleCardUse(Card card)
    {
        UpdateProgress();
    }

    private void UpdateProgress()
    {
        if (expiringCard != null)
        {
            // Only show the left trials - never the 100%
            if (expiringCard.durationInTrials > 0)
            {
                // Example: 3 trials left of 4 at assignment gives Progress 0.75; the float cast
                // prevents integer division, which would give 0.
                Progress = (float)expiringCard.durationInTrials / maxCardDuration;

                if (QuateVia.Game.IsDebugBuild)
                {
                    Debug.Log("Card " + Card.name + " progress is now " + Progress);
                }
            }
        }
    }
}
