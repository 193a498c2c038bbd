/// <summary>
/// Boat locomotor component data: max speed and acceleration factor, both defaulting to 1, are
/// written and read in that order ahead of the base component fields.
/// </summary>
public class BoatLocomotorDataInfo : EntityDataComponentInfo
{
	public float maxSpeed = 1f;

	public float accelerationFactor = 1f;

	public BoatLocomotorDataInfo()
	{
		// Tags every instance as a Boat_Locomotor component.
		typeId = EntityDataComponent.TypeID.Boat_Locomotor;
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(maxSpeed, buffer, offset);
		offset = DataEncoder.Encode(accelerationFactor, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out maxSpeed, buffer, offset);
		offset = DataEncoder.Decode(out accelerationFactor, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
