/*
 * Collects the blessing strengths currently applied to the entity, keyed by the uid of each
 * source, and keeps boost equal to the strongest of them. Every add, remove, loss or expiry goes
 * through OnBlessingUpdated. That method recomputes boost, tells any proximity-boost component on
 * the same entity to refresh its targets, and passes the value to the entity if it is a Building
 * or Runestone. startTick, endTick and the dictionary are stored, with older bundles skipping the
 * fields added later.
 */
using System;
using System.Collections.Generic;

public class BuildingBlessingReceiverData : EntityDataComponent
{
	public float boost;

	public int startTick;

	public int endTick;

	private Dictionary<int, float> activeBlessingDict = new Dictionary<int, float>();

	public event Action<bool> onBlessingChanged;

	public BuildingBlessingReceiverData()
	{
		typeId = EntityDataComponent.TypeID.Building_Blessing_Receiver;
	}

	public override void OnDestroy()
	{
		OnLose();

		base.OnDestroy();
	}

	public override void OnLose()
	{
		base.OnLose();

		activeBlessingDict.Clear();

		OnBlessingUpdated();
	}

	/// <summary>
	/// Dictionary.Add throws if the same source uid is added twice without a removal first.
	/// </summary>
	public void AddActiveBlessing(float amount, int sourceUId)
	{
		activeBlessingDict.Add(sourceUId, amount);

		OnBlessingUpdated();
	}

	public void RemoveActiveBlessing(int sourceUId)
	{
		// Removing a uid that is not present does nothing, but the boost is still recomputed.
		activeBlessingDict.Remove(sourceUId);

		OnBlessingUpdated();
	}

	public float GetBoost()
	{
		return this.boost;
	}

	/// <summary>
	/// The boost is zeroed and then recomputed straight away from the dictionary, so it only stays
	/// 0 when no blessings remain.
	/// </summary>
	public void OnBlessingExpire()
	{
		boost = 0f;

		OnBlessingUpdated();
	}

	private void OnBlessingUpdated()
	{
		// Takes the largest value, starting from 0, so an empty dictionary or values of 0 or less
		// give 0. For example, {1: 0.2, 7: 0.5} gives 0.5.
		float winningBoost = 0f;

		foreach (KeyValuePair<int, float> boostPair in this.activeBlessingDict)
		{
			if (boostPair.Value > winningBoost)
			{
				winningBoost = boostPair.Value;
			}
		}

		this.boost = winningBoost;

		BuildingProximityBoostData boostData = this.entity.GetDataComponent<BuildingProximityBoostData>(EntityDataComponent.TypeID.Building_Proximity_Boost);

		if (boostData != null)
		{
			boostData.RefreshTargetEntities();
		}

		if (this.entity is Building)
		{
			(this.entity as Building).SetBlessingBoost(this.boost);
		}
		else if (this.entity is Runestone)
		{
			(this.entity as Runestone).SetBlessingBoost(this.boost);
		}

	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(this.boost, buffer, offset);
		offset = DataEncoder.Encode(this.startTick, buffer, offset);
		offset = DataEncoder.Encode(this.endTick, buffer, offset);
		offset = DataEncoder.Encode(this.activeBlessingDict, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.boost, buffer, offset);

		// startTick exists from 1357 and the dictionary from 1400. Older bundles skip them,
		// leaving startTick at its prior value and the dictionary empty.
		if (Game.instance.currentBundleVersion >= 1357)
		{
			offset = DataEncoder.Decode(out this.startTick, buffer, offset);	
		}

		offset = DataEncoder.Decode(out this.endTick, buffer, offset);

		if (Game.instance.currentBundleVersion >= 1400)
		{
			offset = DataEncoder.Decode(out this.activeBlessingDict, buffer, offset);	
		}

		return base.Deserialise(buffer, offset);
	}
}
