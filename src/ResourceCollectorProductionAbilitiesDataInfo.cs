/*
 * Holds a list of abilities, each pairing a natural resource with its requirements, and copies
 * them to and from a byte buffer. Each method returns the offset just past what it wrote or read.
 */
using System.Collections.Generic;
using UnityEngine;

//! [Info][EntityDataComponent] Resource Collector Production Abilities
public class ResourceCollectorProductionAbilitiesDataInfo : EntityDataComponentInfo
{
	public List<ResourceCollectorProductionAbility> abilities;

	public ResourceCollectorProductionAbilitiesDataInfo()
	{
		typeId = EntityDataComponent.TypeID.Building_Resource_Collector_Production_Abilities;
	}

	/// <summary>
	/// The abilities list is written before the base fields, and Deserialise reads them in the same
	/// order. Changing only one of the two would misalign every later offset.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.EncodeList(abilities, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.DecodeList(out abilities, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}

// [Info][EntityDataComponent] Resource Collector Production Ability
public class ResourceCollectorProductionAbility : ISerialisable
{
	public NaturalResourceID naturalResourceTypeId;
	/// <summary>
	/// The list starts empty, so a new ability writes an empty list instead of null; Deserialise
	/// replaces it.
	/// </summary>
	public List<Requirement> requirements = new List<Requirement>();

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(naturalResourceTypeId, buffer, offset);
		offset = DataEncoder.EncodeList(requirements, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out naturalResourceTypeId, buffer, offset);
		offset = DataEncoder.DecodeList(out requirements, buffer, offset);
		return offset;
	}
}
