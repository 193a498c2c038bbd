using UnityEngine;

/// <summary>
/// A position in the simulation's space: x and z in world units (one per tile), y in height
/// units (tenths of a world unit, as layer heights are).
/// </summary>
public struct FloorVector3 : ISerialisable
{
	public float x;

	public float y;

	public float z;

	public static FloorVector3 ZERO = new FloorVector3(0f, 0f, 0f);

	public FloorVector3(float x, float y, float z)
	{
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public float magnitude
	{
		get
		{
			return Mathf.Sqrt(x * x + y * y + z * z);
		}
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
			z /= length;
		}
	}

	/// <summary>
	/// The Unity position: height units become world units (times 0.1).
	/// </summary>
	public Vector3 ToVector3()
	{
		return new Vector3(x, y * 0.1f, z);
	}

	public Vector3 ToWorldVector3()
	{
		return new Vector3(x, y * 0.1f, z);
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(x, buffer, offset);
		offset = DataEncoder.Encode(y, buffer, offset);
		offset = DataEncoder.Encode(z, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out x, buffer, offset);
		offset = DataEncoder.Decode(out y, buffer, offset);
		offset = DataEncoder.Decode(out z, buffer, offset);
		return offset;
	}

	public static FloorVector3 operator +(FloorVector3 a, FloorVector3 b)
	{
		return new FloorVector3(a.x + b.x, a.y + b.y, a.z + b.z);
	}

	public static FloorVector3 operator -(FloorVector3 a, FloorVector3 b)
	{
		return new FloorVector3(a.x - b.x, a.y - b.y, a.z - b.z);
	}

	public static FloorVector3 operator *(FloorVector3 a, float m)
	{
		return new FloorVector3(a.x * m, a.y * m, a.z * m);
	}

	public override string ToString()
	{
		return "(" + x + ", " + y + ", " + z + ")";
	}
}
