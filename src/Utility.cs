/// <summary>
/// Entity base for utilities. It exposes its UtilityID as the byte type id. A temporary instance
/// takes a per-type uid and gets a temporary occupier component, which AssignDataComponent caches
/// in tempOccupierData.
/// </summary>
public class Utility : Entity
{
	public UtilityID typeId;

	public EntityTemporaryOccupierData tempOccupierData;

	public override byte byteTypeId
	{
		get
		{
			return (byte)this.typeId;
		}
		set
		{
			this.typeId = (UtilityID)value;
		}
	}

	public virtual void OnCreation(FloorTileLayer layer, FloorIntVector2 rotation)
	{
		base.OnCreation();
	}

	public void OnTempCreation()
	{
		// Each utility type gets a distinct temporary uid below UID_TEMP_UTILITY. For example,
		// type 3 gets UID_TEMP_UTILITY minus 3.
		this.uid = Entity.UID_TEMP_UTILITY - byteTypeId;
		base.CreateDataComponent(new EntityTemporaryOccupierData());
	}

	protected override void AssignDataComponent(EntityDataComponent dataComp)
	{
		base.AssignDataComponent(dataComp);
		if (dataComp.typeId == EntityDataComponent.TypeID.Temp_Occupier)
		{
			this.tempOccupierData = (EntityTemporaryOccupierData)dataComp;
		}
	}
}
