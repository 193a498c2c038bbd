/// <summary>
/// Turns force export on or off for one building store. Only the Outgoing and Temporary storage
/// types are accepted.
/// </summary>
public class ChangeBuildingStorageForceExportUserCommand : UserCommand
{
    private int buildingUId;
    /// <summary>
    /// Default is the start value so that a command built without a type matches no store and Process
    /// returns false.
    /// </summary>
    private EntityStorageData.StorageType storageType = EntityStorageData.StorageType.Default;
    private bool isOn = false;

    public override byte byteTypeId { get { return Guid; } set { } } // Do nothing, only a getter is implemented

    public ChangeBuildingStorageForceExportUserCommand()
    {
    }

    public ChangeBuildingStorageForceExportUserCommand(int buildingUId, EntityStorageData.StorageType storageType, bool isOn)
    {
        this.buildingUId = buildingUId;
        this.storageType = storageType;
        this.isOn = isOn;
    }

    public override bool Process()
    {
        Building building = Game.instance.GetEntityByUId<Building>(buildingUId);

        if (building == null)
            return false;

        // Any other storage type leaves this null, so the command fails instead of touching the
        // wrong store.
        BuildingStorageData buildingStorageData = null;

        if (storageType == EntityStorageData.StorageType.Outgoing)
            buildingStorageData = building.outgoingStorageData;
        else if (storageType == EntityStorageData.StorageType.Temporary)
            buildingStorageData = building.temporaryStorageData;

        // The building may lack the requested store, for example a building with no temporary
        // storage.
        if (buildingStorageData == null)
            return false;

        buildingStorageData.SetForceExport(isOn);

        return true;
    }

    public override string ToString()
    {
        return string.Format("{0} - buildingUId: {1}, storageType: {2}, isOn: {3}", base.ToString(), buildingUId, storageType, isOn);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // The storage type is encoded between the uid and the flag. Changing this order breaks
        // replay of saved commands.
        offset = DataEncoder.Encode(buildingUId, buffer, offset);
        offset = DataEncoder.Encode(storageType, buffer, offset);
        offset = DataEncoder.Encode(isOn, buffer, offset);

        // we need this line to base the serialisation of the base class UserCommand as well
        offset = base.Serialise(buffer, offset);
        return offset;
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out buildingUId, buffer, offset);
        offset = DataEncoder.Decode(out storageType, buffer, offset);
        offset = DataEncoder.Decode(out isOn, buffer, offset);

        // we need this line to base the serialisation of the base class UserCommand as well
        offset = base.Deserialise(buffer, offset);
        return offset;
    }

    public const byte Guid = 105;
}
