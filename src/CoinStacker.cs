/*
 * Shows a coin count as one to three sprite stacks built under this transform. Setting CoinCount
 * or CoinRimHeight rebuilds every stack, but only while playing. FadeCoins removes coins one by
 * one from the tallest stack and lowers _coinCount directly, so the remaining stacks are not
 * rebuilt.
 */
using System.Collections.Generic;
using Candlelight;
using Prime31.GoKitLite;
using UnityEngine;

public class CoinStacker : MonoBehaviour
{
	public const float DEFAULT_COIN_FADE_OUT_TIME = 0.1f;

	private List<List<GameObject>> _coins = new List<List<GameObject>>();

	public GameObject coinPrefab;

	[PropertyBackingField("CoinCount")]
	[SerializeField]
	private int _coinCount;

	[PropertyBackingField("CoinRimHeight")]
	[SerializeField]
	private float _coinRimHeight = 1.0f;

	public int CoinCount
	{
		get { return _coinCount; }
		set
		{
			if (CoinCount != value)
			{
				UpdateCoins(value);
			}
		}
	}

	public float CoinRimHeight
	{
		get { return _coinRimHeight; }
		set
		{
			if (_coinRimHeight != value)
			{
				_coinRimHeight = value;
				UpdateCoins(CoinCount);
			}
		}
	}

	public System.Collections.IEnumerator FadeCoins(int count, float fadeOutTime = DEFAULT_COIN_FADE_OUT_TIME)
	{
		// Asking for more coins than exist fades them all; zero or negative counts do nothing.
		count = Mathf.Clamp(count, 0, _coinCount);

		if (count > 0)
		{
			for (int i = 0; i < count; ++i)
			{
				// Find the tallest stack of coins as it affects how the fading is chosen
				int stackIndex = 0;
				// Ties keep the lower stack index, since only a strictly taller stack replaces it.
				for (int j = stackIndex + 1; j < _coins.Count; ++j)
				{
					if (_coins[j].Count > _coins[stackIndex].Count)
					{
						stackIndex = j;
					}
				}

				int coinIndex = _coins[stackIndex].Count - 1;
				GameObject coin = _coins[stackIndex][coinIndex];
				Color color = coin.GetComponentInChildren<SpriteRenderer>().color;
				color.a = 0.0f;
				int tweenID = GoKitLite.instance.colorTo(coin.transform, fadeOutTime, color, "_Color", false, false)
					.setEaseFunction(GoKitLiteEasing.Linear.EaseNone).getId();

				// Each coin is faded fully before the next starts, so n coins take about n ×
				// fadeOutTime.
				while (GoKitLite.instance.isTweenActive(tweenID))
					yield return null;

				Destroy(coin);
				_coins[stackIndex].RemoveAt(coinIndex);
				// Writing the field rather than CoinCount avoids the setter's full rebuild.
				--_coinCount;
			}
		}
	}

	void UpdateCoins(int coinCount)
	{
		_coinCount = coinCount;

		if (Application.isPlaying)
		{
			// Destroy all the current coins
			for (int i = transform.childCount - 1; i >= 0; --i)
			{
				// Destroy takes effect at frame end, so the old children still exist while new
				// stacks are added.
				Destroy(transform.GetChild(i).gameObject);
			}

			if (coinCount > 0)
			{
				int MAX_STACK_COUNT = 3;
				int MIN_COIN_COUNT = 3;
				// Examples: 7 coins give 6/3 = 2 stacks, 10 give 3, 3 give 0 clamped to 1, and 100
				// give 33 clamped to 3.
				int stackCount = (coinCount - 1) / MIN_COIN_COUNT;
				stackCount = Mathf.Clamp(stackCount, 1, MAX_STACK_COUNT);
				
				int minCoinCount = coinCount / stackCount;

				Bounds bounds = coinPrefab.GetComponent<SpriteRenderer>().bounds;
				bounds.size = new Vector3(bounds.size.x, CoinRimHeight, bounds.size.z);

				_coins = new List<List<GameObject>>(stackCount);

				int renderCount = 0;
				for (int stack = 0; stack < stackCount; ++stack)
				{
					// e.g Stack Count: 5 - evenIndexToList 0 - 2 | oddIndexToList 0 - 1
					int offset = ((stack & 1) == 0 ? -1 : 1) * ((stackCount / 2) - (stack / 2));
					float posX = ((bounds.size.x * 0.75f) * offset) - (Mathf.Sign(offset) * ((stackCount & 1) != 0 ? 0.0f : bounds.extents.x));
					// With an even stack count, the right stack's height is lowered by one rim: 2
					// stacks give posY 1 for the left and 0 for the right.
					int signOffsetOne = offset > 0 && (stackCount & 1) == 0 ? 1 : 0;
					float posY = (Mathf.Abs(offset - signOffsetOne)) * bounds.size.y;

					Vector3 pos = new Vector3(posX, posY);
					GameObject stackObject = new GameObject("Coin Stack " + stack);
					stackObject.transform.parent = transform;
					stackObject.transform.localPosition = pos;

					int coinAmount = coinCount;
					if (stackCount > 1)
					{
						// The last stack takes whatever coinCount has not yet been placed. The
						// others get about an even share with a random change, but never fewer
						// than 3.
						if (stack == stackCount - 1)
						{
							int difference = coinCount - renderCount;
							coinAmount = difference;
						}
						else
						{
							// Add some random offset
							int randInt = RandRange.RandInt(-2, 2);
							coinAmount = Mathf.Max(minCoinCount + randInt, MIN_COIN_COUNT);
						}
					}

					_coins.Add(new List<GameObject>(coinAmount));

					for (int i = 0; i < coinAmount; ++i)
					{
						Vector3 offsetPos = Vector3.zero;
						// About half of the coins are shifted sideways by a small random fraction
						// of the coin width.
						if (RandRange.RandFloat(0f, 1f) > 0.5f)
						{
							offsetPos = new Vector3(bounds.size.x, 0f) * RandRange.RandFloat(-0.1f, DEFAULT_COIN_FADE_OUT_TIME);
						}

						GameObject coin = Instantiate(coinPrefab);
						// sortingOrder keeps rising across all stacks, so later coins draw on top.
						// renderCount also tracks how many coins have been placed.
						coin.GetComponent<SpriteRenderer>().sortingOrder = renderCount++;

						coin.transform.parent = stackObject.transform;
						coin.transform.localPosition = new Vector3(0, bounds.size.y * i, 0f) + offsetPos;
						_coins[stack].Add(coin);
					}
				}
			}
		}
	}
}
