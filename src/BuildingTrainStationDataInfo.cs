/*
 * Holds a train station's maximum track connections and its platform group specs. The specs list
 * is written before maxTrackConnections, which reverses the declaration order, and Deserialise
 * follows the same wire order. After that comes the base component data.
 */
using System.Collections.Generic;

public class BuildingTrainStationDataInfo : EntityDataComponentInfo
{
	public int maxTrackConnections;

	/// <summary>
	/// Begins empty; decoding replaces it with the list read from the buffer.
	/// </summary>
	public List<TrainStationPlatformGroupSpec> platformGroupSpecs = new List<TrainStationPlatformGroupSpec>();

	public BuildingTrainStationDataInfo()
	{
		typeId = EntityDataComponent.TypeID.Building_Train_Station;
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.EncodeList(platformGroupSpecs, buffer, offset);
		offset = DataEncoder.Encode(maxTrackConnections, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.DecodeList(out platformGroupSpecs, buffer, offset);
		offset = DataEncoder.Decode(out maxTrackConnections, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}

/// <summary>
/// One platform group: a list of floor offsets and a platform direction, encoded in that order.
/// offsets has no initialiser, so it is null until it is decoded or assigned.
/// </summary>
public class TrainStationPlatformGroupSpec : ISerialisable
{
	public List<FloorIntVector2> offsets;
	public FloorIntVector2 platformDir;

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.EncodeList(offsets, buffer, offset);
		offset = DataEncoder.Encode(platformDir, buffer, offset);

		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.DecodeList(out offsets, buffer, offset);
		offset = DataEncoder.Decode(out platformDir, buffer, offset);
		
		return offset;
	}
}
