/// <summary>
/// Building kinds named by role rather than by id.
/// </summary>
public static class BuildingType
{
	/// <summary>
	/// The headquarters: the colony ship a colony starts from (byte 0 builds a Headquarters).
	/// </summary>
	public const BuildingID HQ = BuildingID.Colony_Ship;

	/// <summary>
	/// Which buildings an editor option applies to.
	/// </summary>
	public enum Type
	{
		INVALID_OR_ALL,
	}
}
