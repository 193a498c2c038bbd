/*
 * Connects a building and a flag in either direction: one OnCreation fills startBuilding and
 * endFlag, the other fills startFlag and endBuilding, so two of the four endpoint fields stay
 * null. A single isTransportBuilding flag describes whichever end is the building. Deserialise
 * stores endpoint UIDs in the pp fields and OnPostDeserialise turns them into Building and Flag
 * references. This class's data is written before the base class's and read back in the same
 * order.
 */
using UnityEngine;

public class BuildingFlagConnection : TransportConnection
{
	public Building startBuilding;

	public Flag endFlag;

	public Flag startFlag;

	public Building endBuilding;

	private int baseCost;

	private int lastCost;

	private bool isTransportBuilding;

	/// <summary>
	/// Fixed type tag for this connection kind; the setter discards any assigned value, so the tag
	/// stays 5.
	/// </summary>
	public override byte byteTypeId
	{
		get
		{
			return 5;
		}
		set
		{
		}
	}

	/// <summary>
	/// Saved endpoint UIDs awaiting resolution after load; -1 marks an endpoint that was null when
	/// saved.
	/// </summary>
	private int ppStartBuildingUId = -1;

	private int ppEndFlagUId = -1;

	private int ppStartFlagUId = -1;

	private int ppEndBuildingUId = -1;

	public BuildingFlagConnection()
	{
		type = TransportConnection.Type.BUILDING_FLAG;
	}

	/// <summary>
	/// Building-to-flag form: the transport status comes from the start building, which must be
	/// non-null.
	/// </summary>
	public void OnCreation(Building startBuilding, Flag endFlag, int baseEstimateCost)
	{
		base.OnCreation();
		this.startBuilding = startBuilding;
		isTransportBuilding = startBuilding.IsTransportBuilding();
		this.endFlag = endFlag;
		baseCost = (lastCost = baseEstimateCost);
	}

	/// <summary>
	/// Flag-to-building form: the transport status comes from the end building, which must be
	/// non-null.
	/// </summary>
	public void OnCreation(Flag startFlag, Building endBuilding, int baseEstimateCost)
	{
		base.OnCreation();
		this.startFlag = startFlag;
		this.endBuilding = endBuilding;
		isTransportBuilding = endBuilding.IsTransportBuilding();
		baseCost = (lastCost = baseEstimateCost);
	}

	public override void OnPostDeserialise(bool shouldReport)
	{
		base.OnPostDeserialise(shouldReport);
		if (ppStartBuildingUId > -1)
		{
			startBuilding = Game.instance.GetEntityByUId<Building>(ppStartBuildingUId);
			// Reporting applies only to games created at bundle version 361 or later and only when
			// requested; bug reports are also skipped while dev tools are on.
			if (Game.instance.creationBundleVersion >= 361 && shouldReport)
			{
				if (startBuilding == null)
				{
					Debug.LogError(ReusableData.FormatString("start building is null for BuildingFlagConnection, UID:{4}, ppStartBuildingUId:{0}, ppEndBuildingUId:{1}, ppStartFlagUId:{2}, ppStartEndFlagUId:{3}", ppStartBuildingUId, ppEndBuildingUId, ppStartFlagUId, ppEndFlagUId, uid));
				}
				if (startBuilding == null && !ResourceSingleton<DevTools>.Instance.isOn && startBuilding == null)
				{
					BugReportManager.QueueRegisterBug(null, isManual: false, Game.instance.lastLoadFileName);
				}
			}
			// Recomputes the flag from the resolved building; if both building UIDs were set, the
			// end building's result below would overwrite this one.
			if (startBuilding != null)
			{
				isTransportBuilding = startBuilding.IsTransportBuilding();
			}
		}
		if (ppEndBuildingUId > -1)
		{
			endBuilding = Game.instance.GetEntityByUId<Building>(ppEndBuildingUId);
			if (Game.instance.creationBundleVersion >= 361 && shouldReport)
			{
				if (endBuilding == null)
				{
					Debug.LogError(ReusableData.FormatString("end building is null for BuildingFlagConnection, UID:{4}, ppStartBuildingUId:{0}, ppEndBuildingUId:{1}, ppStartFlagUId:{2}, ppStartEndFlagUId:{3}", ppStartBuildingUId, ppEndBuildingUId, ppStartFlagUId, ppEndFlagUId, uid));
				}
				if (endBuilding == null && !ResourceSingleton<DevTools>.Instance.isOn && endBuilding == null)
				{
					BugReportManager.QueueRegisterBug(null, isManual: false, Game.instance.lastLoadFileName);
				}
			}
			if (endBuilding != null)
			{
				isTransportBuilding = endBuilding.IsTransportBuilding();
			}
		}
		// Missing flags queue a bug report under the same conditions but write no log line.
		if (ppEndFlagUId > -1)
		{
			endFlag = Game.instance.GetEntityByUId<Flag>(ppEndFlagUId);
			if (Game.instance.creationBundleVersion >= 361 && shouldReport && endFlag == null && !ResourceSingleton<DevTools>.Instance.isOn)
			{
				BugReportManager.QueueRegisterBug(null, isManual: false, Game.instance.lastLoadFileName);
			}
		}
		if (ppStartFlagUId > -1)
		{
			startFlag = Game.instance.GetEntityByUId<Flag>(ppStartFlagUId);
			if (Game.instance.creationBundleVersion >= 361 && shouldReport && startFlag == null && !ResourceSingleton<DevTools>.Instance.isOn)
			{
				BugReportManager.QueueRegisterBug(null, isManual: false, Game.instance.lastLoadFileName);
			}
		}
	}

	public override Flag GetStartFlag()
	{
		return startFlag;
	}

	public override Flag GetEndFlag()
	{
		return endFlag;
	}

	public override Building GetStartBuilding()
	{
		return startBuilding;
	}

	public override Building GetEndBuilding()
	{
		return endBuilding;
	}

	/// <summary>
	/// A flag endpoint takes precedence over a building endpoint; if neither is set, the base class
	/// decides.
	/// </summary>
	public override FloorIntVector2 GetStartCoord()
	{
		if (startFlag != null)
		{
			return startFlag.layer.coord;
		}
		if (startBuilding != null)
		{
			return startBuilding.occupierData.mainBaseLayer.coord;
		}
		return base.GetStartCoord();
	}

	public override FloorIntVector2 GetEndCoord()
	{
		if (endFlag != null)
		{
			return endFlag.layer.coord;
		}
		if (endBuilding != null)
		{
			return endBuilding.occupierData.mainBaseLayer.coord;
		}
		return base.GetEndCoord();
	}

	/// <summary>
	/// Valid onward if the end is a flag, or if it is an existing, finished transport building. For
	/// example, a building-to-flag connection is always valid onward, while a flag-to-building one
	/// needs its building to be a transport building not under construction.
	/// </summary>
	public override bool IsValidNextConnection()
	{
		if ((!isTransportBuilding || endBuilding == null || endBuilding.IsUnderConstruction()) && endFlag == null)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Mirror of IsValidNextConnection, applied to the start end.
	/// </summary>
	public override bool IsValidNextSourcingConnection()
	{
		if ((!isTransportBuilding || startBuilding == null || startBuilding.IsUnderConstruction()) && startFlag == null)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Pairs the ends of each form, startFlag with endBuilding and startBuilding with endFlag, so
	/// either endpoint yields the UID of the other.
	/// </summary>
	public override int GetOtherUId(Entity entity)
	{
		if (entity == startFlag && endBuilding != null)
		{
			return endBuilding.uid;
		}
		if (entity == endFlag && startBuilding != null)
		{
			return startBuilding.uid;
		}
		if (entity == startBuilding && endFlag != null)
		{
			return endFlag.uid;
		}
		if (entity == endBuilding && startFlag != null)
		{
			return startFlag.uid;
		}
		return base.GetOtherUId(entity);
	}

	/// <summary>
	/// Only flag endpoints filter items here; building ends are not consulted, and a null flag does
	/// not reject.
	/// </summary>
	public override bool DoesAcceptAtAll(ItemID itemTypeId, TransportRuleDirection ruleDirection)
	{
		if (startFlag != null && !startFlag.DoesAcceptItemAtAll(itemTypeId))
		{
			return false;
		}
		if (endFlag != null && !endFlag.DoesAcceptItemAtAll(itemTypeId))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// A ban on either flag is enough to ban the item.
	/// </summary>
	public override bool IsBannedExceptForStorage(ItemID itemTypeId, TransportRuleDirection ruleDirection)
	{
		if (startFlag != null && startFlag.IsBannedExceptForStorage(itemTypeId))
		{
			return true;
		}
		if (endFlag != null && endFlag.IsBannedExceptForStorage(itemTypeId))
		{
			return true;
		}
		return false;
	}

	public override int GetCost(ItemID itemTypeId)
	{
		return lastCost;
	}

	public override string ToString()
	{
		return ReusableData.FormatString("[BUILDING FLAG CON][{0}] Start Building: {1}, End Flag:{2}, Start Flag:{3} End Building: {4}, cost:{5}, isTransportBuilding:{6}", uid, (startBuilding != null) ? startBuilding.ToString() : "-", (endFlag != null) ? endFlag.ToString() : "-", (startFlag != null) ? startFlag.ToString() : "-", (endBuilding != null) ? endBuilding.ToString() : "-", baseCost, isTransportBuilding);
	}

	/// <summary>
	/// Writes start building, end building, start flag and end flag UIDs, with -1 for nulls;
	/// Deserialise reads them back in the same order.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode((startBuilding != null) ? startBuilding.uid : (-1), buffer, offset);
		offset = DataEncoder.Encode((endBuilding != null) ? endBuilding.uid : (-1), buffer, offset);
		offset = DataEncoder.Encode((startFlag != null) ? startFlag.uid : (-1), buffer, offset);
		offset = DataEncoder.Encode((endFlag != null) ? endFlag.uid : (-1), buffer, offset);
		offset = DataEncoder.Encode(baseCost, buffer, offset);
		offset = DataEncoder.Encode(lastCost, buffer, offset);
		offset = DataEncoder.Encode(isTransportBuilding, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out ppStartBuildingUId, buffer, offset);
		offset = DataEncoder.Decode(out ppEndBuildingUId, buffer, offset);
		offset = DataEncoder.Decode(out ppStartFlagUId, buffer, offset);
		offset = DataEncoder.Decode(out ppEndFlagUId, buffer, offset);
		offset = DataEncoder.Decode(out baseCost, buffer, offset);
		offset = DataEncoder.Decode(out lastCost, buffer, offset);
		// isTransportBuilding is present only in data of bundle version 358 or later; for older
		// data OnPostDeserialise sets it from the resolved building.
		if (Game.instance.currentBundleVersion >= 358)
		{
			offset = DataEncoder.Decode(out isTransportBuilding, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}
}
