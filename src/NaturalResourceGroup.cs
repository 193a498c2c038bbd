/*
 * Clusters NaturalResources of one type under an id. naturalResourceAmount is a running total: Add
 * raises it by the added resource's amount, and NaturalResource.Harvest lowers it through
 * AdjustAmount. The available and visible amounts are instead recomputed on each call from the
 * current members, filtered by tile owner or by fog of war. Members are saved as UIds and resolved
 * in OnPostDeserialise once the entities are loaded.
 */
using System.Collections.Generic;
using UnityEngine;

public class NaturalResourceGroup : ISerialisable
{
	public int id;

	public NaturalResourceID naturalResourceTypeId;

	public List<NaturalResource> naturalResources = new List<NaturalResource>();

	public FloorIntVector2 centreCoord;

	/// <summary>
	/// UIds read by Deserialise; OnPostDeserialise turns them into members.
	/// </summary>
	private int[] ppNaturalResourceUIds;

	private int naturalResourceAmount;

	public void OnCreation(int id, NaturalResourceID naturalResourceTypeId)
	{
		this.id = id;
		this.naturalResourceTypeId = naturalResourceTypeId;
	}

	public void OnPostDeserialise()
	{
		int i = 0;
		for (int count = ppNaturalResourceUIds.Length; i < count; i++)
		{
			// UIds that no longer resolve to a NaturalResource are skipped.
			NaturalResource entityByUId = Game.instance.GetEntityByUId<NaturalResource>(ppNaturalResourceUIds[i]);
			if (entityByUId != null)
			{
				naturalResources.Add(entityByUId);
			}
		}
	}

	public void Add(NaturalResource naturalResource)
	{
		// Setting the resource's groupId lets it find this group again when it is harvested or
		// destroyed.
		naturalResource.SetGroup(id);
		naturalResources.Add(naturalResource);
		naturalResourceAmount += naturalResource.amount;
	}

	public void Remove(NaturalResource naturalResource)
	{
		// Removing a member does not change naturalResourceAmount.
		naturalResources.Remove(naturalResource);
	}

	public void AdjustAmount(int change)
	{
		naturalResourceAmount += change;
	}

	/// <summary>
	/// Returns the centre of the members' bounding box, rounded down: x from 10 to 15 gives 12. An
	/// empty group returns (500, 500), because min starts at 1000 and max at 0.
	/// </summary>
	public FloorIntVector2 GetCentreCoord()
	{
		int minX = 1000;
		int maxX = 0;
		int minY = 1000;
		int maxY = 0;
		int index = naturalResources.Count;
		while (index-- > 0)
		{
			FloorIntVector2 coord = naturalResources[index].occupierData.mainBaseLayer.coord;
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
		return naturalResourceAmount;
	}

	/// <summary>
	/// Sums the current amounts of members whose tile the player owns, independent of the running
	/// total.
	/// </summary>
	public int GetAvailableAmount(Player player)
	{
		int availableAmount = 0;
		int index = naturalResources.Count;
		while (index-- > 0)
		{
			if (naturalResources[index].occupierData.mainBaseLayer.parentTile.owner == player)
			{
				availableAmount += naturalResources[index].amount;
			}
		}
		return availableAmount;
	}

	public int GetVisibleAmount(Player player)
	{
		int visibleAmount = 0;
		int index = naturalResources.Count;
		while (index-- > 0)
		{
			if (naturalResources[index].occupierData.mainBaseLayer.parentTile.GetFogOfWar(player) == FloorTile.FogOfWar.VISIBLE)
			{
				visibleAmount += naturalResources[index].amount;
			}
		}
		return visibleAmount;
	}

	public override string ToString()
	{
		// Uses a freshly computed centre, not the stored centreCoord.
		return "NaturalResourceGroup[" + naturalResourceTypeId.ToString() + "][" + id + "] res:" + naturalResources.Count + ", amount:" + naturalResourceAmount + ", coord:" + GetCentreCoord().ToString();
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(id, buffer, offset);
		// The stored centreCoord field is saved, not GetCentreCoord.
		offset = DataEncoder.Encode(centreCoord, buffer, offset);
		offset = DataEncoder.EncodeEntities(naturalResources, buffer, offset);
		offset = DataEncoder.Encode(naturalResourceAmount, buffer, offset);
		offset = DataEncoder.Encode(naturalResourceTypeId, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		// id is present from bundle version 236 on and the type from 357; older saves keep the
		// field defaults.
		if (Game.instance.currentBundleVersion >= 236)
		{
			offset = DataEncoder.Decode(out id, buffer, offset);
		}
		offset = DataEncoder.Decode(out centreCoord, buffer, offset);
		offset = DataEncoder.DecodeEntities(out ppNaturalResourceUIds, buffer, offset);
		offset = DataEncoder.Decode(out naturalResourceAmount, buffer, offset);
		if (Game.instance.currentBundleVersion >= 357)
		{
			offset = DataEncoder.Decode(out naturalResourceTypeId, buffer, offset);
		}
		return offset;
	}
}
