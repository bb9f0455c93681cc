/*
 * Adapts a trial object to its HotAirBalloon. The disabled state dims the label, setting an item
 * renames the GameObject, and resetting returns the balloon, its collider and its exploder to
 * their unhit state.
 */
using QuateVia.adaptation;
using UnityEngine;

public class PirateTrialObject : TrialObject
{
	public Color TextColor = Color.white;

	private HotAirBalloon m_balloon;

	private bool _isDisabled;

	public HotAirBalloon Balloon
	{
		get
		{
			if (m_balloon == null)
			{
				m_balloon = GetComponent<HotAirBalloon>();
			}
			return m_balloon;
		}
	}

	public bool IsDisabled
	{
		get { return _isDisabled; }
		private set
		{
			_isDisabled = value;
			UpdateFontTint();
		}
	}

	public override TrialItem Item
	{
		get { return base.Item; }
		set
		{
			base.Item = value;
			name = value == null ? "-" : value.name;
		}
	}

	private void UpdateFontTint()
	{
		if (text != null)
		{
			Color color = TextColor;
			if (IsDisabled)
			{
				// Dims RGB to 60% and keeps the text's current alpha; for example, white becomes
				// (0.6, 0.6, 0.6).
				color = new Color(color.r * 0.6f, color.g * 0.6f, color.b * 0.6f, text.color.a);
			}

			bool restartFade = false;
			// A running text fade is stopped around the color write and restarted afterwards, so
			// the new tint is set while no fade is driving the text.
			if (Balloon.IsTextFading)
			{
				restartFade = true;
				Balloon.StopTextFade();
			}
			text.color = color;
			if (restartFade)
			{
				Balloon.RestartTextFade();
			}
		}
	}

	protected override void Activate()
	{
		base.Activate();
		IsDisabled = false;
	}

	protected override void Disable()
	{
		base.Disable();
		IsDisabled = true;
	}

	public override System.Collections.IEnumerator Fade()
	{
		// Runs FadeText with zero duration and ends at once, so a caller yielding on this does not
		// wait.
		Balloon.FadeText(true, 0);

		yield break;
	}

	public override void ResetTrialObject()
	{
		gameObject.SetClickable(false);
		Item = null;
		transform.localRotation = Quaternion.identity;
		Balloon.FadeText(true, 0);
		Balloon.isHit = false;
		Balloon.GetComponent<Collider>().enabled = true;
		Balloon.exploder.ResetExploder();
		base.ResetTrialObject();
	}
}
