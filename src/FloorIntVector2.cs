using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A tile coordinate or a tile step on the floor grid. x runs west to east and y runs south to
/// north, one unit per tile. Rotations are quarter turns clockwise seen from above, counted from
/// SOUTH (0) through WEST (1), NORTH (2) and EAST (3): offsets in infos are authored with the
/// entrance to the south (y -1), and a building's entrance lies one step along its rotation from
/// its main tile. It is a value type: copies can be rotated
/// or flipped in place without touching the original.
/// Corner indices of a tile: 0 north-west, 1 north-east, 2 south-west, 3 south-east.
/// </summary>
public struct FloorIntVector2 : ISerialisable
{
	public int x;

	public int y;

	public static FloorIntVector2 NORTH = new FloorIntVector2(0, 1);

	public static FloorIntVector2 EAST = new FloorIntVector2(1, 0);

	public static FloorIntVector2 SOUTH = new FloorIntVector2(0, -1);

	public static FloorIntVector2 WEST = new FloorIntVector2(-1, 0);

	public static FloorIntVector2 NORTH_EAST = new FloorIntVector2(1, 1);

	public static FloorIntVector2 NORTH_WEST = new FloorIntVector2(-1, 1);

	public static FloorIntVector2 SOUTH_EAST = new FloorIntVector2(1, -1);

	public static FloorIntVector2 SOUTH_WEST = new FloorIntVector2(-1, -1);

	public static FloorIntVector2 ZERO = new FloorIntVector2(0, 0);

	public static FloorIntVector2 INVALID = new FloorIntVector2(int.MinValue, int.MinValue);

	/// <summary>
	/// The facing of rotation int 0; offsets in infos are authored for this facing.
	/// </summary>
	public static FloorIntVector2 DEFAULT_ROTATION = SOUTH;

	/// <summary>
	/// The four sides, clockwise from north (rotation int 2).
	/// </summary>
	public static FloorIntVector2[] directions = new FloorIntVector2[4] { NORTH, EAST, SOUTH, WEST };

	/// <summary>
	/// The four sides followed by the four diagonals.
	/// </summary>
	public static FloorIntVector2[] allDirections = new FloorIntVector2[8] { NORTH, EAST, SOUTH, WEST, NORTH_EAST, SOUTH_EAST, SOUTH_WEST, NORTH_WEST };

	private static List<FloorIntVector2> directionList = new List<FloorIntVector2>(directions);

	private static List<FloorIntVector2> allDirectionList = new List<FloorIntVector2>(allDirections);

	/// <summary>
	/// Diagonals in corner index order, so entry i leads to the tile that touches corner i.
	/// </summary>
	private static List<FloorIntVector2> cornerDirectionList = new List<FloorIntVector2> { NORTH_WEST, NORTH_EAST, SOUTH_WEST, SOUTH_EAST };

	/// <summary>
	/// The two corners of each side, in clockwise order around the tile, indexed by rotation int.
	/// </summary>
	private static int[][] sideCorners = new int[4][]
	{
		new int[2] { 3, 2 },
		new int[2] { 2, 0 },
		new int[2] { 0, 1 },
		new int[2] { 1, 3 }
	};

	/// <summary>
	/// Corners in clockwise order; used to advance a corner index by quarter turns.
	/// </summary>
	private static int[] clockwiseCorners = new int[4] { 0, 1, 3, 2 };

	private static int[] cornerClockwisePosition = new int[4] { 0, 1, 3, 2 };

	private static FloorIntVector2[][] cornerNeighbourDirections = new FloorIntVector2[4][]
	{
		new FloorIntVector2[3] { NORTH, WEST, NORTH_WEST },
		new FloorIntVector2[3] { NORTH, EAST, NORTH_EAST },
		new FloorIntVector2[3] { SOUTH, WEST, SOUTH_WEST },
		new FloorIntVector2[3] { SOUTH, EAST, SOUTH_EAST }
	};

	public enum DirectionType
	{
		FORWARD = 0,
		RIGHT = 1,
		BACK = 2,
		LEFT = 3
	}

	public FloorIntVector2(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	/// <summary>
	/// A single int for hashing and ordering; unique while both values stay within ±32767.
	/// </summary>
	public int uid
	{
		get
		{
			return (x << 16) ^ (y & 0xFFFF);
		}
	}

	public bool Is(int x, int y)
	{
		return this.x == x && this.y == y;
	}

	public FloorIntVector2 Add(FloorIntVector2 other)
	{
		return new FloorIntVector2(x + other.x, y + other.y);
	}

	public void Clear()
	{
		x = 0;
		y = 0;
	}

	/// <summary>
	/// Turns this vector in place by rotationInt quarter turns clockwise.
	/// </summary>
	public void Rotate(int rotationInt)
	{
		this = Rotate(this, rotationInt);
	}

	public void Rotate(FloorIntVector2 rotation)
	{
		this = Rotate(this, rotation.ToRotationInt());
	}

	/// <summary>
	/// Mirrors this vector in place across the north-south axis (the facing of rotation 0).
	/// </summary>
	public void Flip()
	{
		x = -x;
	}

	/// <summary>
	/// Sets this to the step direction of a movement: each component becomes -1, 0 or 1.
	/// </summary>
	public void NormaliseFrom(FloorVector2 movement)
	{
		x = (movement.x > 0f) ? 1 : ((movement.x < 0f) ? (-1) : 0);
		y = (movement.y > 0f) ? 1 : ((movement.y < 0f) ? (-1) : 0);
	}

	public static FloorIntVector2 Rotate(FloorIntVector2 v, int rotationInt)
	{
		switch (rotationInt & 3)
		{
		case 1:
			return new FloorIntVector2(v.y, -v.x);
		case 2:
			return new FloorIntVector2(-v.x, -v.y);
		case 3:
			return new FloorIntVector2(-v.y, v.x);
		default:
			return v;
		}
	}

	public static FloorIntVector2 Rotate(FloorIntVector2 v, FloorIntVector2 rotation)
	{
		return Rotate(v, rotation.ToRotationInt());
	}

	/// <summary>
	/// Undoes Rotate(v, rotationInt).
	/// </summary>
	public static FloorIntVector2 RotateReverse(FloorIntVector2 v, int rotationInt)
	{
		return Rotate(v, 4 - (rotationInt & 3));
	}

	public static FloorIntVector2 Reverse(FloorIntVector2 v)
	{
		return new FloorIntVector2(-v.x, -v.y);
	}

	public static FloorIntVector2 Flip(FloorIntVector2 v)
	{
		return new FloorIntVector2(-v.x, v.y);
	}

	/// <summary>
	/// Each component clamped to -1, 0 or 1.
	/// </summary>
	public static FloorIntVector2 Normalise(FloorIntVector2 v)
	{
		return new FloorIntVector2(System.Math.Sign(v.x), System.Math.Sign(v.y));
	}

	/// <summary>
	/// 0 for south, 1 west, 2 north, 3 east. A vector that is not a side direction takes the side
	/// of its larger component (north or south when both are equal).
	/// </summary>
	public int ToRotationInt()
	{
		if (Mathf.Abs(x) > Mathf.Abs(y))
		{
			return (x > 0) ? 3 : 1;
		}
		return (y >= 0) ? 2 : 0;
	}

	/// <summary>
	/// The rotation counted the other way round from north: 0 north, 1 west, 2 south, 3 east. For
	/// a facing f, Reverse(f).ToAltRotationInt() is the quarter turn that undoes f.
	/// </summary>
	public int ToAltRotationInt()
	{
		return (6 - ToRotationInt()) & 3;
	}

	public float ConvertToDegrees()
	{
		return ToRotationInt() * 90;
	}

	public float ToRotation()
	{
		return ConvertToDegrees();
	}

	public static FloorIntVector2 CreateFromRotationInt(int rotationInt)
	{
		return directions[(rotationInt + 2) & 3];
	}

	public static int GetOppositeRotationInt(int rotationInt)
	{
		return (4 - (rotationInt & 3)) & 3;
	}

	public static int ReverseRotationInt(int rotationInt)
	{
		return (4 - (rotationInt & 3)) & 3;
	}

	/// <summary>
	/// The quarter turns clockwise from a to b, 0 to 3.
	/// </summary>
	public static int GetRotationDifference(FloorIntVector2 a, FloorIntVector2 b)
	{
		return (b.ToRotationInt() - a.ToRotationInt() + 4) & 3;
	}

	/// <summary>
	/// The unsigned angle between two directions in whole degrees, 0 to 180.
	/// </summary>
	public static int GetAngleBetweenDirections(FloorIntVector2 a, FloorIntVector2 b)
	{
		float angle = Vector2.Angle(new Vector2(a.x, a.y), new Vector2(b.x, b.y));
		return Mathf.RoundToInt(angle);
	}

	public static FloorIntVector2 GetDirection(int index)
	{
		return directions[index & 3];
	}

	public static List<FloorIntVector2> GetDirections()
	{
		return directionList;
	}

	public static List<FloorIntVector2> GetAllDirections()
	{
		return allDirectionList;
	}

	public static List<FloorIntVector2> GetCornerDirections()
	{
		return cornerDirectionList;
	}

	public static bool IsAdjacent(FloorIntVector2 a, FloorIntVector2 b)
	{
		return Mathf.Abs(a.x - b.x) + Mathf.Abs(a.y - b.y) == 1;
	}

	public static float Distance(FloorIntVector2 a, FloorIntVector2 b)
	{
		float dx = a.x - b.x;
		float dy = a.y - b.y;
		return Mathf.Sqrt(dx * dx + dy * dy);
	}

	/// <summary>
	/// Manhattan distance.
	/// </summary>
	public static int VeryCheapDistance(FloorIntVector2 a, FloorIntVector2 b)
	{
		return Mathf.Abs(a.x - b.x) + Mathf.Abs(a.y - b.y);
	}

	/// <summary>
	/// Chebyshev distance: the larger of the two axis distances.
	/// </summary>
	public static int CheapIntDistance(FloorIntVector2 a, FloorIntVector2 b)
	{
		return Mathf.Max(Mathf.Abs(a.x - b.x), Mathf.Abs(a.y - b.y));
	}

	/// <summary>
	/// True when b lies within distance of a (a circle, compared in squares, no root taken).
	/// </summary>
	public static bool CheapDistanceCheck(FloorIntVector2 a, FloorIntVector2 b, float distance)
	{
		float dx = a.x - b.x;
		float dy = a.y - b.y;
		return dx * dx + dy * dy <= distance * distance;
	}

	/// <summary>
	/// Moves a corner index on by rotationInt quarter turns clockwise.
	/// </summary>
	public static int AdvanceCornerIndex(int cornerIndex, int rotationInt)
	{
		return clockwiseCorners[(cornerClockwisePosition[cornerIndex & 3] + rotationInt) & 3];
	}

	/// <summary>
	/// The two corners on the side of the tile that faces direction, in clockwise order. The
	/// tile on that side has the same two points in GetEntranceCornerIndicesFromDirection of the
	/// reverse direction, in the opposite order.
	/// </summary>
	public static int[] GetEntranceCornerIndicesFromDirection(FloorIntVector2 direction)
	{
		return sideCorners[direction.ToRotationInt()];
	}

	/// <summary>
	/// The two corners of a tile entered while travelling in rotation, that is the side facing
	/// back against it.
	/// </summary>
	public static int[] GetEntranceCornerIndicesFromRotation(FloorIntVector2 rotation)
	{
		return sideCorners[(rotation.ToRotationInt() + 2) & 3];
	}

	/// <summary>
	/// The index the same corner point has in the neighbouring tile in direction.
	/// </summary>
	public static int GetNeighbouringCornerIndexByDirection(int cornerIndex, FloorIntVector2 direction)
	{
		int result = cornerIndex;
		if (direction.x != 0)
		{
			result ^= 1;
		}
		if (direction.y != 0)
		{
			result ^= 2;
		}
		return result;
	}

	/// <summary>
	/// The directions of the three tiles that share the corner.
	/// </summary>
	public static FloorIntVector2[] GetNeighbourDirectionFromCorner(int cornerIndex)
	{
		return cornerNeighbourDirections[cornerIndex & 3];
	}

	/// <summary>
	/// Corner values (four, by corner index) authored for rotation 0, moved to their corners for
	/// the given rotation.
	/// </summary>
	public static int[] RotateCorners(int[] corners, FloorIntVector2 rotation)
	{
		if (corners == null)
		{
			return null;
		}
		int rotationInt = rotation.ToRotationInt();
		int[] result = new int[4];
		for (int i = 0; i < 4; i++)
		{
			result[AdvanceCornerIndex(i, rotationInt)] = corners[i];
		}
		return result;
	}

	/// <summary>
	/// Corner values mirrored across the north-south axis, as Flip does to offsets.
	/// </summary>
	public static int[] FlipCorners(int[] corners)
	{
		if (corners == null)
		{
			return null;
		}
		return new int[4] { corners[1], corners[0], corners[3], corners[2] };
	}

	/// <summary>
	/// Position on a tile's border by edge id: 16 steps of a quarter side, clockwise from the
	/// north-west corner (0), through north-east (4), south-east (8) and south-west (12).
	/// </summary>
	public static Vector2 GetOffsetByEdgeId(int edgeId)
	{
		edgeId &= 15;
		float t = (edgeId & 3) * 0.25f;
		switch (edgeId >> 2)
		{
		case 0:
			return new Vector2(t, 1f);
		case 1:
			return new Vector2(1f, 1f - t);
		case 2:
			return new Vector2(1f - t, 0f);
		default:
			return new Vector2(0f, t);
		}
	}

	/// <summary>
	/// Adds the corners on the side (or, for a diagonal, the one corner) facing this direction.
	/// </summary>
	public void GetCornersFromDirection(List<int> corners)
	{
		if (x != 0 && y != 0)
		{
			corners.Add(((x > 0) ? 1 : 0) + ((y < 0) ? 2 : 0));
			return;
		}
		if (x == 0 && y == 0)
		{
			return;
		}
		int[] side = sideCorners[ToRotationInt()];
		corners.Add(side[0]);
		corners.Add(side[1]);
	}

	/// <summary>
	/// Adds the corners of the neighbouring tile in this direction that touch this tile.
	/// </summary>
	public void GetNeighbourCornersFromDirection(List<int> corners)
	{
		Reverse(this).GetCornersFromDirection(corners);
	}

	public void GetCornersFromDirectionOrdered(List<int> corners)
	{
		GetCornersFromDirection(corners);
	}

	/// <summary>
	/// The side's corners in anticlockwise order, so that entry i meets entry i of the facing
	/// tile's GetCornersFromDirectionOrdered.
	/// </summary>
	public void GetCornersFromDirectionOrderedReversed(List<int> corners)
	{
		int start = corners.Count;
		GetCornersFromDirection(corners);
		corners.Reverse(start, corners.Count - start);
	}

	public FloorVector2 ToFloorVector2()
	{
		return new FloorVector2(x, y);
	}

	/// <summary>
	/// The centre of this tile in locomotor units (FloorVector2.WORLD_SCALE per tile).
	/// </summary>
	public FloorVector2 ToWorldFloorVector2()
	{
		return new FloorVector2((x + 0.5f) * FloorVector2.WORLD_SCALE, (y + 0.5f) * FloorVector2.WORLD_SCALE);
	}

	public FloorVector3 ToWorldFloorVector3FromCoord()
	{
		return new FloorVector3(x + 0.5f, 0f, y + 0.5f);
	}

	/// <summary>
	/// Reads this as a position already in locomotor units and gives it in world units.
	/// </summary>
	public FloorVector3 ToWorldFloorVector3FromLocoPos()
	{
		return new FloorVector3(x / FloorVector2.WORLD_SCALE, 0f, y / FloorVector2.WORLD_SCALE);
	}

	/// <summary>
	/// The centre of this tile in world space at ground height 0.
	/// </summary>
	public Vector3 ToVector3FromCoord()
	{
		return new Vector3(x + 0.5f, 0f, y + 0.5f);
	}

	public Vector3 ToNormalisedDirection()
	{
		return new Vector3(x, 0f, y).normalized;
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

	public static FloorIntVector2 operator +(FloorIntVector2 a, FloorIntVector2 b)
	{
		return new FloorIntVector2(a.x + b.x, a.y + b.y);
	}

	public static FloorIntVector2 operator -(FloorIntVector2 a, FloorIntVector2 b)
	{
		return new FloorIntVector2(a.x - b.x, a.y - b.y);
	}

	public static FloorIntVector2 operator -(FloorIntVector2 a)
	{
		return new FloorIntVector2(-a.x, -a.y);
	}

	public static FloorIntVector2 operator *(FloorIntVector2 a, int m)
	{
		return new FloorIntVector2(a.x * m, a.y * m);
	}

	public static FloorIntVector2 operator *(int m, FloorIntVector2 a)
	{
		return new FloorIntVector2(a.x * m, a.y * m);
	}

	public static bool operator ==(FloorIntVector2 a, FloorIntVector2 b)
	{
		return a.x == b.x && a.y == b.y;
	}

	public static bool operator !=(FloorIntVector2 a, FloorIntVector2 b)
	{
		return a.x != b.x || a.y != b.y;
	}

	public override bool Equals(object obj)
	{
		return obj is FloorIntVector2 && this == (FloorIntVector2)obj;
	}

	public override int GetHashCode()
	{
		return uid;
	}

	public override string ToString()
	{
		return "(" + x + ", " + y + ")";
	}
}
