/*
 * Represents a harvestable map entity with an amount, a random facing and an optional group id
 * that keys into Game.instance.naturalResourceGroupDict. Harvest lowers both its own amount and
 * the group's running total. When the amount reaches zero, AdjustAmount destroys the resource.
 * OnDestroy then removes it from its group, notifies an owning player in game mode and clears the
 * tile's height occupation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NaturalResource : Entity
{
	public int amount;

	/// <summary>
	/// -1 means the resource belongs to no group.
	/// </summary>
	public int groupId = -1;

	public FloorIntVector2 rotation;

	public NaturalResourceID typeId;

	public override byte byteTypeId
	{
		get
		{
			return (byte)typeId;
		}
		set
		{
			typeId = (NaturalResourceID)value;
		}
	}

	public virtual void OnCreation(FloorTileLayer mainBaseLayer)
	{
		amount = 1;
		// Random.Range with ints excludes the maximum, so the rotation index is 0 to 3.
		rotation = FloorIntVector2.CreateFromRotationInt(UnityEngine.Random.Range(0, 4));
		SetOccupier(FloorTileLayer.OccupierType.HARD, mainBaseLayer, mainBaseLayer.coord, FloorIntVector2.DEFAULT_ROTATION, null, null);
		base.OnCreation();
	}

	public override void OnPostDeserialise()
	{
		base.OnPostDeserialise();
		// Height occupation is rounded up, so a height of 1.2 occupies 2.
		occupierData.mainBaseLayer.SetHeightOccupation(Mathf.CeilToInt(GetInfo<NaturalResourceInfo>().heightOccupation));
	}

	protected override void OnDestroy()
	{
		NaturalResourceGroup value;
		if (Game.instance.naturalResourceGroupDict.TryGetValue(groupId, out value))
		{
			value.Remove(this);
			groupId = -1;
		}
		if (Game.instance.mode == Game.Mode.GAME && occupierData.mainBaseLayer.parentTile.owner != null && occupierData.mainBaseLayer.parentTile.owner.gameId != Player.NO_ONE)
		{
			occupierData.mainBaseLayer.parentTile.owner.OnNaturalResourceDestroyed(this);
		}
		occupierData.mainBaseLayer.ClearHeightOccupation();
		base.OnDestroy();
	}

	public void Rotate()
	{
		rotation.Rotate(1);
		AddEvent(EntityEvent.Type.PositionUpdated);
	}

	public void SetGroup(int groupId)
	{
		this.groupId = groupId;
	}

	public int Harvest(int removeAmount)
	{
		int previousAmount = amount;
		// The group id is captured first because AdjustAmount may destroy the resource, and
		// OnDestroy resets groupId to -1.
		int originalGroupId = groupId;
		AdjustAmount(-removeAmount);
		int newAmount = amount;
		if (Game.instance.naturalResourceGroupDict.TryGetValue(originalGroupId, out var group))
		{
			group.AdjustAmount(-removeAmount);
		}
		// Returns the amount actually removed: with amount 3 and removeAmount 5 the amount drops
		// to 0, so the result is 3.
		return previousAmount - newAmount;
	}

	public void AdjustAmount(int change)
	{
		amount += change;
		// The amount is clamped to maxAmount; at zero or below the resource is destroyed and no
		// change event is raised.
		if (amount > GetInfo<NaturalResourceInfo>().maxAmount)
		{
			amount = GetInfo<NaturalResourceInfo>().maxAmount;
		}
		if (amount <= 0)
		{
			amount = 0;
			Game.instance.DestroyNaturalResource(this);
		}
		else
		{
			AddEvent(EntityEvent.Type.NaturalResourceAmountChange);
		}
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(amount, buffer, offset);
		offset = DataEncoder.EncodeRotation(rotation, buffer, offset);
		offset = DataEncoder.Encode(groupId, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out amount, buffer, offset);
		offset = DataEncoder.DecodeRotation(out rotation, buffer, offset);
		// groupId is stored only from bundle version 236 on; older saves keep -1.
		if (Game.instance.currentBundleVersion >= 236)
		{
			offset = DataEncoder.Decode(out groupId, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}
}
