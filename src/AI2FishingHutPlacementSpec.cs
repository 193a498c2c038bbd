/*
 * Fishing hut placement spec that adds no data to the base spec: it reports type id 0, prints its
 * entrance coordinate and serialises only base data.
 */
using System;
using I2.Loc;

public class AI2FishingHutPlacementSpec : AI2BuildingPlacementSpec
{
	public override byte byteTypeId
	{
		get { return 0; }
		set { }
	}
	public override String ToString()
	{
		return ReusableData.FormatString("AI2FishingHutPlacementSpec {0}", this.entranceCoord.ToString());
	}
	#region Persistence
	public override Int32 Serialise(Byte[] buffer, Int32 offset)
	{
		return base.Serialise(buffer, offset);
	}
	public override Int32 Deserialise(Byte[] buffer, Int32 offset)
	{
		return base.Deserialise(buffer, offset);
	}
	#endregion
}
