using UnityEngine;

/// <summary>
/// A position or offset on the floor plane: x runs west to east, y south to north. Tile
/// positions use one unit per tile; locomotor positions (pos2) use WORLD_SCALE units per tile so
/// that small steps stay exact.
/// </summary>
public struct FloorVector2 : ISerialisable
{
	/// <summary>
	/// Locomotor units per tile.
	/// </summary>
	public const float WORLD_SCALE = 10000f;

	public float x;

	public float y;

	public static FloorVector2 ZERO = new FloorVector2(0f, 0f);

	public FloorVector2(float x, float y)
	{
		this.x = x;
		this.y = y;
	}

	public float magnitude
	{
		get
		{
			return Mathf.Sqrt(x * x + y * y);
		}
	}

	public void Clear()
	{
		x = 0f;
		y = 0f;
	}

	/// <summary>
	/// Mirrors across the north-south axis, as FloorIntVector2.Flip does.
	/// </summary>
	public void Flip()
	{
		x = -x;
	}

	public void Rotate(int rotationInt)
	{
		this = Rotate(this, rotationInt);
	}

	public void Rotate(FloorIntVector2 rotation)
	{
		this = Rotate(this, rotation.ToRotationInt());
	}

	/// <summary>
	/// Rotates an offset from the tile centre (sub positions are centred on the tile) by the
	/// facing.
	/// </summary>
	public void RotateAroundCentre(FloorIntVector2 rotation)
	{
		this = Rotate(this, rotation.ToRotationInt());
	}

	/// <summary>
	/// Quarter turns clockwise, as FloorIntVector2.Rotate.
	/// </summary>
	public static FloorVector2 Rotate(FloorVector2 v, int rotationInt)
	{
		switch (rotationInt & 3)
		{
		case 1:
			return new FloorVector2(v.y, -v.x);
		case 2:
			return new FloorVector2(-v.x, -v.y);
		case 3:
			return new FloorVector2(-v.y, v.x);
		default:
			return v;
		}
	}

	public static FloorVector2 Rotate(FloorVector2 v, FloorIntVector2 rotation)
	{
		return Rotate(v, rotation.ToRotationInt());
	}

	/// <summary>
	/// Scales to length 1; a zero vector stays zero.
	/// </summary>
	public void Normalise()
	{
		float length = magnitude;
		if (length > 0f)
		{
			x /= length;
			y /= length;
		}
	}

	/// <summary>
	/// Turns a movement delta into a direction one tile (WORLD_SCALE locomotor units) long, so that
	/// scaled by a speed in tiles per tick (e.g. 0.05) it gives the step in locomotor units.
	/// </summary>
	public void NormaliseMovement()
	{
		Normalise();
		x *= WORLD_SCALE;
		y *= WORLD_SCALE;
	}

	public FloorVector3 ToFloorVector3()
	{
		return new FloorVector3(x, 0f, y);
	}

	/// <summary>
	/// A locomotor position (WORLD_SCALE per tile) in world units at height 0.
	/// </summary>
	public FloorVector3 ToWorldFloorVector3FromLocoPos()
	{
		return new FloorVector3(x / WORLD_SCALE, 0f, y / WORLD_SCALE);
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(x, buffer, offset);
		offset = DataEncoder.Encode(y, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out x, buffer, offset);
		offset = DataEncoder.Decode(out y, buffer, offset);
		return offset;
	}

	public static FloorVector2 operator +(FloorVector2 a, FloorVector2 b)
	{
		return new FloorVector2(a.x + b.x, a.y + b.y);
	}

	public static FloorVector2 operator -(FloorVector2 a, FloorVector2 b)
	{
		return new FloorVector2(a.x - b.x, a.y - b.y);
	}

	public static FloorVector2 operator *(FloorVector2 a, float m)
	{
		return new FloorVector2(a.x * m, a.y * m);
	}

	public static FloorVector2 operator *(float m, FloorVector2 a)
	{
		return new FloorVector2(a.x * m, a.y * m);
	}

	public override string ToString()
	{
		return "(" + x + ", " + y + ")";
	}
}
