/*
 * Mountain mine placement spec that adds a natural resource id and a linked mine entity to the
 * base spec. Serialise writes both before the base data, but Deserialise reads the entity back
 * only as a uid. OnPostDeserialise then looks the entity up by that uid.
 */
using System;
using I2.Loc;

public class AI2MountainMinePlacementSpec : AI2BuildingPlacementSpec
{
	public NaturalResourceID naturalResourceTypeId;
	/// <summary>
	/// Stays -1 unless decoding sets it, in which case OnPostDeserialise leaves mountainMine unset.
	/// </summary>
	private Int32 ppMountainMineUId = -1;
	public Entity mountainMine;

	public override byte byteTypeId
	{
		// Constant type id; the setter discards writes.
		get { return 1; }
		set { }
	}
	public override void OnPostDeserialise(AI2LogicData logicData)
	{
		base.OnPostDeserialise(logicData);
		if (this.ppMountainMineUId > -1)
		{
			this.mountainMine = Game.instance.GetEntityByUId<Entity>(this.ppMountainMineUId);
		}
	}
	public override String ToString()
	{
		return ReusableData.FormatString("AI2FishingHutPlacementSpec {0}, nat:{1}", this.entranceCoord.ToString(), this.naturalResourceTypeId);
	}
	#region Persistence
	public override Int32 Serialise(Byte[] buffer, Int32 offset)
	{
		offset = DataEncoder.Encode(this.naturalResourceTypeId, buffer, offset);
		offset = DataEncoder.EncodeEntity(this.mountainMine, buffer, offset);
		return base.Serialise(buffer, offset);
	}
	public override Int32 Deserialise(Byte[] buffer, Int32 offset)
	{
		offset = DataEncoder.Decode(out this.naturalResourceTypeId, buffer, offset);
		offset = DataEncoder.DecodeEntity(out this.ppMountainMineUId, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
	#endregion
}
