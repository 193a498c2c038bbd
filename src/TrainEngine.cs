/*
 * Engine car of a train. On creation it spawns a driver unit parented to itself and may rename the
 * train after the driver. The driver is saved by uid and linked again after loading. Arrival is
 * deferred: ReachDestination only sets a flag, and the next CustomUpdate moves the locomotor, then
 * docks the train and clears the flag.
 */
using UnityEngine;
using Newtonsoft.Json;
using I2.Loc;

public class TrainEngine : TrainEntity
{	
	public TrainEngineID typeId;

	public Unit driverUnit {get; protected set;}

	private int ppDriverUnitUId = -1;

	private bool hasReachedTarget = false;

	/// <summary>
	/// Exposes the engine type as a byte by casting the enum in both directions.
	/// </summary>
	public override byte byteTypeId {get{return (byte)this.typeId;}set{this.typeId = (TrainEngineID)value;}}

	#region Ownership

	public override void OnCreation(Train parentTrain, Track initTrack, FloorIntVector2 buildingRotation)
	{
		base.OnCreation(parentTrain, initTrack, buildingRotation);
		
		TrainEngineInfo info = this.GetInfo<TrainEngineInfo>();
		
		// The driver goes on the starting track's main base layer with the engine's owner. That
		// owner is set by SetOwner in the base OnCreation, so the base call must run first.
		this.driverUnit = Game.instance.CreateUnit(info.driverUnitTypeId, initTrack.occupierData.mainBaseLayer, this.ownerData.owner, null, -1);
		this.driverUnit.SetParentEntity(this);

		// The name is built from a localised format with the driver's short name and the current
		// train name, and it is applied only when the player has not set a custom name.
		if(!parentTrain.HasCustomName())
		{
			parentTrain.SetName(ReusableData.FormatString(LocalizationManager.GetTranslation("EntityNameFormat"), this.driverUnit.GetShortName(), parentTrain.GetName()), false);
		}
	}

	public override void OnPostDeserialise()
	{
		base.OnPostDeserialise();
		if(this.ppDriverUnitUId > -1)
		{
			this.driverUnit = Game.instance.GetEntityByUId<Unit>(this.ppDriverUnitUId);
		}
	}
	#endregion

	#region Render

	public override bool CreateRender()
	{
		if(base.CreateRender())
		{
			if(this.driverUnit != null)
			{
				this.driverUnit.CreateRender();
			}
			return true;
		}
		return false;
	}
	#endregion

	#region Update

	public void CustomUpdate(float speed)
	{
		this.trainLocomotorData.CustomUpdate(speed);
		
		if(this.hasReachedTarget)
		{
			this.parentTrain.DockAtStation(null);
			this.hasReachedTarget = false;
		}
	}

	public override void ReachDestination()
	{
		this.hasReachedTarget = true;
	}
	#endregion

	#region Serialisation

	public override int Serialise(byte[] buffer, int offset)
	{
		// Base entity fields come first, then the driver uid, or -1 when there is no driver;
		// Deserialise reads them back in the same order.
		offset = base.Serialise(buffer, offset);

		offset = DataEncoder.Encode(this.driverUnit != null ? this.driverUnit.uid : -1, buffer, offset);
		
		return offset;
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = base.Deserialise(buffer, offset);

		offset = DataEncoder.Decode(out ppDriverUnitUId, buffer, offset);
		
		return offset;
	}
	#endregion
}
