/*
 * Water content entity placed on a floor tile layer, holding an amount, a group id and an optional
 * fish provider component. OnCreation first registers the occupier, then builds one data component
 * per entry in the type's info. It then marks the tile for an owner render refresh and finally
 * runs the base creation. Serialisation writes the entity's own fields ahead of the base entity
 * data, and Deserialise reads them back in the same order before the base.
 */
using System.Collections.Generic;

public class WaterContent : Entity
{
	public WaterContentID typeId;

	public float amount;

	public WaterContentFishProviderData fishProviderData;

	/// <summary>
	/// Starts at -1 and keeps that value until SetGroup runs or a saved value is read.
	/// </summary>
	public int groupId = -1;

	public override byte byteTypeId
	{
		get
		{
			return (byte)this.typeId;
		}
		set
		{
			this.typeId = (WaterContentID)value;
		}
	}

	public void OnCreation(FloorTileLayer layer, List<FloorTileLayer> additionalBaseLayers, FloorIntVector2 rotation)
	{
		// Environment occupancy of the main layer plus any additional base layers. This runs first
		// so that occupierData exists before components and rendering use it.
		this.SetOccupier(FloorTileLayer.OccupierType.ENVIRONMENT, layer, layer.coord, rotation, additionalBaseLayers, null);
		List<EntityDataComponent> list = new List<EntityDataComponent>();
		List<EntityDataComponentInfo> componentInfos = base.GetInfo<WaterContentInfo>().componentInfos;
		// Creates each component from its info's typeId through the serialise factory, in info
		// order.
		for (int i = 0; i < componentInfos.Count; i++)
		{
			EntityDataComponent item = SerialiseFactory.Create<EntityDataComponent>((byte)componentInfos[i].typeId);
			list.Add(item);
		}
		base.CreateDataComponents(list);
		GameRender.instance.floorRender.SetFloorTileLayerChanged(layer, FloorTileLayerRender.RefreshTypes.OWNER);
		base.OnCreation();
	}

	public void SetGroup(int groupId)
	{
		this.groupId = groupId;
	}

	protected override void AssignDataComponent(EntityDataComponent dataComp)
	{
		base.AssignDataComponent(dataComp);
		// Caches the fish provider component when it is assigned, so it can be reached without a
		// lookup.
		if (dataComp.typeId == EntityDataComponent.TypeID.WaterContent_Fish_Provider)
		{
			this.fishProviderData = (WaterContentFishProviderData)dataComp;
		}
	}

	public override string ToString()
	{
		// Reads occupierData.mainBaseLayer, so the occupier must already be set.
		return ReusableData.FormatString<int, FloorIntVector2, WaterContentID, float>("[WaterContent({0}){1}: {2}, amount:{3}]", this.uid, this.occupierData.mainBaseLayer.coord, this.typeId, this.amount);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(this.amount, buffer, offset);
		offset = DataEncoder.Encode(this.groupId, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.amount, buffer, offset);
		// groupId is read only when the current bundle version is at least 1451. Otherwise it
		// keeps its present value, which is -1 on a new instance.
		if (Game.instance.currentBundleVersion >= 1451)
		{
			offset = DataEncoder.Decode(out this.groupId, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}
}
