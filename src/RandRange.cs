using UnityEngine;

/// <summary>
/// Random numbers in a range. The upper bound of RandInt is exclusive, so RandInt(0, list.Count) is a valid index.
/// </summary>
public static class RandRange
{
	public static int RandInt(int min, int max)
	{
		return Random.Range(min, max);
	}

	/// <summary>
	/// System.Random.Next also excludes max, and throws when min is greater than max.
	/// </summary>
	public static int RandInt(System.Random random, int min, int max)
	{
		return random.Next(min, max);
	}

	public static float RandFloat(float min, float max)
	{
		// The float overload of Random.Range includes max.
		return Random.Range(min, max);
	}

	public static bool RandBool()
	{
		return Random.value < 0.5f;
	}
}
