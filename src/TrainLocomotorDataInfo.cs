/// <summary>
/// Movement settings of a train part's locomotor: top speed, acceleration as a factor of it, and
/// how much of the speed a full load takes away (0 = none).
/// </summary>
public class TrainLocomotorDataInfo : EntityDataComponentInfo
{
	public float maxSpeed = 1f;

	public float accelerationFactor = 1f;

	public float fullLoadSpeedReduction;

	public TrainLocomotorDataInfo()
	{
		typeId = EntityDataComponent.TypeID.Train_Locomotor;
	}

	/// <summary>
	/// Field order must match Deserialise exactly: maxSpeed, accelerationFactor,
	/// fullLoadSpeedReduction, then the base fields.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(maxSpeed, buffer, offset);
		offset = DataEncoder.Encode(accelerationFactor, buffer, offset);
		offset = DataEncoder.Encode(fullLoadSpeedReduction, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out maxSpeed, buffer, offset);
		offset = DataEncoder.Decode(out accelerationFactor, buffer, offset);
		offset = DataEncoder.Decode(out fullLoadSpeedReduction, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
