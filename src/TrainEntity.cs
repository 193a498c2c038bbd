/*
 * Base for cars that belong to a train. Creation links the car to its train, takes the train's
 * owner, builds storage and a locomotor on the starting track, and registers the car on that
 * track. Loading restores the train by uid, and OnPostDeserialise2 then lets the locomotor finish
 * its own linking. The train drives each car's update.
 */
using UnityEngine;
using Newtonsoft.Json;
using I2.Loc;

public class TrainEntity : Entity
{
	private int ppParentTrainUId;

	public Train parentTrain {get; protected set;}

	public TrainLocomotorData trainLocomotorData;

	#region Ownership

	public virtual void OnCreation(Train parentTrain, Track initTrack, FloorIntVector2 buildingRotation)
	{
		this.parentTrain = parentTrain;
		this.SetOwner(parentTrain.ownerData.owner);
		
		CreateStorage();
		this.CreateTrainLocomotor(initTrack, buildingRotation);
		initTrack.AddOccupyingTrainEntity(this);
		
		base.OnCreation();
	}

	public override void OnPostDeserialise()
	{
		base.OnPostDeserialise();
		this.parentTrain = Game.instance.GetEntityByUId<Train>(this.ppParentTrainUId);
	}

	public void OnPostDeserialise2()
	{
		this.trainLocomotorData.OnPostDeserialise2();
	}

	private void CreateTrainLocomotor(Track track, FloorIntVector2 buildingRotation)
	{
		TrainLocomotorData data = new TrainLocomotorData();
		this.CreateDataComponent(data);
		
		// The building rotation is turned by 3 steps and compared with the track rotation: a match
		// starts the locomotor facing SOUTH, otherwise NORTH.
		FloorIntVector2 o = FloorIntVector2.Rotate(buildingRotation, 3);
		data.OnCustomCreation(track, o == track.occupierData.rotation ? FloorIntVector2.SOUTH : FloorIntVector2.NORTH);
	}
	#endregion

	#region Data

	protected override void AssignDataComponent(EntityDataComponent dataComp)
	{
		base.AssignDataComponent(dataComp);
		// Keeps the locomotor component in a field, found by its type id, so that update calls can
		// reach it directly.
		if(dataComp.typeId == EntityDataComponent.TypeID.Train_Locomotor)
		{
			this.trainLocomotorData = (TrainLocomotorData)dataComp;
		}
	}
	#endregion

	#region Update

	public override void CustomUpdate()
	{
		// Done by train only
	}
	#endregion

	#region Serialisation

	public override int Serialise(byte[] buffer, int offset)
	{
		// The parent train uid is written before the base entity data, which is the reverse of
		// TrainEngine's own field order, so Deserialise reads it first as well.
		offset = DataEncoder.Encode(this.parentTrain != null ? this.parentTrain.uid : -1, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.ppParentTrainUId, buffer, offset);

		return base.Deserialise(buffer, offset);
	}
	#endregion
}
