/// <summary>
/// Maps a byte type id to a ResourceInfo entry in Game.instance.codex, looked up under the RESOURCE
/// or BUILDING type.
/// </summary>
public static class ByteExtensions
{
    public static ResourceInfo ConvertToItemInfo(this byte itemTypeId) {
        return Game.instance.codex.GetByTypeId<ResourceInfo>(EntityInfo.Type.RESOURCE, itemTypeId);
    }
    public static ResourceInfo ConvertToBuildingInfo(this byte buildingTypeId) {
        return Game.instance.codex.GetByTypeId<ResourceInfo>(EntityInfo.Type.BUILDING, buildingTypeId);
    }
}
