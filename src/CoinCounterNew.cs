using QuateVia.player;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows an amount of coins: the current player's coins, or, once CoinCount is set, that amount (a price).
/// A new amount is counted up or down to while CanAnimate is set, and held back while it is not; with
/// showChangeIndicator the change is also shown as "+N" or "-N" on the change indicator for a moment.
/// </summary>
public class CoinCounterNew : MonoBehaviour
{
	private const float COUNT_TIME = 1f;
	private const float INDICATOR_TIME = 1.5f;

	public TextMeshProUGUI countText;
	public TextMeshProUGUI changeIndicator;
	public bool showChangeIndicator;

	public bool CanAnimate { get; set; } = true;

	private bool followPlayer = true;
	private bool started;
	private int targetCount;
	private float shownCount;
	private float countSpeed;
	private float indicatorHideTime;

	public int CoinCount
	{
		set
		{
			// Setting an amount stops following the player's coins for good.
			followPlayer = false;
			SetTarget(value);
		}
	}

	private void Start()
	{
		if (countText == null)
		{
			countText = GetComponentInChildren<TextMeshProUGUI>();
		}
		if (changeIndicator != null)
		{
			changeIndicator.gameObject.SetActive(false);
		}
		if (followPlayer && PlayerHandler.CurrentPlayer != null)
		{
			targetCount = PlayerHandler.CurrentPlayer.progress.CoinCount;
		}
		// The first amount is shown as it is.
		shownCount = targetCount;
		started = true;
		ShowCount();
	}

	private void Update()
	{
		if (followPlayer && PlayerHandler.CurrentPlayer != null)
		{
			SetTarget(PlayerHandler.CurrentPlayer.progress.CoinCount);
		}

		if (CanAnimate && shownCount != targetCount)
		{
			shownCount = Mathf.MoveTowards(shownCount, targetCount, countSpeed * Time.deltaTime);
			ShowCount();
		}

		if (changeIndicator != null && changeIndicator.gameObject.activeSelf && Time.time >= indicatorHideTime)
		{
			changeIndicator.gameObject.SetActive(false);
		}
	}

	private void SetTarget(int count)
	{
		// Before Start only the amount is stored, so an early CoinCount is shown at once, with no
		// counting or indicator.
		if (!started)
		{
			targetCount = count;
			return;
		}
		if (count == targetCount)
		{
			return;
		}

		// The change is measured from the previous target, not from the number currently shown.
		int change = count - targetCount;
		targetCount = count;
		// Whatever is left to count takes COUNT_TIME. For example, shown 100 and a new target of
		// 160 gives 60 per second. The speed never drops below 1 per second.
		countSpeed = Mathf.Max(1f, Mathf.Abs(targetCount - shownCount) / COUNT_TIME);

		if (showChangeIndicator && changeIndicator != null)
		{
			// A negative change already carries its minus sign.
			changeIndicator.text = (change > 0 ? "+" : "") + change;
			changeIndicator.gameObject.SetActive(true);
			// Each change restarts the 1.5 s, measured in Time.time.
			indicatorHideTime = Time.time + INDICATOR_TIME;
		}
	}

	private void ShowCount()
	{
		if (countText != null)
		{
			// The cast drops the fraction, so a rising count shows the lower whole number until it
			// arrives.
			countText.text = ((int)shownCount).ToString();
		}
	}
}
