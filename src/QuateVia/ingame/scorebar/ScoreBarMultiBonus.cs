/*
 * Declares a ScoreBarCoins subtype that adds no members of its own.
 */
using UnityEngine;

namespace QuateVia.ingame.scorebar
{
	public class ScoreBarMultiBonus : ScoreBarCoins
	{
	}
}
