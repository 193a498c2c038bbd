/*
 * Models a route between two flags as an ordered list of floor tile layers, with index 0 at
 * flag1's end and the last index at flag2's end, which the tile-walking methods rely on. SetFlags
 * builds one RoadConnection in each direction, registers both with the owner and gives both to
 * each flag. Deserialise keeps only UIds and layer refs. OnPostDeserialise must run once every
 * entity exists, so it can resolve them, re-link the flags and collect the flags' existing
 * connections. Recorded travel, blocked-time and reset calls go to every collected connection, so
 * both directions get the same values.
 */
using System.Collections.Generic;
using UnityEngine;

public class LandRoute : Entity
{
	public enum RouteType
	{
		Path,
		Road,
		/// <summary>
		/// _None (255) means the route type is not yet known; OnPostDeserialise infers Path or Road
		/// from typeId when this is still set after loading.
		/// </summary>
		_None = byte.MaxValue
	}

	/// <summary>
	/// Cached copy of layers.Count that drives the connection cost, the midpoint and
	/// GetIndexOfTile; AddLayer, Reset and OnPostDeserialise keep it in step.
	/// </summary>
	public int layerTileCount;

	public RouteType routeType = RouteType._None;

	public List<FloorTileLayer> layers = new List<FloorTileLayer>();

	/// <summary>
	/// The pp fields hold raw values read by Deserialise until OnPostDeserialise resolves them into
	/// objects; -1 in a UId means none.
	/// </summary>
	private List<FloorTileLayerRef> ppLayersRefs = new List<FloorTileLayerRef>();

	private int ppFlag1UId;

	private int ppFlag2UId;

	private int ppUnitUId;

	/// <summary>
	/// The connections that cost updates are forwarded to, filled by AssignTransportConnection or
	/// by OnPostDeserialise from both flags.
	/// </summary>
	private List<RoadConnection> roadConnections = new List<RoadConnection>();

	public LandRouteID typeId;

	public Flag flag1 { get; private set; }

	public Flag flag2 { get; private set; }

	public Unit unit { get; private set; }

	public override byte byteTypeId
	{
		get
		{
			return (byte)typeId;
		}
		set
		{
			typeId = (LandRouteID)value;
		}
	}

	public LandRouteInfo GetInfo()
	{
		return GetInfo<LandRouteInfo>();
	}

	public void OnCreation(Player owner)
	{
		SetOwner(owner);
		owner.OnAddLandRoute(this);
		base.OnCreation();
	}

	public override void OnPostDeserialise()
	{
		base.OnPostDeserialise();
		// Saves older than bundle version 1074 have no stored route type, so it is derived from
		// typeId here; any id outside the six listed leaves it _None.
		if (routeType == RouteType._None)
		{
			if (typeId == LandRouteID.DIRT_PATH || typeId == LandRouteID.STONE_PATH || typeId == LandRouteID.BRICK_PATH)
			{
				routeType = RouteType.Path;
			}
			else if (typeId == LandRouteID.DIRT_ROAD || typeId == LandRouteID.STONE_ROAD || typeId == LandRouteID.BRICK_ROAD)
			{
				routeType = RouteType.Road;
			}
		}
		ownerData.owner.OnAddLandRoute(this, isPostDeserialise: true);
		if (ppFlag1UId > -1)
		{
			flag1 = Game.instance.GetEntityByUId<Flag>(ppFlag1UId);
		}
		if (ppFlag2UId > -1)
		{
			flag2 = Game.instance.GetEntityByUId<Flag>(ppFlag2UId);
		}
		// Flags are re-linked with null connections because the existing connections are fetched
		// from the flags further down.
		flag1?.AddRoad(this, null, null);
		flag2?.AddRoad(this, null, null);
		if (ppUnitUId > -1)
		{
			unit = Game.instance.GetEntityByUId<Unit>(ppUnitUId);
		}
		int i = 0;
		for (int count = ppLayersRefs.Count; i < count; i++)
		{
			FloorTileLayer floorTileLayerByRef = Game.instance.floorData.GetFloorTileLayerByRef(ppLayersRefs[i]);
			layers.Add(floorTileLayerByRef);
		}
		// layerTileCount is restored from the resolved list so cost, midpoint and index lookups
		// match the loaded tiles.
		layerTileCount = layers.Count;
		// Both directions are collected so that recorded costs apply to both connections. A
		// building entrance's one-tile flag route is saved with no flags, so only a route whose
		// saved flags are lost is reported.
		if (flag1 != null && flag2 != null)
		{
			RoadConnection forwardConnection = flag1.GetTransportConnection(flag2) as RoadConnection;
			roadConnections.Add(forwardConnection);
			RoadConnection backwardConnection = flag2.GetTransportConnection(flag1) as RoadConnection;
			roadConnections.Add(backwardConnection);
		}
		else if (ppFlag1UId > -1 || ppFlag2UId > -1)
		{
			Debug.Log("ROAD HAS NO FLAGS! - flag1:" + flag1?.ToString() + ", flag2:" + flag2?.ToString());
		}
	}

	protected override void OnDestroy()
	{
		// Detaches from the owner, both flags and every tile layer before the base teardown;
		// layers are walked from last to first.
		ownerData.owner.OnDestroyLandRoute(this);
		flag1?.RemoveRoad(this);
		flag2?.RemoveRoad(this);
		int layerIndex = layers.Count;
		while (layerIndex-- > 0)
		{
			layers[layerIndex].RemoveRoad(this);
		}
		base.OnDestroy();
	}

	public void Reset()
	{
		typeId = LandRouteID._None;
		layers.Clear();
		layerTileCount = 0;
	}

	public void AddLayer(FloorTileLayer layer)
	{
		layers.Add(layer);
		layerTileCount = layers.Count;
	}

	public void SetFlags(Flag flag1, Flag flag2)
	{
		this.flag1 = flag1;
		this.flag2 = flag2;
		RoadConnection roadConnection = new RoadConnection();
		// Cost is 60 per tile in each direction, so a 5-tile route gives both connections a cost
		// of 300.
		int cost = layerTileCount * 60;
		roadConnection.OnCreation(this, flag1, flag2, cost);
		ownerData.owner.OnCreateTransportConnection(roadConnection);
		RoadConnection roadConnection2 = new RoadConnection();
		int cost2 = layerTileCount * 60;
		roadConnection2.OnCreation(this, flag2, flag1, cost2);
		ownerData.owner.OnCreateTransportConnection(roadConnection2);
		// Each flag receives its outgoing connection first and its incoming one second, so flag1
		// gets (flag1→flag2, flag2→flag1) and flag2 the reverse.
		flag1.AddRoad(this, roadConnection, roadConnection2);
		flag2.AddRoad(this, roadConnection2, roadConnection);
		// Item exports are rechecked only after both connections are attached to both flags.
		ownerData.owner.RecheckAllItemExports();
	}

	public void AssignTransportConnection(Flag flag, RoadConnection transportConnection)
	{
		roadConnections.Add(transportConnection);
	}

	public void SetUnit(Unit unit)
	{
		this.unit = unit;
		unit.SetRoad(this);
		// The boost is recalculated only when this route carries a Building_Proximity_Boost_Target
		// component.
		GetDataComponent<BuildingProximityBoostTargetData>(EntityDataComponent.TypeID.Building_Proximity_Boost_Target)?.RecalculateBoost();
	}

	/// <summary>
	/// Appends the tiles in walking order from startFlag: stored order from flag1, reversed order
	/// from flag2; for any other flag it adds nothing.
	/// </summary>
	public void GetLayers(List<FloorTileLayer> resultLayers, Flag startFlag)
	{
		if (startFlag == flag1)
		{
			foreach (FloorTileLayer layer in layers)
			{
				resultLayers.Add(layer);
			}
		}
		else
		{
			if (startFlag != flag2)
			{
				return;
			}
			int layerIndex = layers.Count;
			while (layerIndex-- > 0)
			{
				resultLayers.Add(layers[layerIndex]);
			}
		}
	}

	/// <summary>
	/// Any flag other than flag1, including one that is not on this route, returns flag1.
	/// </summary>
	public Flag GetOppositeFlag(Flag flag)
	{
		if (flag == flag1)
		{
			return flag2;
		}
		return flag1;
	}

	public FloorTileLayer GetMidPoint()
	{
		// layerTileCount / 2 is already integer division, so 5 tiles and 4 tiles both give index
		// 2; an empty route throws.
		return layers[UnityEngine.Mathf.RoundToInt(layerTileCount / 2)];
	}

	/// <summary>
	/// Linear search over the first layerTileCount entries, returning -1 when the layer is absent.
	/// </summary>
	public int GetIndexOfTile(FloorTileLayer layer)
	{
		for (int i = 0; i < layerTileCount; i++)
		{
			if (layers[i] == layer)
			{
				return i;
			}
		}
		return -1;
	}

	public void GetTilesToFlag(List<FloorTileLayer> layerList, Flag flag, FloorTileLayer layer)
	{
		GetTilesToFlag(layerList, flag, GetIndexOfTile(layer), layer);
	}

	/// <summary>
	/// Appends from tileIndex inclusive to the given flag's end: with 6 tiles and tileIndex 2,
	/// flag1 yields 2,1,0 and flag2 yields 2,3,4,5; any other flag adds nothing.
	/// </summary>
	public void GetTilesToFlag(List<FloorTileLayer> layerList, Flag flag, int tileIndex, FloorTileLayer currentLayer = null)
	{
		if (flag == flag1)
		{
			for (int layerIndex = tileIndex; layerIndex >= 0; layerIndex--)
			{
				layerList.Add(layers[layerIndex]);
			}
		}
		else
		{
			if (!(flag == flag2))
			{
				return;
			}
			for (int i = tileIndex; i < layers.Count; i++)
			{
				layerList.Add(layers[i]);
			}
		}
	}

	public void GetTilesToTile(List<FloorTileLayer> resultLayers, FloorTileLayer pos1, FloorTileLayer pos2)
	{
		GetTilesToTile(resultLayers, GetIndexOfTile(pos1), GetIndexOfTile(pos2));
	}

	/// <summary>
	/// Appends the tiles after curIndex up to and including newIndex: cur 4 and new 1 give 3,2,1;
	/// cur 1 and new 4 give 2,3,4; equal indices add nothing.
	/// </summary>
	public void GetTilesToTile(List<FloorTileLayer> resultLayers, int newIndex, int curIndex)
	{
		if (newIndex < curIndex)
		{
			for (int layerIndex = curIndex - 1; layerIndex >= newIndex; layerIndex--)
			{
				resultLayers.Add(layers[layerIndex]);
			}
		}
		else
		{
			for (int i = curIndex + 1; i <= newIndex; i++)
			{
				resultLayers.Add(layers[i]);
			}
		}
	}

	public void RecordRoadCostToFlag(Flag toFlag, int timeTaken)
	{
		// Every collected connection, in both directions, receives timeTaken whatever toFlag is.
		foreach (RoadConnection roadConnection in roadConnections)
		{
			roadConnection.RecordPathCost(timeTaken);
		}
	}

	public void ResetPathCosts()
	{
		foreach (RoadConnection roadConnection in roadConnections)
		{
			roadConnection.ResetPathCost();
		}
	}

	public void UpdateBlockedTime(int ticksBlocked)
	{
		foreach (RoadConnection roadConnection in roadConnections)
		{
			roadConnection.UpdateBlockedCost(ticksBlocked);
		}
	}

	public override string ToString()
	{
		return string.Format("[LandRoute({0}): flag1={1}, flag2={2}, carrier={3}, tiles={4}]", uid, (flag1 != null) ? flag1.ToString() : "-", (flag2 != null) ? flag2.ToString() : "", (unit != null) ? unit.ToString() : "-", layers.PrintList());
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// Write order must match Deserialise: route type, flag1, flag2 and unit UIds (-1 when
		// null), layer refs, then the base data.
		offset = DataEncoder.Encode(routeType, buffer, offset);
		offset = DataEncoder.Encode(flag1?.uid ?? (-1), buffer, offset);
		offset = DataEncoder.Encode(flag2?.uid ?? (-1), buffer, offset);
		offset = DataEncoder.Encode(unit?.uid ?? (-1), buffer, offset);
		// Layers are saved as refs, and on load floorData turns them back into layer objects.
		List<FloorTileLayerRef> layerRefs = new List<FloorTileLayerRef>();
		int i = 0;
		for (int count = layers.Count; i < count; i++)
		{
			layerRefs.Add(layers[i].GetRef());
		}
		offset = DataEncoder.EncodeList(layerRefs, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// Route type is stored only from bundle version 1074 on; older saves leave the field at
		// _None.
		if (Game.instance.currentBundleVersion >= 1074)
		{
			offset = DataEncoder.Decode(out routeType, buffer, offset);
		}
		offset = DataEncoder.Decode(out ppFlag1UId, buffer, offset);
		offset = DataEncoder.Decode(out ppFlag2UId, buffer, offset);
		offset = DataEncoder.Decode(out ppUnitUId, buffer, offset);
		ppLayersRefs = new List<FloorTileLayerRef>();
		offset = DataEncoder.DecodeList(out ppLayersRefs, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
