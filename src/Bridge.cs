/*
 * A bridge entity laid over a list of floor tile layers, with its owner, rotation and a set of
 * supports keyed by support id. A normal bridge is built by OnCreation, which registers it with
 * its owner and each layer. OnTempCreation instead builds a temporary bridge that holds placement
 * data in a temp-occupier component. After loading, OnPostDeserialise re-registers the bridge with
 * its owner and resolves the supports. Saves write state, rotation, support flag and supports in
 * one order, and older bundles skip the later fields.
 */
using System.Collections.Generic;
using UnityEngine;

public class Bridge : Entity
{
	public enum State
	{
		ACTIVE,
		TEMPORARY
	}

	public FloorIntVector2 rotation;

	public EntityTemporaryOccupierData tempOccupierData;

	public bool isSupported;

	public Dictionary<int, BridgeSupport> bridgeSupportDict = new Dictionary<int, BridgeSupport>();

	public BridgeID typeId;

	public State state { get; protected set; }

	/// <summary>
	/// Exposes typeId as a byte for generic entity code. The setter casts the byte back into a
	/// BridgeID.
	/// </summary>
	public override byte byteTypeId
	{
		get
		{
			return (byte)typeId;
		}
		set
		{
			typeId = (BridgeID)value;
		}
	}

	/// <summary>
	/// Order matters here. The owner is set before owner.OnAddBridge, and layers[0] serves as the
	/// main base layer, so the list must not be empty.
	/// </summary>
	public virtual void OnCreation(Player owner, List<FloorTileLayer> layers, FloorIntVector2 rotation, bool isSupported, List<BridgeSupport> supports)
	{
		this.rotation = rotation;
		this.isSupported = isSupported;
		SetBridgeSupports(supports);
		SetOwner(owner);
		owner.OnAddBridge(this);
		SetOccupier(FloorTileLayer.OccupierType.SOFT, layers[0], layers[0].coord, rotation, layers);
		foreach (FloorTileLayer layer in layers)
		{
			layer.AddBridge(this);
		}
		base.OnCreation();
	}

	public void OnTempCreation(bool isSupported, List<FloorTileLayer> layers, FloorIntVector2 rotation)
	{
		// Each bridge type gets its own temporary uid, for example UID_TEMP_BRIDGE minus 3 for
		// type 3. This keeps temporary bridges of different types apart.
		uid = UID_TEMP_BRIDGE - byteTypeId;
		SetState(State.TEMPORARY);
		this.isSupported = isSupported;
		CreateDataComponent(new EntityTemporaryOccupierData());
		// tempOccupierData is filled by AssignDataComponent when the Temp_Occupier component is
		// assigned.
		tempOccupierData.mainBaseLayer = layers[0];
		tempOccupierData.additionalBaseLayers = layers;
		tempOccupierData.rotation = rotation;
		SetOwner(Player.me);
	}

	/// <summary>
	/// Replaces all supports. A null list leaves the dictionary empty, and a duplicate id keeps the
	/// last support with that id.
	/// </summary>
	public void SetBridgeSupports(List<BridgeSupport> supports)
	{
		bridgeSupportDict.Clear();
		if (supports != null)
		{
			foreach (BridgeSupport support in supports)
			{
				bridgeSupportDict[support.id] = support;
			}
		}
	}

	public override void OnPostDeserialise()
	{
		base.OnPostDeserialise();
		foreach (BridgeSupport bridgeSupport in bridgeSupportDict.Values)
		{
			bridgeSupport.OnPostDeserialise();
		}
		// Owner registration is not saved, so it is redone on every load.
		ownerData.owner.OnAddBridge(this);
		SetState(state);
	}

	protected override void OnDestroy()
	{
		HashSet<FloorTileLayer> hashSet = ReusableData.GetLayerHash();
		List<FloorTileLayer> list = ReusableData.GetLayerList();
		// Only supported bridges reset the land layer under each extra base layer. Those land
		// layers are then refreshed so the floor redraws.
		if (isSupported)
		{
			occupierData.additionalBaseLayers.ForEach((FloorTileLayer layer) =>
			{
				FloorTileLayer landLayer = layer.parentTile.GetLandLayer();
				landLayer.ClearAccessibility();
				list.Add(landLayer);
			});
		}
		foreach (FloorTileLayer item in list)
		{
			item.OnChanged(FloorTileLayerRender.RefreshTypes.FLOOR, false);
		}
		ReusableData.Release(hashSet);
		ReusableData.Release(list);
		base.OnDestroy();
	}

	public void SetState(State newState)
	{
		state = newState;
	}

	protected override void AssignDataComponent(EntityDataComponent dataComp)
	{
		base.AssignDataComponent(dataComp);
		if (dataComp.typeId == EntityDataComponent.TypeID.Temp_Occupier)
		{
			tempOccupierData = (EntityTemporaryOccupierData)dataComp;
		}
	}

	public override string ToString()
	{
		return "[Bridge(" + uid + ") state:" + state.ToString() + "]";
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode((byte)state, buffer, offset);
		offset = DataEncoder.EncodeRotation(rotation, buffer, offset);
		offset = DataEncoder.Encode(isSupported, buffer, offset);
		offset = DataEncoder.Encode(bridgeSupportDict, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		byte outVal = 0;
		offset = DataEncoder.Decode(out outVal, buffer, offset);
		state = (State)outVal;
		offset = DataEncoder.DecodeRotation(out rotation, buffer, offset);
		// Bundles before 517 carry no support flag, and bundles before 522 carry no support
		// dictionary. Older saves keep the field defaults: false and an empty dictionary.
		if (Game.instance.currentBundleVersion >= 517)
		{
			offset = DataEncoder.Decode(out isSupported, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 522)
		{
			offset = DataEncoder.Decode(out bridgeSupportDict, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}
}
