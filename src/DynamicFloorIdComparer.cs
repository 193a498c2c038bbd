/// <summary>
/// Equality comparer for DynamicFloorId that compares with == and hashes by the integer cast,
/// exposing one shared static instance.
/// </summary>
public class DynamicFloorIdComparer : System.Collections.Generic.IEqualityComparer<DynamicFloorId>
{
	public bool Equals(DynamicFloorId x, DynamicFloorId y)
	{
		return x == y;
	}

	public int GetHashCode(DynamicFloorId x)
	{
		return (int)x;
	}

	public static DynamicFloorIdComparer instance = new DynamicFloorIdComparer();
}
