/// <summary>
/// Links a road bridge layer to its road bridge. Not saved: road bridges add it again when their
/// layers are rebuilt.
/// </summary>
public class FloorTileLayerRoadBridgeData : FloorTileLayerDataComponent
{
	public RoadBridge roadBridge;

	public FloorTileLayerRoadBridgeData()
	{
		this.typeId = FloorTileLayerDataComponent.TypeID.ROAD_BRIDGE;
	}
}
