/*
 * Presets the base scaler before its Awake runs. The button is measured by height, kept between
 * the game's minimum size and 2.2 cm, held to at most 15% of screen height, and resized through
 * localScale.
 */
using UnityEngine;

public class ButtonDPIScaler : ComponentDPIScaler
{
    protected override void Awake()
    {
        constraintDirection = ConstraintDirection.Height;

        constrainToPhysicalSize = true;
        minSizeCM = QuateVia.game.GameSettings.minButtonSizeCM;
        maxSizeCm = 2.2f;

        constrainToPercentage = true;
        constrainPercentageVertical = 0.15f;
        constrainPercentageHorizontal = 0f;

        constrainWithScale = true;

        base.Awake();
    }
}
