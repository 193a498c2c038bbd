/// <summary>
/// Temporary storage component that sets its type id and the Temporary storage type.
/// </summary>
public class BuildingStorageTemporaryDataInfo : BuildingStorageDataInfo
{
	public BuildingStorageTemporaryDataInfo()
	{
		typeId = EntityDataComponent.TypeID.Building_Storage_Temporary;
		storageType = EntityStorageData.StorageType.Temporary;
	}
}
