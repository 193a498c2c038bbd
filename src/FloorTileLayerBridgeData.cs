/// <summary>
/// Links a layer to the bridge that spans it. Saved as the bridge's uid.
/// </summary>
public class FloorTileLayerBridgeData : FloorTileLayerDataComponent
{
	public Bridge bridge;

	private int ppBridgeUId = -1;

	public FloorTileLayerBridgeData()
	{
		this.typeId = FloorTileLayerDataComponent.TypeID.BRIDGE;
	}

	public override void OnPostDeserialise(FloorTileLayer layer)
	{
		base.OnPostDeserialise(layer);
		if (this.ppBridgeUId > -1)
		{
			this.bridge = Game.instance.GetEntityByUId<Bridge>(this.ppBridgeUId);
		}
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode((this.bridge != null) ? this.bridge.uid : (-1), buffer, offset);
		return offset;
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.ppBridgeUId, buffer, offset);
		return offset;
	}
}
