/*
 * Holds expedition definitions by id and writes them as a count followed by a one-byte key and its
 * info for each entry. Deserialise replaces the whole dictionary, so loading drops the
 * constructor's default entries.
 */
using System.Collections.Generic;

/// <summary>
/// The expeditions a port can send, keyed by expedition id. The constructor fills the default set;
/// a mod's expeditions.json replaces the whole object.
/// </summary>
public class PortExpeditionsInfo : ISerialisable
{
	public Dictionary<PortExpeditionId, PortExpeditionInfo> expeditionDict;

	public PortExpeditionsInfo()
	{
		expeditionDict = new Dictionary<PortExpeditionId, PortExpeditionInfo>
		{
			{ PortExpeditionId.ColonyShipHarbour, new PortExpeditionInfo { targetBuildingId = BuildingID.Harbour } },
			{ PortExpeditionId.ColonyShipLargeHarbour, new PortExpeditionInfo { targetBuildingId = BuildingID.Harbour_Large } },
			{ PortExpeditionId.FloatingWatchtower, new PortExpeditionInfo { targetBuildingId = BuildingID.Floating_Watchtower } },
			{ PortExpeditionId.BeachLanding, new PortExpeditionInfo { targetBuildingId = BuildingID.Harbour_Beach_Landing } },
		};
	}

	public int Serialise(byte[] buffer, int offset)
	{
		// The entry count is written first, and Deserialise reads it back to know how many key and
		// info pairs follow.
		offset = DataEncoder.Encode(expeditionDict.Count, buffer, offset);
		foreach (var kvp in expeditionDict)
		{
			// Keys are narrowed to a byte, so only ids from 0 to 255 round-trip.
			offset = DataEncoder.Encode((byte)kvp.Key, buffer, offset);
			offset = kvp.Value.Serialise(buffer, offset);
		}
		// Returns the offset just past the last byte written, so calls can be chained.
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		int count;
		offset = DataEncoder.Decode(out count, buffer, offset);
		expeditionDict = new Dictionary<PortExpeditionId, PortExpeditionInfo>();
		for (int i = 0; i < count; i++)
		{
			byte key;
			offset = DataEncoder.Decode(out key, buffer, offset);
			var info = new PortExpeditionInfo();
			offset = info.Deserialise(buffer, offset);
			// Indexer assignment means a repeated key keeps its last entry instead of throwing.
			expeditionDict[(PortExpeditionId)key] = info;
		}
		return offset;
	}
}
