/*
 * Generates MT19937 pseudo random numbers and routes the System.Random overrides through them. The
 * constructor fills the 624-word state from the seed. NextUInt regenerates the whole state every
 * 624 draws and tempers one word per call. Sample, Next and NextDouble scale that 32-bit value.
 */
using System;

/// <summary>
/// MT19937 pseudo random generator: the same seed gives the same numbers on every platform.
/// </summary>
public class MersenneTwister : Random
{
	private const int N = 624;
	private const int M = 397;
	private readonly uint[] mt = new uint[N];
	private int index;

	public MersenneTwister() : this(Environment.TickCount)
	{
	}

	public MersenneTwister(int seed)
	{
		mt[0] = (uint)seed;
		for (int i = 1; i < N; i++)
			mt[i] = 1812433253u * (mt[i - 1] ^ (mt[i - 1] >> 30)) + (uint)i;
		// Setting index to N makes the first NextUInt call regenerate the state before any word is
		// read.
		index = N;
	}

	private uint NextUInt()
	{
		// Once all 624 words are used, they are twisted in place; the modulo wraps, so the last
		// words mix with earlier ones already updated in this pass.
		if (index >= N)
		{
			for (int i = 0; i < N; i++)
			{
				uint y = (mt[i] & 0x80000000u) | (mt[(i + 1) % N] & 0x7fffffffu);
				mt[i] = mt[(i + M) % N] ^ (y >> 1) ^ ((y & 1u) * 0x9908b0dfu);
			}
			index = 0;
		}
		uint x = mt[index++];
		x ^= x >> 11;
		x ^= (x << 7) & 0x9d2c5680u;
		x ^= (x << 15) & 0xefc60000u;
		return x ^ (x >> 18);
	}

	protected override double Sample()
	{
		// Dividing by 2^32 maps 0..4294967295 into [0, 1), so 1.0 never comes out.
		return NextUInt() * (1.0 / 4294967296.0);
	}

	public override int Next()
	{
		// Dropping the low bit keeps the value within 0..int.MaxValue.
		return (int)(NextUInt() >> 1);
	}

	public override int Next(int maxValue)
	{
		return Next(0, maxValue);
	}

	public override int Next(int minValue, int maxValue)
	{
		// An empty or reversed range gives minValue instead of an exception.
		if (minValue >= maxValue)
			return minValue;
		// Example: Next(5, 8) has a range of 3, and Sample() in [0, 1) gives 5, 6 or 7, never 8.
		return minValue + (int)(Sample() * ((long)maxValue - minValue));
	}

	public override double NextDouble()
	{
		return Sample();
	}
}
