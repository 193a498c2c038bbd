using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A fishing spot group. Unlike resource groups, each member counts as one unit, so amounts are
/// member counts.
/// </summary>
public class WaterContentGroup : ISerialisable
{
	public int id;

	public WaterContentID waterContentTypeId;

	public List<WaterContent> waterContents = new List<WaterContent>();

	public FloorIntVector2 centreCoord;

	/// <summary>
	/// Uids resolved to entities in OnPostDeserialise; any that fail to resolve are dropped.
	/// </summary>
	private int[] ppWaterContentUIds;

	private int amount;

	public void OnCreation(int id, WaterContentID waterContentTypeId)
	{
		this.id = id;
		this.waterContentTypeId = waterContentTypeId;
	}

	public void OnPostDeserialise()
	{
		int i = 0;
		for (int num = ppWaterContentUIds.Length; i < num; i++)
		{
			WaterContent entityByUId = Game.instance.GetEntityByUId<WaterContent>(ppWaterContentUIds[i]);
			if (entityByUId != null)
			{
				waterContents.Add(entityByUId);
			}
		}
	}

	public void Add(WaterContent waterContent)
	{
		waterContent.SetGroup(id);
		waterContents.Add(waterContent);
		// The total counts members added and is not lowered by Remove.
		amount++;
	}

	public void Remove(WaterContent waterContent)
	{
		waterContents.Remove(waterContent);
	}

	public FloorIntVector2 GetCentreCoord()
	{
		// Bounds start at 1000 and 0, the same as NaturalResourceGroup. An empty group yields
		// (500, 500).
		int num = 1000;
		int num2 = 0;
		int num3 = 1000;
		int num4 = 0;
		int num5 = waterContents.Count;
		while (num5-- > 0)
		{
			FloorIntVector2 coord = waterContents[num5].occupierData.mainBaseLayer.coord;
			if (coord.x < num)
			{
				num = coord.x;
			}
			if (coord.x > num2)
			{
				num2 = coord.x;
			}
			if (coord.y < num3)
			{
				num3 = coord.y;
			}
			if (coord.y > num4)
			{
				num4 = coord.y;
			}
		}
		return new FloorIntVector2(Mathf.FloorToInt(num + (num2 - num) / 2f), Mathf.FloorToInt(num3 + (num4 - num3) / 2f));
	}

	public int GetTotalAmount()
	{
		return amount;
	}

	public int GetAvailableAmount(Player player)
	{
		int num = 0;
		int num2 = waterContents.Count;
		while (num2-- > 0)
		{
			if (waterContents[num2].occupierData.mainBaseLayer.parentTile.owner == player)
			{
				num++;
			}
		}
		return num;
	}

	public int GetVisibleAmount(Player player)
	{
		int num = 0;
		int num2 = waterContents.Count;
		while (num2-- > 0)
		{
			if (waterContents[num2].occupierData.mainBaseLayer.parentTile.GetFogOfWar(player) == FloorTile.FogOfWar.VISIBLE)
			{
				num++;
			}
		}
		return num;
	}

	public override string ToString()
	{
		return "FishingGroup[" + waterContentTypeId.ToString() + "][" + id + "] res:" + waterContents.Count + ", amount:" + amount + ", coord:" + GetCentreCoord().ToString();
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(id, buffer, offset);
		offset = DataEncoder.Encode(centreCoord, buffer, offset);
		offset = DataEncoder.EncodeEntities(waterContents, buffer, offset);
		offset = DataEncoder.Encode(amount, buffer, offset);
		offset = DataEncoder.Encode(waterContentTypeId, buffer, offset);
		return offset;
	}

	/// <summary>
	/// Unlike NaturalResourceGroup, every field is read unconditionally, so the order must match
	/// Serialise exactly.
	/// </summary>
	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out id, buffer, offset);
		offset = DataEncoder.Decode(out centreCoord, buffer, offset);
		offset = DataEncoder.DecodeEntities(out ppWaterContentUIds, buffer, offset);
		offset = DataEncoder.Decode(out amount, buffer, offset);
		offset = DataEncoder.Decode(out waterContentTypeId, buffer, offset);
		return offset;
	}
}
