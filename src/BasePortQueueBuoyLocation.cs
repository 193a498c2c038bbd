/// <summary>
/// One queue slot at a port buoy, holding its floor layer and the boat occupying it. Deserialise
/// stores only a layer reference and a boat uid. OnPostDeserialise resolves them into live objects
/// once loading has finished, and -1 stands for no boat.
/// </summary>
public class BasePortQueueBuoyLocation : ISerialisable
{
	public FloorTileLayer layer;
	private FloorTileLayerRef ppLayerRef;
	public TransportBoat occupyingBoat;
	private int ppOccupyingBoatUId = -1;

	public void OnPostDeserialise()
	{
		if (ppLayerRef != null)
		{
			layer = ppLayerRef.GetLayer();
		}
		// A uid of -1 means no boat was saved, so occupyingBoat stays null.
		if (ppOccupyingBoatUId > -1)
		{
			occupyingBoat = Game.instance.GetEntityByUId<TransportBoat>(ppOccupyingBoatUId);
		}
	}

	public override string ToString()
	{
		return ReusableData.FormatString("BasePortQueueBuoyLocation - layer:{0}, boat:{1}", layer, (occupyingBoat != null) ? occupyingBoat.ToString() : "-");
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.EncodeFloorTileLayer(layer, buffer, offset);
		// An empty slot is written as uid -1, the value OnPostDeserialise tests for.
		offset = DataEncoder.Encode((occupyingBoat != null) ? occupyingBoat.uid : (-1), buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.DecodeFloorTileLayer(out ppLayerRef, buffer, offset);
		offset = DataEncoder.Decode(out ppOccupyingBoatUId, buffer, offset);
		return offset;
	}
}
