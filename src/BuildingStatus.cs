/// <summary>
/// Building status values; only OPERATIONAL is defined.
/// </summary>
public enum BuildingStatus
{
	OPERATIONAL,
}
