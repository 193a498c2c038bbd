/// <summary>
/// A seeded, deterministic number source built on the xxHash32 integer hash. Each value is the
/// hash of the seed and a call counter, so the same seed gives the same sequence on every
/// machine (lockstep multiplayer and replays depend on this). SetSeed restarts the sequence.
/// </summary>
public class XXHash
{
	private const uint PRIME32_1 = 2654435761U;

	private const uint PRIME32_2 = 2246822519U;

	private const uint PRIME32_3 = 3266489917U;

	private const uint PRIME32_4 = 668265263U;

	private const uint PRIME32_5 = 374761393U;

	private uint seed;

	private uint counter;

	public XXHash(int seed)
	{
		SetSeed(seed);
	}

	public void SetSeed(int seed)
	{
		this.seed = (uint)seed;
		this.counter = 0U;
	}

	/// <summary>
	/// The xxHash32 of one 4-byte value under the seed.
	/// </summary>
	public uint GetHash(uint value)
	{
		uint h = seed + PRIME32_5 + 4U;
		h += value * PRIME32_3;
		h = RotateLeft(h, 17) * PRIME32_4;
		h ^= h >> 15;
		h *= PRIME32_2;
		h ^= h >> 13;
		h *= PRIME32_3;
		h ^= h >> 16;
		return h;
	}

	private uint Next()
	{
		return GetHash(counter++);
	}

	/// <summary>
	/// From min (inclusive) to max (exclusive), as UnityEngine.Random.Range for ints. Gives min
	/// when max is not above min.
	/// </summary>
	public int Range(int min, int max)
	{
		if (max <= min)
		{
			return min;
		}
		uint span = (uint)(max - min);
		return min + (int)(Next() % span);
	}

	/// <summary>
	/// From min to max, both inclusive.
	/// </summary>
	public float Range(float min, float max)
	{
		float t = (Next() & 0xFFFFFF) / 16777215f;
		return min + (max - min) * t;
	}

	private static uint RotateLeft(uint value, int count)
	{
		return (value << count) | (value >> (32 - count));
	}
}
