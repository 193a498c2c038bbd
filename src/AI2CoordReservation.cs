/*
 * Keeps every AI reservation entry made on one floor coordinate and reports whether any of them
 * blocks roads and paths. OnCreation sets the coordinate. Entries are saved after the coordinate,
 * and after loading each entry runs its own post-deserialise step.
 */
using System.Collections.Generic;

/// <summary>
/// All AI claims on one coordinate. Roads and paths must keep off it while any entry blocks
/// them.
/// </summary>
public class AI2CoordReservation : ISerialisable
{
	public FloorIntVector2 coord;

	public List<AI2CoordReservationEntry> entries = new List<AI2CoordReservationEntry>();

	/// <summary>
	/// Scans the entries and stops at the first blocking one. With no entries it is false, so an
	/// empty reservation blocks nothing.
	/// </summary>
	public bool isRoadPathBlocked
	{
		get
		{
			for (int i = 0; i < entries.Count; i++)
			{
				if (entries[i].isRoadPathBlocked)
				{
					return true;
				}
			}
			return false;
		}
	}

	public void OnCreation(FloorIntVector2 coord)
	{
		this.coord = coord;
	}

	public void AddEntry(AI2CoordReservationEntry entry)
	{
		entries.Add(entry);
	}

	public void OnPostDeserialise()
	{
		for (int i = 0; i < entries.Count; i++)
		{
			entries[i].OnPostDeserialise();
		}
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(coord, buffer, offset);
		offset = DataEncoder.EncodeList(entries, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out coord, buffer, offset);
		offset = DataEncoder.DecodeList(out entries, buffer, offset);
		return offset;
	}
}
