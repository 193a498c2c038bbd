/*
 * Represents a road link between two flags as a transport connection, giving item routing its
 * endpoints, acceptance checks and a cost. The cost is kept in currentCost as the sum of a base
 * estimate, a blocked part and a traffic part, and GetCost adds a charge for items stored at the
 * end flag. Saving writes flags and road as uids. Loading reads those uids into pending fields,
 * and OnPostDeserialise must then run to turn them back into object references.
 */
using System;
using UnityEngine;

public class RoadConnection : TransportConnection
{
	public Flag startFlag;

	public Flag endFlag;

	public LandRoute road;

	/// <summary>
	/// Estimate set in OnCreation, which also scales traffic changes and the per-item charge in
	/// GetCost.
	/// </summary>
	private int baseCost;
    
    /// <summary>
    /// Cached sum of baseCost, blockedCost and trafficCost, refreshed by UpdateCost.
    /// </summary>
    private int currentCost;

	public int blockedCost;

	private int trafficCost;

	public override byte byteTypeId
	{
		get
		{
			return 1;
		}
		set
		{
		}
	}

	public RoadConnection()
	{
		type = TransportConnection.Type.ROAD;
	}

	/// <summary>
	/// These pending fields hold uids read by Deserialise until OnPostDeserialise looks them up; -1
	/// means there was no reference.
	/// </summary>
	private int ppStartFlagUId = -1;

	private int ppEndFlagUId = -1;

	private int ppRoadUId = -1;

	public void OnCreation(LandRoute road, Flag startFlag, Flag endFlag, int baseEstimateCost)
	{
		base.OnCreation();
		this.road = road;
		this.startFlag = startFlag;
		this.endFlag = endFlag;
		this.baseCost = baseEstimateCost;
        // Computes currentCost now, so GetCost is valid straight after creation.
        this.UpdateCost();
	}

	public override void OnPostDeserialise(bool shouldReport)
	{
		base.OnPostDeserialise(shouldReport);
		if (this.ppRoadUId > -1)
		{
			this.road = Game.instance.GetEntityByUId<LandRoute>(this.ppRoadUId);
		}
		if (this.ppStartFlagUId > -1)
		{
            this.startFlag = Game.instance.GetEntityByUId<Flag>(this.ppStartFlagUId);
		}
		if (this.ppEndFlagUId > -1)
		{
            this.endFlag = Game.instance.GetEntityByUId<Flag>(this.ppEndFlagUId);
		}
	}

	public override Flag GetStartFlag()
	{
		return this.startFlag;
	}

	public override Flag GetEndFlag()
	{
		return this.endFlag;
	}

	public override FloorIntVector2 GetStartCoord()
	{
		return this.startFlag.layer.coord;
	}

	public override FloorIntVector2 GetEndCoord()
	{
		return this.endFlag.layer.coord;
	}

    public void RecordPathCost(int timeTaken)
    {
    }

	public void UpdateBlockedCost(int blockedTime)
	{
		this.blockedCost = blockedTime;
        this.UpdateCost();
	}

	public void ResetPathCost()
	{
        // Only the cached total is reset; blockedCost and trafficCost are kept, so the next
        // UpdateCost adds them back.
        this.currentCost = this.baseCost;
	}
    
    public override void AdjustTrafficCost(int trafficCostChange)
    {
        // The change is scaled by baseCost and floored at zero: with baseCost 10, a change of +2
        // gives 20, then a change of -3 gives -10, which is clamped to 0.
        this.trafficCost += (trafficCostChange * baseCost);
        if (this.trafficCost < 0)
        {
            this.trafficCost = 0;
        }
        
        this.UpdateCost();
    }
    
    private void UpdateCost()
    {
        this.currentCost = (this.baseCost + this.blockedCost + this.trafficCost);
    }

	private void CheckDebug(string message)
	{
        Debug.Log(ReusableData.FormatString("({3}) [{0}]->[{1}]: {2}", this.startFlag?.uid, this.endFlag?.uid, message, this.uid));
	}

	public override bool DoesAcceptAtStart(ItemID itemTypeId, TransportRuleDirection ruleDirection)
	{
		return this.startFlag.DoesAcceptItemAtAll(itemTypeId);
	}

	public override bool DoesAcceptAtEnd(ItemID itemTypeId, TransportRuleDirection ruleDirection)
	{
		return this.endFlag.DoesAcceptItemAtAll(itemTypeId);
	}

	public override bool DoesAcceptAtAll(ItemID itemTypeId, TransportRuleDirection ruleDirection)
	{
		return this.startFlag.DoesAcceptItemAtAll(itemTypeId) && this.endFlag.DoesAcceptItemAtAll(itemTypeId);
	}

	public override bool IsBannedExceptForStorageAtStart(ItemID itemTypeId, TransportRuleDirection ruleDirection)
	{
		return this.startFlag.IsBannedExceptForStorage(itemTypeId);
	}

	public override bool IsBannedExceptForStorage(ItemID itemTypeId, TransportRuleDirection ruleDirection)
	{
		return this.startFlag.IsBannedExceptForStorage(itemTypeId) || this.endFlag.IsBannedExceptForStorage(itemTypeId);
	}

	public override int GetCost(ItemID itemTypeId)
	{
        if (this.endFlag == null)
        {
            // Without an end flag there is no stored-item count to read, so a fixed cost of 100 is
            // returned.
            return 100;
        }
        // Each item stored at the end flag adds one baseCost: base 10, blocked 5, traffic 20 and 3
        // stored items give 35 + 30 = 65.
        return this.currentCost + (this.endFlag.storageData.storedItemCount * this.baseCost);
	}

	public override string ToString()
	{
		return ReusableData.FormatString("[ROAD CON][{0}] ({1})->({2}) Start: {3}, End:{4}, cost:{5}",
            this.uid,
            (this.startFlag != null) ? this.startFlag.layer.coord.ToString() : "-",
            (this.endFlag != null) ? this.endFlag.layer.coord.ToString() : "-",
            (this.startFlag != null) ? this.startFlag.ToString() : "-",
            (this.endFlag != null) ? this.endFlag.ToString() : "-",
            this.currentCost);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// Fields must be written in the same order that Deserialise reads them, with missing
		// references written as -1.
		offset = DataEncoder.Encode((this.startFlag != null) ? this.startFlag.uid : -1, buffer, offset);
		offset = DataEncoder.Encode((this.endFlag != null) ? this.endFlag.uid : -1, buffer, offset);
		offset = DataEncoder.Encode((this.road != null) ? this.road.uid : -1, buffer, offset);
		offset = DataEncoder.Encode(this.baseCost, buffer, offset);
		offset = DataEncoder.Encode(this.currentCost, buffer, offset);
        offset = DataEncoder.Encode(this.blockedCost, buffer, offset);
		offset = DataEncoder.Encode(this.trafficCost, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.ppStartFlagUId, buffer, offset);
		offset = DataEncoder.Decode(out this.ppEndFlagUId, buffer, offset);
		offset = DataEncoder.Decode(out this.ppRoadUId, buffer, offset);
		offset = DataEncoder.Decode(out this.baseCost, buffer, offset);
		offset = DataEncoder.Decode(out this.currentCost, buffer, offset);
		// Bundles whose version is below 1395 don't contain these two values, so they keep their
		// default values when loaded.
		if (CoreManager.instance.currentDeserialiseBundleVersion >= 1395)
		{
			offset = DataEncoder.Decode(out this.blockedCost, buffer, offset);
			offset = DataEncoder.Decode(out this.trafficCost, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}

}
