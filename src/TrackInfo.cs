/*
 * Defines equality comparers for six track enums, along with TrackInfo, an entity description of a
 * track piece. A track piece carries an end offset, a size offset, an end rotation, a height
 * change, a length and a list of base offsets. Each comparer tests with == and hashes by the
 * enum's integer value, and each exposes one shared static instance for dictionaries or sets.
 * TrackInfo writes its own fields first and then the EntityInfo base data, and reads them back in
 * the same order.
 */
using System.Collections.Generic;

/// <summary>
/// Distinct TrackID values get distinct hash codes, because the hash is the enum's underlying
/// integer.
/// </summary>
public class TrackIDComparer : IEqualityComparer<TrackID>
{
	/// <summary>
	/// The class has no fields, so this one instance can serve every collection that needs the
	/// comparer.
	/// </summary>
	public static TrackIDComparer instance = new TrackIDComparer();

	public bool Equals(TrackID x, TrackID y)
	{
		return x == y;
	}

	public int GetHashCode(TrackID x)
	{
		return (int)x;
	}
}
public class TrackDirectionModeComparer : IEqualityComparer<TrackDirectionMode>
{
	public static TrackDirectionModeComparer instance = new TrackDirectionModeComparer();

	public bool Equals(TrackDirectionMode x, TrackDirectionMode y)
	{
		return x == y;
	}

	public int GetHashCode(TrackDirectionMode x)
	{
		return (int)x;
	}
}
public class TrackElevationModeComparer : IEqualityComparer<TrackElevationMode>
{
	public static TrackElevationModeComparer instance = new TrackElevationModeComparer();

	public bool Equals(TrackElevationMode x, TrackElevationMode y)
	{
		return x == y;
	}

	public int GetHashCode(TrackElevationMode x)
	{
		return (int)x;
	}
}
public class TrackStepModeComparer : IEqualityComparer<TrackStepMode>
{
	public static TrackStepModeComparer instance = new TrackStepModeComparer();

	public bool Equals(TrackStepMode x, TrackStepMode y)
	{
		return x == y;
	}

	public int GetHashCode(TrackStepMode x)
	{
		return (int)x;
	}
}
public class TrackSpecialModeComparer : IEqualityComparer<TrackSpecialMode>
{
	public static TrackSpecialModeComparer instance = new TrackSpecialModeComparer();

	public bool Equals(TrackSpecialMode x, TrackSpecialMode y)
	{
		return x == y;
	}

	public int GetHashCode(TrackSpecialMode x)
	{
		return (int)x;
	}
}
public class TrackLandModeComparer : IEqualityComparer<TrackLandMode>
{
	public static TrackLandModeComparer instance = new TrackLandModeComparer();

	public bool Equals(TrackLandMode x, TrackLandMode y)
	{
		return x == y;
	}

	public int GetHashCode(TrackLandMode x)
	{
		return (int)x;
	}
}

public class TrackInfo : EntityInfo
{
	/// <summary>
	/// Exposes typeId as a byte for the base class. The round trip through byte holds only for
	/// TrackID values from 0 to 255.
	/// </summary>
	public override byte byteTypeId
	{
		get
		{
			return (byte)typeId;
		}
		set
		{
			typeId = (TrackID)value;
		}
	}

	public TrackID typeId;

	public FloorIntVector2 endOffset;

	public FloorIntVector2 sizeOffset;

	public int endRotation;

	public int endHeightChange;

	public float trackLength;

	public List<TrackBaseOffset> baseOffsets = new List<TrackBaseOffset>();

	/// <summary>
	/// Own fields go first and base data last, and Deserialise must read in this exact order.
	/// Returns the offset just past the base data.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.EncodeList(baseOffsets, buffer, offset);
		offset = DataEncoder.EncodeObj(endOffset, buffer, offset);
		offset = DataEncoder.EncodeObj(sizeOffset, buffer, offset);
		offset = DataEncoder.Encode(endRotation, buffer, offset);
		offset = DataEncoder.Encode(endHeightChange, buffer, offset);
		offset = DataEncoder.Encode(trackLength, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	/// <summary>
	/// Mirrors Serialise with no version checks, so every field is read at any bundle version. The
	/// out parameter reassigns baseOffsets rather than appending to it.
	/// </summary>
	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.DecodeList(out baseOffsets, buffer, offset);
		offset = DataEncoder.DecodeObj(out endOffset, buffer, offset);
		offset = DataEncoder.DecodeObj(out sizeOffset, buffer, offset);
		offset = DataEncoder.Decode(out endRotation, buffer, offset);
		offset = DataEncoder.Decode(out endHeightChange, buffer, offset);
		offset = DataEncoder.Decode(out trackLength, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
