/// <summary>
/// Links a candidate flag tile to the building entrance tile beside it.
/// </summary>
internal class AdditionalFlagBuildingLayerPair
{
    public FloorTileLayer flagLayer;

    public FloorTileLayer buildingLayer;
}
