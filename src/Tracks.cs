/*
 * Builds the fixed catalogue of track piece shapes on a floor grid. Each entry pairs a TrackID
 * with the tiles the piece covers relative to its own origin tile (0, 0), the tile just past its
 * exit, the heading and height change at that exit, and a length. Every straight piece advances
 * along +y, so all shapes are stated from the same starting heading. Across the entries,
 * sizeOffset is the footprint tile farthest from the origin, and endOffset lies one tile beyond
 * the footprint. endHeightChange equals the largest heightChanges value of any tile, or 0 where no
 * heightChanges are given.
 */
using System.Collections.Generic;

public class Tracks
{
	/// <summary>
	/// Returns the entries in the order they are added and builds no index by typeId, so a caller
	/// has to search the list by typeId. Each call allocates a new list and new TrackInfo objects,
	/// so edits to one result do not reach another.
	/// </summary>
	public static List<TrackInfo> Get()
	{
		List<TrackInfo> list = new List<TrackInfo>();
		// The simplest case of the pattern every entry follows: a one-tile footprint, with the
		// exit on the next tile ahead.
		list.Add(new TrackInfo
		{
			typeId = TrackID.STANDARD,
			baseOffsets = new List<TrackBaseOffset>
			{
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(0, 0)
				}
			},
			endOffset = new FloorIntVector2(0, 1),
			sizeOffset = new FloorIntVector2(0, 0),
			endRotation = 0,
			endHeightChange = 0,
			trackLength = 1f
		});
		list.Add(new TrackInfo
		{
			typeId = TrackID.SLOPE,
			baseOffsets = new List<TrackBaseOffset>
			{
				new TrackBaseOffset
				{
					// Each tile carries four height values; here the first pair rises by 2 and the
					// second pair stays at 0, and that 2 is also the piece's endHeightChange.
					coord = new FloorIntVector2(0, 0),
					heightChanges = new int[] { 2, 2, 0, 0 }
				}
			},
			endOffset = new FloorIntVector2(0, 1),
			sizeOffset = new FloorIntVector2(0, 0),
			endRotation = 0,
			endHeightChange = 2,
			trackLength = 1f
		});
		// new int[4] gives the first tile four zeros, so it stays flat and the whole rise of 2
		// happens on the second tile. The length of 2 matches the two tiles.
		list.Add(new TrackInfo
		{
			typeId = TrackID.SLOPE_UP_IN,
			baseOffsets = new List<TrackBaseOffset>
			{
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(0, 0),
					heightChanges = new int[4]
				},
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(0, 1),
					heightChanges = new int[] { 2, 2, 0, 0 }
				}
			},
			endOffset = new FloorIntVector2(0, 2),
			sizeOffset = new FloorIntVector2(0, 1),
			endRotation = 0,
			endHeightChange = 2,
			trackLength = 2f
		});
		// Same footprint, heights, exit and length as SLOPE_UP_IN, so typeId is the only thing
		// that tells the two apart.
		list.Add(new TrackInfo
		{
			typeId = TrackID.SLOPE_UP_OUT,
			baseOffsets = new List<TrackBaseOffset>
			{
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(0, 0),
					heightChanges = new int[4]
				},
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(0, 1),
					heightChanges = new int[] { 2, 2, 0, 0 }
				}
			},
			endOffset = new FloorIntVector2(0, 2),
			sizeOffset = new FloorIntVector2(0, 1),
			endRotation = 0,
			endHeightChange = 2,
			trackLength = 2f
		});
		// Covers a 2 by 2 block that extends into negative x. The exit (-2, 1) is one step past
		// that block along -x rather than +y, and the nonzero endRotation records the changed
		// heading.
		list.Add(new TrackInfo
		{
			typeId = TrackID.CURVE_LEFT,
			baseOffsets = new List<TrackBaseOffset>
			{
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(0, 0)
				},
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(0, 1)
				},
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(-1, 0)
				},
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(-1, 1)
				}
			},
			endOffset = new FloorIntVector2(-2, 1),
			sizeOffset = new FloorIntVector2(-1, 1),
			endRotation = 3,
			endHeightChange = 0,
			trackLength = 2.356f
		});
		// Mirror of CURVE_LEFT: x is negated and endRotation is 1 instead of 3.
		list.Add(new TrackInfo
		{
			typeId = TrackID.CURVE_RIGHT,
			baseOffsets = new List<TrackBaseOffset>
			{
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(0, 0)
				},
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(0, 1)
				},
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(1, 0)
				},
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(1, 1)
				}
			},
			endOffset = new FloorIntVector2(2, 1),
			sizeOffset = new FloorIntVector2(1, 1),
			endRotation = 1,
			endHeightChange = 0,
			trackLength = 2.356f
		});
		// Moves one column sideways after the first row. endRotation stays 0, so the piece leaves
		// with its starting heading, offset one column from where it entered.
		list.Add(new TrackInfo
		{
			typeId = TrackID.SBEND_LEFT,
			baseOffsets = new List<TrackBaseOffset>
			{
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(0, 0)
				},
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(0, 1)
				},
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(-1, 1)
				},
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(-1, 2)
				}
			},
			endOffset = new FloorIntVector2(-1, 3),
			sizeOffset = new FloorIntVector2(-1, 2),
			endRotation = 0,
			endHeightChange = 0,
			trackLength = 3.4f
		});
		list.Add(new TrackInfo
		{
			typeId = TrackID.SBEND_RIGHT,
			baseOffsets = new List<TrackBaseOffset>
			{
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(0, 0)
				},
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(0, 1)
				},
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(1, 1)
				},
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(1, 2)
				}
			},
			endOffset = new FloorIntVector2(1, 3),
			sizeOffset = new FloorIntVector2(1, 2),
			endRotation = 0,
			endHeightChange = 0,
			trackLength = 3.4f
		});
		// Heights climb unevenly across the 2 by 2 block, from {2, 1, 0, 0} on the origin tile up
		// to 4 on the tiles at x = -1.
		list.Add(new TrackInfo
		{
			typeId = TrackID.SLOPE_UP_CURVE_LEFT,
			baseOffsets = new List<TrackBaseOffset>
			{
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(0, 0),
					heightChanges = new int[] { 2, 1, 0, 0 }
				},
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(0, 1),
					heightChanges = new int[] { 2, 2, 2, 1 }
				},
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(-1, 0),
					heightChanges = new int[] { 4, 2, 0, 0 }
				},
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(-1, 1),
					heightChanges = new int[] { 4, 2, 4, 2 }
				}
			},
			endOffset = new FloorIntVector2(-2, 1),
			sizeOffset = new FloorIntVector2(-1, 1),
			endRotation = 3,
			endHeightChange = 4,
			trackLength = 2.356f
		});
		// Mirror of SLOPE_UP_CURVE_LEFT: x is negated, and in each heightChanges array the first
		// two values swap, as do the last two. For example, {2, 1, 0, 0} becomes {1, 2, 0, 0}.
		list.Add(new TrackInfo
		{
			typeId = TrackID.SLOPE_UP_CURVE_RIGHT,
			baseOffsets = new List<TrackBaseOffset>
			{
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(0, 0),
					heightChanges = new int[] { 1, 2, 0, 0 }
				},
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(0, 1),
					heightChanges = new int[] { 2, 2, 1, 2 }
				},
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(1, 0),
					heightChanges = new int[] { 2, 4, 0, 0 }
				},
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(1, 1),
					heightChanges = new int[] { 2, 4, 2, 4 }
				}
			},
			endOffset = new FloorIntVector2(2, 1),
			sizeOffset = new FloorIntVector2(1, 1),
			endRotation = 1,
			endHeightChange = 4,
			trackLength = 2.356f
		});
		// A three-tile climb to 4. Each tile's last two values repeat the previous tile's first
		// two (0, then 1, then 2), so the heights chain from one tile to the next.
		list.Add(new TrackInfo
		{
			typeId = TrackID.SLOPE_UP_IN_AND_OUT,
			baseOffsets = new List<TrackBaseOffset>
			{
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(0, 0),
					heightChanges = new int[] { 1, 1, 0, 0 }
				},
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(0, 1),
					heightChanges = new int[] { 2, 2, 1, 1 }
				},
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(0, 2),
					heightChanges = new int[] { 4, 4, 2, 2 }
				}
			},
			endOffset = new FloorIntVector2(0, 3),
			sizeOffset = new FloorIntVector2(0, 2),
			endRotation = 0,
			endHeightChange = 4,
			trackLength = 3f
		});
		// Identical in every field but typeId to SLOPE_UP_IN and SLOPE_UP_OUT.
		list.Add(new TrackInfo
		{
			typeId = TrackID.SLOPE_UP_IN_AND_OUT_SMALL,
			baseOffsets = new List<TrackBaseOffset>
			{
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(0, 0),
					heightChanges = new int[4]
				},
				new TrackBaseOffset
				{
					coord = new FloorIntVector2(0, 1),
					heightChanges = new int[] { 2, 2, 0, 0 }
				}
			},
			endOffset = new FloorIntVector2(0, 2),
			sizeOffset = new FloorIntVector2(0, 1),
			endRotation = 0,
			endHeightChange = 2,
			trackLength = 2f
		});
		return list;
	}
}
