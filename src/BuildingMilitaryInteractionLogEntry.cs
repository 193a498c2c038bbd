/*
 * Records one military event involving a building: an attack made, an attack received or a repair,
 * with the projectile type, tick and damage. The other building is kept only as a uid and looked
 * up on demand. Serialise writes the five values in a fixed order that Deserialise reads back in
 * the same order.
 */
using System;

public class BuildingMilitaryInteractionLogEntry : ISerialisable
{
	public void OnCreation(BuildingMilitaryInteractionLogEntry.Type type, ProjectileID projectileTypeId, Building building, int tick, int damage)
	{
		this.type = type;
		this.projectileTypeId = projectileTypeId;
		this.otherBuildingUId = building.uid;
		this.tick = tick;
		this.damage = damage;
	}

	public Building GetBuilding()
	{
		// Looked up by uid on every call, so the entry holds no reference to the building itself.
		return Game.instance.GetEntityByUId<Building>(this.otherBuildingUId);
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(this.type, buffer, offset);
		offset = DataEncoder.Encode(this.projectileTypeId, buffer, offset);
		offset = DataEncoder.Encode(this.otherBuildingUId, buffer, offset);
		offset = DataEncoder.Encode(this.tick, buffer, offset);
		offset = DataEncoder.Encode(this.damage, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.type, buffer, offset);
		offset = DataEncoder.Decode(out this.projectileTypeId, buffer, offset);
		offset = DataEncoder.Decode(out this.otherBuildingUId, buffer, offset);
		offset = DataEncoder.Decode(out this.tick, buffer, offset);
		offset = DataEncoder.Decode(out this.damage, buffer, offset);
		return offset;
	}

	public BuildingMilitaryInteractionLogEntry.Type type;

	public ProjectileID projectileTypeId;

	/// <summary>
	/// Stays -1 until OnCreation copies the building's uid; it is saved and loaded as a plain int.
	/// </summary>
	private int otherBuildingUId = -1;

	public int tick;

	public int damage;

	public enum Type
	{
		ATTACK,
		ATTACKED,
		REPAIRED
	}
}
