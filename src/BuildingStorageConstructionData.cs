/// <summary>
/// A BuildingStorageData subclass that declares no members of its own.
/// </summary>
public class BuildingStorageConstructionData : BuildingStorageData
{
}
