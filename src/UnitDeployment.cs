/// <summary>
/// Two serialisable records that link units, flags, buildings and source entities by uid. Serialise
/// writes each reference's uid, or -1 when it is null, along with any plain fields. Deserialise
/// reads those ids into private pending fields, and OnPostDeserialise must be called afterwards to
/// look up each id above -1 through the game instance. UnitDeployment reads its last two fields
/// only from bundle version 379 onward.
/// </summary>
public class UnitDeployment : ISerialisable
{
	public Unit unit;
	public Flag flag;
	public Entity sourcingEntity;
	public int buildingUnitUId;

	/// <summary>
	/// The pending ids stay -1 until Deserialise fills them, so OnPostDeserialise leaves a
	/// reference null when nothing was decoded or when -1 was written.
	/// </summary>
	private int ppUnitUId = -1;
	private int ppFlagUId = -1;
	private int ppSourceEntityUId = -1;

	public void OnPostDeserialise()
	{
		if (ppUnitUId > -1)
			unit = Game.instance.GetEntityByUId<Unit>( ppUnitUId );
		if (ppFlagUId > -1)
			flag = Game.instance.GetEntityByUId<Flag>( ppFlagUId );
		if(ppSourceEntityUId > -1)
			sourcingEntity = Game.instance.GetEntityByUId<Entity>( ppSourceEntityUId );
	}

	public override string ToString()
	{
		return $"UnitDeployment unit:{(unit !=null ? unit.ToString() : "")}, flag:{(flag !=null ? flag.ToString() : "")}, sourceEntity:{(sourcingEntity !=null ? sourcingEntity.ToString() : "")}, buildingUnitUId:{buildingUnitUId}";
	}

	public int Serialise( byte[] buffer, int offset )
	{
		offset = DataEncoder.Encode( (this.unit != null ? this.unit.uid : -1), buffer, offset );
		offset = DataEncoder.Encode( (this.flag != null ? this.flag.uid : -1), buffer, offset );
		offset = DataEncoder.Encode( (this.sourcingEntity != null ? this.sourcingEntity.uid : -1), buffer, offset );
		offset = DataEncoder.Encode( this.buildingUnitUId, buffer, offset );
		return offset;
	}

	public int Deserialise( byte[] buffer, int offset )
	{
		offset = DataEncoder.Decode( out this.ppUnitUId, buffer, offset );
		offset = DataEncoder.Decode( out this.ppFlagUId, buffer, offset );

		// Older bundles hold only the unit and flag ids. For them the source entity id stays -1
		// and buildingUnitUId keeps its current value.
		if(Game.instance.currentBundleVersion >= 379)
		{
			offset = DataEncoder.Decode( out this.ppSourceEntityUId, buffer, offset );
			offset = DataEncoder.Decode( out this.buildingUnitUId, buffer, offset );
		}

		return offset;
	}
}

public class UnitDeferredDeployment : ISerialisable
{
	public Building workerBuilding;
	public Flag flag;

	private int ppWorkerBuildingIId = -1;
	private int ppFlagUId = -1;

	public void OnPostDeserialise()
	{
		if(this.ppWorkerBuildingIId > -1)
			this.workerBuilding = Game.instance.GetEntityByUId<Building>( this.ppWorkerBuildingIId );
		if(this.ppFlagUId > -1)
			this.flag = Game.instance.GetEntityByUId<Flag>( this.ppFlagUId );
	}

	public int Serialise( byte[] buffer, int offset )
	{
		offset = DataEncoder.Encode( (this.workerBuilding != null ? this.workerBuilding.uid : -1), buffer, offset );
		offset = DataEncoder.Encode( (this.flag != null ? this.flag.uid : -1), buffer, offset );
		return offset;
	}

	public int Deserialise( byte[] buffer, int offset )
	{
		// This value is a building uid, resolved with the same uid lookup as the flag.
		offset = DataEncoder.Decode( out this.ppWorkerBuildingIId, buffer, offset );
		offset = DataEncoder.Decode( out this.ppFlagUId, buffer, offset );
		return offset;
	}

}
