/*
 * Links two buildings as one transport connection and caches whether each end is a transport
 * building, so route checks need not ask the building again. Loading happens in two phases:
 * Deserialise reads the endpoint UIDs into the pp fields, then OnPostDeserialise resolves them
 * through Game.instance into Building references and refreshes the cached flags. Serialise writes
 * this class's fields before the base class's, and Deserialise must read them back in exactly the
 * same order.
 */
using UnityEngine;

public class BuildingConnection : TransportConnection
{
	public Building startBuilding;

	public Building endBuilding;

	private int baseCost;

	private int lastCost;

	private bool isTransportBuilding;

	private bool isStartTransportBuilding;

	private bool isEndTransportBuilding;

	/// <summary>
	/// Fixed type tag for this connection kind; the setter discards any assigned value, so the tag
	/// stays 4.
	/// </summary>
	public override byte byteTypeId
	{
		get
		{
			return 4;
		}
		set
		{
		}
	}

	/// <summary>
	/// UIDs read by Deserialise and held until OnPostDeserialise resolves them; -1 means no
	/// building was saved, which is what Serialise writes for a null end.
	/// </summary>
	private int ppStartBuildingUId = -1;

	private int ppEndBuildingUId = -1;

	public BuildingConnection()
	{
		type = TransportConnection.Type.BUILDING;
	}

	/// <summary>
	/// Caches each end's transport status once at creation, so both buildings must be non-null
	/// here; baseCost and lastCost both start at the estimate.
	/// </summary>
	public void OnCreation(Building startBuilding, Building endBuilding, int baseEstimateCost)
	{
		base.OnCreation();
		this.startBuilding = startBuilding;
		this.endBuilding = endBuilding;
		baseCost = (lastCost = baseEstimateCost);
		isStartTransportBuilding = startBuilding.IsTransportBuilding();
		isEndTransportBuilding = endBuilding.IsTransportBuilding();
	}

	public override void OnPostDeserialise(bool shouldReport)
	{
		base.OnPostDeserialise(shouldReport);
		if (ppStartBuildingUId > -1)
		{
			startBuilding = Game.instance.GetEntityByUId<Building>(ppStartBuildingUId);
			// Missing buildings are logged only for games created at bundle version 504 or later,
			// and only when the caller asks for reporting; a bug report is queued only when dev
			// tools are off.
			if (Game.instance.creationBundleVersion >= 504 && shouldReport)
			{
				if (startBuilding == null)
				{
					Debug.LogError(ReusableData.FormatString("start building is null for BuildingConnection, UID:{2}, startUID:{0}, endUID:{1}", ppStartBuildingUId, ppEndBuildingUId, uid));
				}
				if (startBuilding == null && !ResourceSingleton<DevTools>.Instance.isOn && startBuilding == null)
				{
					BugReportManager.QueueRegisterBug(null, isManual: false, Game.instance.lastLoadFileName);
				}
			}
			// Refreshing the cached flag from the resolved building also fills it for saves too
			// old to have stored it.
			if (startBuilding != null)
			{
				isStartTransportBuilding = startBuilding.IsTransportBuilding();
			}
		}
		if (ppEndBuildingUId > -1)
		{
			endBuilding = Game.instance.GetEntityByUId<Building>(ppEndBuildingUId);
			if (Game.instance.creationBundleVersion >= 504 && shouldReport)
			{
				if (endBuilding == null)
				{
					Debug.LogError(ReusableData.FormatString("end building is null for BuildingConnection, UID:{2}, endUID:{0}, startUID:{1}", ppEndBuildingUId, ppStartBuildingUId, uid));
				}
				if (endBuilding == null && !ResourceSingleton<DevTools>.Instance.isOn && endBuilding == null)
				{
					BugReportManager.QueueRegisterBug(null, isManual: false, Game.instance.lastLoadFileName);
				}
			}
			if (endBuilding != null)
			{
				isEndTransportBuilding = endBuilding.IsTransportBuilding();
			}
		}
	}

	public override Building GetStartBuilding()
	{
		return startBuilding;
	}

	public override Building GetEndBuilding()
	{
		return endBuilding;
	}

	public override FloorIntVector2 GetStartCoord()
	{
		return startBuilding.occupierData.mainBaseLayer.coord;
	}

	public override FloorIntVector2 GetEndCoord()
	{
		return endBuilding.occupierData.mainBaseLayer.coord;
	}

	/// <summary>
	/// A connection can be chained onward only when its end is a transport building that exists and
	/// is finished; the cached flag is checked first.
	/// </summary>
	public override bool IsValidNextConnection()
	{
		if (!isEndTransportBuilding)
		{
			return false;
		}
		if (endBuilding == null || endBuilding.IsUnderConstruction())
		{
			return false;
		}
		return true;
	}

	public override bool IsValidNextSourcingConnection()
	{
		if (!isStartTransportBuilding)
		{
			return false;
		}
		if (startBuilding == null || startBuilding.IsUnderConstruction())
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Given either endpoint, returns the UID of the opposite building; an entity matching neither
	/// end, or one whose opposite is null, falls back to the base result.
	/// </summary>
	public override int GetOtherUId(Entity entity)
	{
		if (entity == startBuilding && endBuilding != null)
		{
			return endBuilding.uid;
		}
		if (entity == endBuilding && startBuilding != null)
		{
			return startBuilding.uid;
		}
		return base.GetOtherUId(entity);
	}

	/// <summary>
	/// Both ends must exist, the start must allow the item out and the end must allow it in.
	/// </summary>
	public override bool DoesAcceptAtAll(ItemID itemTypeId, TransportRuleDirection ruleDirection)
	{
		if (startBuilding == null || !startBuilding.DoesAcceptOutgoingItemAtAll(itemTypeId))
		{
			return false;
		}
		if (endBuilding == null || !endBuilding.DoesAcceptIncomingItemAtAll(itemTypeId))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Either end banning the item outside storage bans it here; a null end never bans.
	/// </summary>
	public override bool IsBannedExceptForStorage(ItemID itemTypeId, TransportRuleDirection ruleDirection)
	{
		if (startBuilding != null && startBuilding.IsOutgoingBannedExceptForStorage(itemTypeId))
		{
			return true;
		}
		if (endBuilding != null && endBuilding.IsIncomingBannedExceptForStorage(itemTypeId))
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
		return ReusableData.FormatString("[BUILDING CON][{0}] Start: {1}, End:{2}, isTr:{3}, cost:{4}", uid, (startBuilding != null) ? startBuilding.ToString() : "[null]", (endBuilding != null) ? endBuilding.ToString() : "[null]", isTransportBuilding, baseCost);
	}

	/// <summary>
	/// Null ends are written as -1 so that loading treats them as absent.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode((startBuilding != null) ? startBuilding.uid : (-1), buffer, offset);
		offset = DataEncoder.Encode((endBuilding != null) ? endBuilding.uid : (-1), buffer, offset);
		offset = DataEncoder.Encode(baseCost, buffer, offset);
		offset = DataEncoder.Encode(lastCost, buffer, offset);
		offset = DataEncoder.Encode(isTransportBuilding, buffer, offset);
		offset = DataEncoder.Encode(isStartTransportBuilding, buffer, offset);
		offset = DataEncoder.Encode(isEndTransportBuilding, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out ppStartBuildingUId, buffer, offset);
		offset = DataEncoder.Decode(out ppEndBuildingUId, buffer, offset);
		offset = DataEncoder.Decode(out baseCost, buffer, offset);
		offset = DataEncoder.Decode(out lastCost, buffer, offset);
		offset = DataEncoder.Decode(out isTransportBuilding, buffer, offset);
		// The two per-end flags are read only from data of bundle version 684 or later; for older
		// data they stay unchanged until OnPostDeserialise derives them from the resolved
		// buildings.
		if (Game.instance.currentBundleVersion >= 684)
		{
			offset = DataEncoder.Decode(out isStartTransportBuilding, buffer, offset);
			offset = DataEncoder.Decode(out isEndTransportBuilding, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}
}
