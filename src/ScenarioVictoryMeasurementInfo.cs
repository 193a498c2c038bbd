/*
 * Defines the base type for victory measurements and an equality comparer for ScenarioVictoryID
 * values. The comparer uses == and hashes by the enum's integer value, with one shared static
 * instance. The base measurement scores 0, has empty descriptions and serialises nothing.
 * Subclasses set typeId and override what they need.
 */
using System.Collections.Generic;

public class ScenarioVictoryMeasurementIdComparer : IEqualityComparer<ScenarioVictoryID>
{
	public bool Equals(ScenarioVictoryID x, ScenarioVictoryID y)
	{
		return x == y;
	}

	public int GetHashCode(ScenarioVictoryID x)
	{
		return (int)x;
	}

	public static ScenarioVictoryMeasurementIdComparer instance = new ScenarioVictoryMeasurementIdComparer();
}

public class ScenarioVictoryMeasurementInfo : IExtSerialisable
{
	public ScenarioVictoryMeasurementId typeId;
	public byte byteTypeId
	{
		// The byte tag is typeId cast to byte and back, so it only round-trips for ids from 0 to
		// 255.
		get => (byte)typeId;
		set => typeId = (ScenarioVictoryMeasurementId)value;
	}

    // Update

    // Interface

	public virtual int GetScore(Player player)
	{
		return 0;
	}

    // State

    public virtual string GetShortDescription()
    {
        return "";
    }

    // Description

    public virtual string GetDescription()
	{
		return "";
	}

	// Utility

	public override string ToString()
	{
		return GetDescription();
	}

	// Serialise

    public virtual int Serialise(byte[] buffer, int offset)
    {
		return offset;
    }

    public virtual int Deserialise(byte[] buffer, int offset)
    {
        return offset;
    }
}
