/// <summary>
/// Equality comparer for Unit.State that compares with == and hashes by the integer cast, with one
/// shared static instance.
/// </summary>
public class UnitStateComparer : System.Collections.Generic.IEqualityComparer<Unit.State>
{
	public bool Equals(Unit.State x, Unit.State y)
	{
		return x == y;
	}

	public int GetHashCode(Unit.State x)
	{
		return (int)x;
	}

	public static UnitStateComparer instance = new UnitStateComparer();
}
