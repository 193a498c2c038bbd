/*
 * Clusters WaterContents of one type under an id, like NaturalResourceGroup but counting members
 * instead of summing amounts. amount rises by one per Add, and nothing here lowers it. The
 * available and visible figures are member counts, filtered by tile owner or by fog of war.
 * Members are saved as UIds, resolved in OnPostDeserialise, and every field is read without
 * version checks.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaterContentGroup : ISerialisable
{
	public int id;

	public WaterContentID waterContentTypeId;

	public List<WaterContent> waterContents = new List<WaterContent>();

	public FloorIntVector2 centreCoord;

	/// <summary>
	/// UIds read by Deserialise; OnPostDeserialise turns them into members.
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
		for (int count = ppWaterContentUIds.Length; i < count; i++)
		{
			WaterContent entityByUId = Game.instance.GetEntityByUId<WaterContent>(ppWaterContentUIds[i]);
			// UIds that no longer resolve to a WaterContent are skipped.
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
		// Each added member counts as one unit; Remove leaves this count as it is.
		amount++;
	}

	public void Remove(WaterContent waterContent)
	{
		waterContents.Remove(waterContent);
	}

	/// <summary>
	/// Centre of the members' bounding box, rounded down: y from 3 to 8 gives 5. An empty group
	/// returns (500, 500).
	/// </summary>
	public FloorIntVector2 GetCentreCoord()
	{
		int minX = 1000;
		int maxX = 0;
		int minY = 1000;
		int maxY = 0;
		int index = waterContents.Count;
		while (index-- > 0)
		{
			FloorIntVector2 coord = waterContents[index].occupierData.mainBaseLayer.coord;
			if (coord.x < minX)
			{
				minX = coord.x;
			}
			if (coord.x > maxX)
			{
				maxX = coord.x;
			}
			if (coord.y < minY)
			{
				minY = coord.y;
			}
			if (coord.y > maxY)
			{
				maxY = coord.y;
			}
		}
		return new FloorIntVector2(Mathf.FloorToInt(minX + (maxX - minX) / 2f), Mathf.FloorToInt(minY + (maxY - minY) / 2f));
	}

	public int GetTotalAmount()
	{
		return amount;
	}

	/// <summary>
	/// Counts members on tiles the player owns, one each, rather than summing amounts.
	/// </summary>
	public int GetAvailableAmount(Player player)
	{
		int ownedCount = 0;
		int index = waterContents.Count;
		while (index-- > 0)
		{
			if (waterContents[index].occupierData.mainBaseLayer.parentTile.owner == player)
			{
				ownedCount++;
			}
		}
		return ownedCount;
	}

	public int GetVisibleAmount(Player player)
	{
		int visibleCount = 0;
		int index = waterContents.Count;
		while (index-- > 0)
		{
			if (waterContents[index].occupierData.mainBaseLayer.parentTile.GetFogOfWar(player) == FloorTile.FogOfWar.VISIBLE)
			{
				visibleCount++;
			}
		}
		return visibleCount;
	}

	public override string ToString()
	{
		// Uses a freshly computed centre, not the stored centreCoord.
		return "FishingGroup[" + waterContentTypeId.ToString() + "][" + id + "] res:" + waterContents.Count + ", amount:" + amount + ", coord:" + GetCentreCoord().ToString();
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(id, buffer, offset);
		// The stored centreCoord field is saved, not GetCentreCoord.
		offset = DataEncoder.Encode(centreCoord, buffer, offset);
		offset = DataEncoder.EncodeEntities(waterContents, buffer, offset);
		offset = DataEncoder.Encode(amount, buffer, offset);
		offset = DataEncoder.Encode(waterContentTypeId, buffer, offset);
		return offset;
	}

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
