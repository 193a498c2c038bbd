using System.Collections.Generic;

/// <summary>
/// Compares BuildingID values directly, using the enum's integer value as the hash.
/// </summary>
public class BuildingIDComparer : IEqualityComparer<BuildingID> {

	// Zero Garbage HashSet Access with custom equality comparer
	public static BuildingIDComparer instance = new BuildingIDComparer();

	/// <summary>
	/// Comparing by value with a typed comparer avoids the boxing a default enum comparison can
	/// cause in hashed collections.
	/// </summary>
	public bool Equals(BuildingID x, BuildingID y) {
		return x == y;
	}

	/// <summary>
	/// Distinct enum values hash to distinct ints, so lookups never collide on different IDs.
	/// </summary>
	public int GetHashCode(BuildingID x) {
		return (int)x;
	}
}
