/// <summary>
/// Repeatable random numbers: the n:th number is a hash of (seed, hash, n), so the same seed (a player) and
/// hash (a shop) give the same numbers in the same order every time.
/// </summary>
public class HashRandom
{
	private readonly uint seed;
	private uint hash;
	private uint n;

	public HashRandom(int seed, int hash, int n)
	{
		// The uint casts keep the bits of negative arguments, so any int is a valid seed, hash or
		// n.
		this.seed = (uint)seed;
		Reset(hash, n);
	}

	/// <summary>Starts the sequence of another hash from its n:th number.</summary>
	public void Reset(int hash, int n)
	{
		this.hash = (uint)hash;
		this.n = (uint)n;
	}

	/// <summary>The next number of the sequence, min inclusive, max exclusive (min when the range is empty).</summary>
	public int Range(int min, int max)
	{
		// n advances even when the range is empty, so the position in the sequence never depends
		// on the bounds.
		uint value = Finish(Combine(Combine(Combine(0u, seed), hash), n++));
		if (max <= min)
		{
			return min;
		}
		// The hash is taken modulo the range width; for example, Range(0, 6) gives value % 6,
		// which is 0 to 5.
		return min + (int)(value % (uint)(max - min));
	}

	// MurmurHash3 (32-bit) block and finalisation steps.
	private static uint Combine(uint h, uint k)
	{
		k *= 0xcc9e2d51u;
		k = (k << 15) | (k >> 17);
		k *= 0x1b873593u;
		h ^= k;
		h = (h << 13) | (h >> 19);
		return h * 5u + 0xe6546b64u;
	}

	private static uint Finish(uint h)
	{
		h ^= h >> 16;
		h *= 0x85ebca6bu;
		h ^= h >> 13;
		h *= 0xc2b2ae35u;
		h ^= h >> 16;
		return h;
	}
}
