/// <summary>
/// Equality comparer for BiomeId that compares with == and hashes by the integer cast, with one
/// shared static instance.
/// </summary>
public class BiomeIdComparer : System.Collections.Generic.IEqualityComparer<BiomeId>
{
	public bool Equals(BiomeId x, BiomeId y)
	{
		return x == y;
	}

	public int GetHashCode(BiomeId x)
	{
		return (int)x;
	}

	public static BiomeIdComparer instance = new BiomeIdComparer();
}
