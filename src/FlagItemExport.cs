/*
 * Links an item to an optional flag and an optional building, and is saved as three entity uids.
 * Deserialise only stores the uids. OnPostDeserialise must run afterwards, once the entities
 * exist, to turn the uids into references and hand the object to ReusableData. Release clears all
 * three references before the base release.
 */
using UnityEngine;

public class FlagItemExport : ObjectCacheItem, ISerialisable
{
	public Item item;

	/// <summary>
	/// The pp fields hold uids read by Deserialise until OnPostDeserialise resolves them. For flag
	/// and building, -1 means none.
	/// </summary>
	private int ppItemUId;

	private int ppFlagUId = -1;

	public Flag flag;

	private int ppBuildingUId = -1;

	public Building building;

	public void OnPostDeserialise(Building building)
	{
		item = Game.instance.GetEntityByUId<Item>(ppItemUId);
		if (ppFlagUId > -1)
		{
			flag = Game.instance.GetEntityByUId<Flag>(ppFlagUId);
		}
		if (ppBuildingUId > -1)
		{
			this.building = Game.instance.GetEntityByUId<Building>(ppBuildingUId);
		}
		
		ReusableData.SetFlagItemExportPool(this);
	}

	public override void Release()
	{
		item = null;
		flag = null;
		building = null;
		base.Release();
	}

	public override string ToString()
	{
		// item must be set here, since its ToString and demandSourceType are used without a null
		// check.
		return ReusableData.FormatString("FlagItemExport - item:{0}, flag:{1}, building:{2}, dem:{3}", item.ToString(), (flag != null) ? flag.ToString() : "-", (building != null) ? building.ToString() : "-", item.demandSourceType.ToString());
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(item.uid, buffer, offset);
		// A missing flag or building is written as -1, and the lookup in OnPostDeserialise skips
		// that value.
		offset = DataEncoder.Encode((flag != null) ? flag.uid : (-1), buffer, offset);
		offset = DataEncoder.Encode((building != null) ? building.uid : (-1), buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out ppItemUId, buffer, offset);
		offset = DataEncoder.Decode(out ppFlagUId, buffer, offset);
		offset = DataEncoder.Decode(out ppBuildingUId, buffer, offset);
		return offset;
	}
}
