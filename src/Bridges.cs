/*
 * Builds the fixed catalogue of bridge types: each call creates a new list of BridgeInfo records,
 * one for each of the fifteen BridgeID values named here, and returns it. The first three entries
 * carry only a maxWidth. The rest describe a footprint as a list of tile offsets from the origin
 * tile, each with optional per-corner height changes, support points and blocked neighbour
 * directions. Support ids run from 0 upward across all tiles of one type, and each support is
 * placed either on a tile corner (cornerIndex) or at a fractional offset. Each call builds new
 * lists and entries rather than reusing cached ones.
 */
using System.Collections.Generic;

/// <summary>
/// Holds no state; its only member is the static Get factory, so nothing needs constructing or
/// initialising before calling it.
/// </summary>
public class Bridges {
	/// <summary>
	/// Returns fifteen entries in a fixed order: the three maxWidth-only types, then STANDARD, the
	/// straight slopes, curves, S-bends, sloped curves and the two in-and-out slopes. Any caller
	/// that finds a type by position rather than by typeId depends on this order.
	/// </summary>
	public static List<BridgeInfo> Get() {
		// A new list per call; entries are appended in order and returned as they are at the end.
		var bridgeInfos = new List<BridgeInfo>();
		// WOOD, STONE and IRON set only maxWidth (40, 8 and 30) and never assign baseOffsets here,
		// so whatever BridgeInfo gives that field by default is all they have.
		bridgeInfos.Add(new BridgeInfo{
			typeId = BridgeID.WOOD,
			maxWidth = 40,
		});
		bridgeInfos.Add(new BridgeInfo{
			typeId = BridgeID.STONE,
			maxWidth = 8,
		});
		bridgeInfos.Add(new BridgeInfo{
			typeId = BridgeID.IRON,
			maxWidth = 30,
		});
		// STANDARD is one tile with a support on each of its four corners, ids 0 to 3 matching
		// cornerIndex 0 to 3, and it assigns no heightChanges array, unlike the sloped types.
		bridgeInfos.Add(new BridgeInfo{
			typeId = BridgeID.STANDARD,
			baseOffsets = new List<BridgeBaseOffset>{
				new BridgeBaseOffset{
					// Offset (0, 0) is the origin tile; every type with a footprint in this method
					// lists it first.
					coord = new FloorIntVector2(0, 0),
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 0, cornerIndex = 0, },
						new BridgeBaseOffsetSupportInfo{ id = 1, cornerIndex = 1, },
						new BridgeBaseOffsetSupportInfo{ id = 2, cornerIndex = 2, },
						new BridgeBaseOffsetSupportInfo{ id = 3, cornerIndex = 3, },
					},
				},
			},
		});
		// SLOPE is one tile whose heightChanges {2,2,0,0} give slots 0 and 1 a value of 2; the
		// supports on corners 0 and 1 repeat that 2, and those on corners 2 and 3 set no
		// heightChange, matching the zeros.
		bridgeInfos.Add(new BridgeInfo{
			typeId = BridgeID.SLOPE,
			baseOffsets = new List<BridgeBaseOffset>{
				new BridgeBaseOffset{
					// Throughout this method a corner support's heightChange equals the
					// heightChanges slot at its cornerIndex, or is left out where that slot is 0.
					// Edits to either value need the other changed to match.
					coord = new FloorIntVector2(0, 0),
					heightChanges = new int[]{2,2,0,0},
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 0, cornerIndex = 0, heightChange = 2, },
						new BridgeBaseOffsetSupportInfo{ id = 1, cornerIndex = 1, heightChange = 2, },
						new BridgeBaseOffsetSupportInfo{ id = 2, cornerIndex = 2, },
						new BridgeBaseOffsetSupportInfo{ id = 3, cornerIndex = 3, },
					},
				},
			},
		});
		// Two tiles: a flat origin with four corner supports, then (0, 1) with the same {2,2,0,0}
		// as SLOPE but supports only on corners 0 and 1. Their ids continue at 4 and 5 after the
		// origin's 0 to 3.
		bridgeInfos.Add(new BridgeInfo{
			typeId = BridgeID.SLOPE_UP_IN,
			baseOffsets = new List<BridgeBaseOffset>{
				new BridgeBaseOffset{
					// new int[4] holds four zeros, so this tile gets an explicit flat array where
					// the next tile sets values.
					coord = new FloorIntVector2(0, 0),
					heightChanges = new int[4],
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 0, cornerIndex = 0, },
						new BridgeBaseOffsetSupportInfo{ id = 1, cornerIndex = 1, },
						new BridgeBaseOffsetSupportInfo{ id = 2, cornerIndex = 2, },
						new BridgeBaseOffsetSupportInfo{ id = 3, cornerIndex = 3, },
					},
				},
				new BridgeBaseOffset{
					coord = new FloorIntVector2(0, 1),
					heightChanges = new int[]{2,2,0,0},
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 4, cornerIndex = 0, heightChange = 2, },
						new BridgeBaseOffsetSupportInfo{ id = 5, cornerIndex = 1, heightChange = 2, },
					},
				},
			},
		});
		// SLOPE_UP_OUT has exactly the same tiles, heights and supports as SLOPE_UP_IN; only
		// typeId tells the two apart in this data.
		bridgeInfos.Add(new BridgeInfo{
			typeId = BridgeID.SLOPE_UP_OUT,
			baseOffsets = new List<BridgeBaseOffset>{
				new BridgeBaseOffset{
					coord = new FloorIntVector2(0, 0),
					heightChanges = new int[4],
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 0, cornerIndex = 0, },
						new BridgeBaseOffsetSupportInfo{ id = 1, cornerIndex = 1, },
						new BridgeBaseOffsetSupportInfo{ id = 2, cornerIndex = 2, },
						new BridgeBaseOffsetSupportInfo{ id = 3, cornerIndex = 3, },
					},
				},
				new BridgeBaseOffset{
					coord = new FloorIntVector2(0, 1),
					heightChanges = new int[]{2,2,0,0},
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 4, cornerIndex = 0, heightChange = 2, },
						new BridgeBaseOffsetSupportInfo{ id = 5, cornerIndex = 1, heightChange = 2, },
					},
				},
			},
		});
		// CURVE_LEFT spans four tiles: (0,0), (0,1), (-1,0) and (-1,1). It mixes corner supports
		// with offset supports whose FloorVector2 components lie between 0.1 and 0.9, and each
		// support sets exactly one of cornerIndex or offset. The (0,1) tile has no supports and
		// only blocks neighbours, so not every footprint tile needs a support.
		bridgeInfos.Add(new BridgeInfo{
			typeId = BridgeID.CURVE_LEFT,
			baseOffsets = new List<BridgeBaseOffset>{
				new BridgeBaseOffset{
					// Inaccessible directions come in matching pairs across tiles: NORTH on (0,0)
					// with SOUTH on (0,1), and WEST on (0,1) with EAST on (-1,1).
					// zzz_invalidRoadDirections on this tile lists NORTH as well.
					coord = new FloorIntVector2(0, 0),
					zzz_isSupportRoadValid = false,
					zzz_invalidRoadDirections = new List<FloorIntVector2>{
						FloorIntVector2.NORTH,
					},
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 0, cornerIndex = 2, },
						new BridgeBaseOffsetSupportInfo{ id = 1, cornerIndex = 3, },
						new BridgeBaseOffsetSupportInfo{ id = 2, offset = new FloorVector2(0.6f, 0.9f), },
					},
					inaccessibleNeighbourDirections = new List<FloorIntVector2>{
						FloorIntVector2.NORTH,
					},
				},
				new BridgeBaseOffset{
					coord = new FloorIntVector2(0, 1),
					inaccessibleNeighbourDirections = new List<FloorIntVector2>{
						FloorIntVector2.WEST,
						FloorIntVector2.SOUTH,
					},
				},
				new BridgeBaseOffset{
					coord = new FloorIntVector2(-1, 0),
					zzz_isSupportRoadValid = false,
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 3, offset = new FloorVector2(0.8f, 0.8f), },
					},
				},
				new BridgeBaseOffset{
					coord = new FloorIntVector2(-1, 1),
					zzz_isSupportRoadValid = false,
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 4, cornerIndex = 0, },
						new BridgeBaseOffsetSupportInfo{ id = 5, cornerIndex = 2, },
						new BridgeBaseOffsetSupportInfo{ id = 6, offset = new FloorVector2(0.9f, 0.6f), },
					},
					inaccessibleNeighbourDirections = new List<FloorIntVector2>{
						FloorIntVector2.EAST,
					},
				},
			},
		});
		// CURVE_RIGHT mirrors CURVE_LEFT in x. Tile x coordinates change sign, and each offset's x
		// becomes 1 minus the left value (0.6 to 0.4, 0.8 to 0.2, 0.9 to 0.1). Corners 0 and 2 on
		// the far tile become 1 and 3. The zzz_isSupportRoadValid flags sit on a different set of
		// tiles than in CURVE_LEFT, so they don't follow the mirroring.
		bridgeInfos.Add(new BridgeInfo{
			typeId = BridgeID.CURVE_RIGHT,
			baseOffsets = new List<BridgeBaseOffset>{
				new BridgeBaseOffset{
					// Corners 2 and 3 stay the same as CURVE_LEFT's origin tile, because swapping
					// them with each other under the mirror leaves the pair unchanged.
					coord = new FloorIntVector2(0, 0),
					zzz_isSupportRoadValid = false,
					zzz_invalidRoadDirections = new List<FloorIntVector2>{
						FloorIntVector2.NORTH,
					},
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 0, cornerIndex = 2, },
						new BridgeBaseOffsetSupportInfo{ id = 1, cornerIndex = 3, },
						new BridgeBaseOffsetSupportInfo{ id = 2, offset = new FloorVector2(0.4f, 0.9f), },
					},
					inaccessibleNeighbourDirections = new List<FloorIntVector2>{
						FloorIntVector2.NORTH,
					},
				},
				new BridgeBaseOffset{
					coord = new FloorIntVector2(0, 1),
					zzz_isSupportRoadValid = false,
					inaccessibleNeighbourDirections = new List<FloorIntVector2>{
						FloorIntVector2.SOUTH,
						FloorIntVector2.EAST,
					},
				},
				new BridgeBaseOffset{
					coord = new FloorIntVector2(1, 0),
					zzz_isSupportRoadValid = false,
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 3, offset = new FloorVector2(0.2f, 0.8f), },
					},
				},
				new BridgeBaseOffset{
					coord = new FloorIntVector2(1, 1),
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 4, cornerIndex = 1, },
						new BridgeBaseOffsetSupportInfo{ id = 5, cornerIndex = 3, },
						new BridgeBaseOffsetSupportInfo{ id = 6, offset = new FloorVector2(0.1f, 0.6f), },
					},
					inaccessibleNeighbourDirections = new List<FloorIntVector2>{
						FloorIntVector2.WEST,
					},
				},
			},
		});
		// SBEND_LEFT steps one column left across four tiles: (0,0) and (0,1), then (-1,1) and
		// (-1,2). Corner supports sit only on the end tiles, on corners 2 and 3 at the start and 0
		// and 1 at the far end. The two middle tiles each take two offset supports, giving ids 0
		// to 7 in tile order.
		bridgeInfos.Add(new BridgeInfo{
			typeId = BridgeID.SBEND_LEFT,
			baseOffsets = new List<BridgeBaseOffset>{
				new BridgeBaseOffset{
					// Each tile blocks one direction, alternating NORTH, SOUTH, NORTH, SOUTH,
					// which pairs (0,0) with (0,1) and (-1,1) with (-1,2).
					coord = new FloorIntVector2(0, 0),
					zzz_isSupportRoadValid = false,
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 0, cornerIndex = 2, },
						new BridgeBaseOffsetSupportInfo{ id = 1, cornerIndex = 3, },
					},
					inaccessibleNeighbourDirections = new List<FloorIntVector2>{
						FloorIntVector2.NORTH,
					},
				},
				new BridgeBaseOffset{
					coord = new FloorIntVector2(0, 1),
					zzz_isSupportRoadValid = false,
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 2, offset = new FloorVector2(0.5f, 0.2f), },
						new BridgeBaseOffsetSupportInfo{ id = 3, offset = new FloorVector2(0.2f, 0.9f), },
					},
					inaccessibleNeighbourDirections = new List<FloorIntVector2>{
						FloorIntVector2.SOUTH,
					},
				},
				new BridgeBaseOffset{
					coord = new FloorIntVector2(-1, 1),
					zzz_isSupportRoadValid = false,
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 4, offset = new FloorVector2(0.8f, 0.1f), },
						new BridgeBaseOffsetSupportInfo{ id = 5, offset = new FloorVector2(0.4f, 0.9f), },
					},
					inaccessibleNeighbourDirections = new List<FloorIntVector2>{
						FloorIntVector2.NORTH,
					},
				},
				new BridgeBaseOffset{
					coord = new FloorIntVector2(-1, 2),
					zzz_isSupportRoadValid = false,
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 6, cornerIndex = 0, },
						new BridgeBaseOffsetSupportInfo{ id = 7, cornerIndex = 1, },
					},
					inaccessibleNeighbourDirections = new List<FloorIntVector2>{
						FloorIntVector2.SOUTH,
					},
				},
			},
		});
		// SBEND_RIGHT moves the last two tiles to (1,1) and (1,2) and keeps SBEND_LEFT's corner
		// choices. Most offsets are 1 minus the left values (0.2 to 0.8, 0.8 to 0.2, 0.4 to 0.6),
		// but the first (0,1) support uses x 0.4 where SBEND_LEFT uses 0.5.
		bridgeInfos.Add(new BridgeInfo{
			typeId = BridgeID.SBEND_RIGHT,
			baseOffsets = new List<BridgeBaseOffset>{
				new BridgeBaseOffset{
					coord = new FloorIntVector2(0, 0),
					zzz_isSupportRoadValid = false,
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 0, cornerIndex = 2, },
						new BridgeBaseOffsetSupportInfo{ id = 1, cornerIndex = 3, },
					},
					inaccessibleNeighbourDirections = new List<FloorIntVector2>{
						FloorIntVector2.NORTH,
					},
				},
				new BridgeBaseOffset{
					coord = new FloorIntVector2(0, 1),
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 2, offset = new FloorVector2(0.4f, 0.2f), },
						new BridgeBaseOffsetSupportInfo{ id = 3, offset = new FloorVector2(0.8f, 0.9f), },
					},
					inaccessibleNeighbourDirections = new List<FloorIntVector2>{
						FloorIntVector2.SOUTH,
					},
				},
				new BridgeBaseOffset{
					coord = new FloorIntVector2(1, 1),
					zzz_isSupportRoadValid = false,
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 4, offset = new FloorVector2(0.2f, 0.1f), },
						new BridgeBaseOffsetSupportInfo{ id = 5, offset = new FloorVector2(0.6f, 0.9f), },
					},
					inaccessibleNeighbourDirections = new List<FloorIntVector2>{
						FloorIntVector2.NORTH,
					},
				},
				new BridgeBaseOffset{
					coord = new FloorIntVector2(1, 2),
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 6, cornerIndex = 0, },
						new BridgeBaseOffsetSupportInfo{ id = 7, cornerIndex = 1, },
					},
					inaccessibleNeighbourDirections = new List<FloorIntVector2>{
						FloorIntVector2.SOUTH,
					},
				},
			},
		});
		// SLOPE_UP_CURVE_LEFT has CURVE_LEFT's four tiles plus heightChanges on each, reaching 4
		// on the (-1,*) column. Within a column, slots 2 and 3 of the higher-y tile repeat slots 0
		// and 1 of the tile below it. For example, (0,1) has {2,2,2,1} after (0,0)'s {2,1,…}, and
		// (-1,1) has {4,2,4,2} after (-1,0)'s {4,2,…}.
		bridgeInfos.Add(new BridgeInfo{
			typeId = BridgeID.SLOPE_UP_CURVE_LEFT,
			baseOffsets = new List<BridgeBaseOffset>{
				new BridgeBaseOffset{
					// Offset supports take a heightChange inside the range of their tile's slots
					// rather than copying a slot. Here id 2 gets 1 on {2,1,0,0}, id 3 gets 2 on
					// {4,2,0,0}, and id 6 gets 3 on {4,2,4,2}.
					coord = new FloorIntVector2(0, 0),
					heightChanges = new int[]{2,1,0,0},
					zzz_isSupportRoadValid = false,
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 0, cornerIndex = 2, },
						new BridgeBaseOffsetSupportInfo{ id = 1, cornerIndex = 3, },
						new BridgeBaseOffsetSupportInfo{ id = 2, offset = new FloorVector2(0.6f, 0.9f), heightChange = 1, },
					},
					inaccessibleNeighbourDirections = new List<FloorIntVector2>{
						FloorIntVector2.NORTH,
					},
				},
				new BridgeBaseOffset{
					coord = new FloorIntVector2(0, 1),
					heightChanges = new int[]{2,2,2,1},
					inaccessibleNeighbourDirections = new List<FloorIntVector2>{
						FloorIntVector2.SOUTH,
						FloorIntVector2.WEST,
					},
				},
				new BridgeBaseOffset{
					coord = new FloorIntVector2(-1, 0),
					heightChanges = new int[]{4,2,0,0},
					zzz_isSupportRoadValid = false,
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 3, offset = new FloorVector2(0.8f, 0.8f), heightChange = 2, },
					},
				},
				new BridgeBaseOffset{
					coord = new FloorIntVector2(-1, 1),
					heightChanges = new int[]{4,2,4,2},
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 4, cornerIndex = 0, heightChange = 4, },
						new BridgeBaseOffsetSupportInfo{ id = 5, cornerIndex = 2, heightChange = 4, },
						new BridgeBaseOffsetSupportInfo{ id = 6, offset = new FloorVector2(0.9f, 0.5f), heightChange = 3, },
					},
					inaccessibleNeighbourDirections = new List<FloorIntVector2>{
						FloorIntVector2.EAST,
					},
				},
			},
		});
		// Mirror of SLOPE_UP_CURVE_LEFT: every heightChanges array swaps slots 0 with 1 and 2 with
		// 3. For example, {2,1,0,0} becomes {1,2,0,0} and {4,2,4,2} becomes {2,4,2,4}. The
		// far-tile supports move from corners 0 and 2 to 1 and 3, keeping heightChange 4 as their
		// new slots require.
		bridgeInfos.Add(new BridgeInfo{
			typeId = BridgeID.SLOPE_UP_CURVE_RIGHT,
			baseOffsets = new List<BridgeBaseOffset>{
				new BridgeBaseOffset{
					// The offset supports keep heightChange 1, 2 and 3, with x reflected as 1
					// minus the left value: 0.6 to 0.4, 0.8 to 0.2, 0.9 to 0.1.
					coord = new FloorIntVector2(0, 0),
					heightChanges = new int[]{1,2,0,0},
					zzz_isSupportRoadValid = false,
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 0, cornerIndex = 2, },
						new BridgeBaseOffsetSupportInfo{ id = 1, cornerIndex = 3, },
						new BridgeBaseOffsetSupportInfo{ id = 2, offset = new FloorVector2(0.4f, 0.9f), heightChange = 1, },
					},
					inaccessibleNeighbourDirections = new List<FloorIntVector2>{
						FloorIntVector2.NORTH,
					},
				},
				new BridgeBaseOffset{
					coord = new FloorIntVector2(0, 1),
					heightChanges = new int[]{2,2,1,2},
					inaccessibleNeighbourDirections = new List<FloorIntVector2>{
						FloorIntVector2.SOUTH,
						FloorIntVector2.EAST,
					},
				},
				new BridgeBaseOffset{
					coord = new FloorIntVector2(1, 0),
					heightChanges = new int[]{2,4,0,0},
					zzz_isSupportRoadValid = false,
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 3, offset = new FloorVector2(0.2f, 0.8f), heightChange = 2, },
					},
				},
				new BridgeBaseOffset{
					coord = new FloorIntVector2(1, 1),
					heightChanges = new int[]{2,4,2,4},
					zzz_isSupportRoadValid = false,
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 4, cornerIndex = 1, heightChange = 4, },
						new BridgeBaseOffsetSupportInfo{ id = 5, cornerIndex = 3, heightChange = 4, },
						new BridgeBaseOffsetSupportInfo{ id = 6, offset = new FloorVector2(0.1f, 0.5f), heightChange = 3, },
					},
					inaccessibleNeighbourDirections = new List<FloorIntVector2>{
						FloorIntVector2.WEST,
					},
				},
			},
		});
		// A straight three-tile column whose slots 0 and 1 climb 1, 2, 4. Each tile's slots 2 and
		// 3 repeat the previous tile's slots 0 and 1 ({2,2,1,1} after {1,1,…}, {4,4,2,2} after
		// {2,2,…}), so the values chain from tile to tile.
		bridgeInfos.Add(new BridgeInfo{
			typeId = BridgeID.SLOPE_UP_IN_AND_OUT,
			baseOffsets = new List<BridgeBaseOffset>{
				new BridgeBaseOffset{
					// The middle tile (0,1) has heightChanges but no supports, so the end tiles
					// carry all eight supports, ids 0 to 7.
					coord = new FloorIntVector2(0, 0),
					heightChanges = new int[]{1,1,0,0},
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 0, cornerIndex = 0, heightChange = 1, },
						new BridgeBaseOffsetSupportInfo{ id = 1, cornerIndex = 1, heightChange = 1, },
						new BridgeBaseOffsetSupportInfo{ id = 2, cornerIndex = 2, },
						new BridgeBaseOffsetSupportInfo{ id = 3, cornerIndex = 3, },
					},
				},
				new BridgeBaseOffset{
					coord = new FloorIntVector2(0, 1),
					heightChanges = new int[]{2,2,1,1},
				},
				new BridgeBaseOffset{
					coord = new FloorIntVector2(0, 2),
					heightChanges = new int[]{4,4,2,2},
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 4, cornerIndex = 0, heightChange = 4, },
						new BridgeBaseOffsetSupportInfo{ id = 5, cornerIndex = 1, heightChange = 4, },
						new BridgeBaseOffsetSupportInfo{ id = 6, cornerIndex = 2, heightChange = 2, },
						new BridgeBaseOffsetSupportInfo{ id = 7, cornerIndex = 3, heightChange = 2, },
					},
				},
			},
		});
		// Like SLOPE_UP_IN, a flat origin followed by a {2,2,0,0} tile. Here, though, the second
		// tile also gets supports on corners 2 and 3 (ids 6 and 7), for eight supports in all
		// instead of six.
		bridgeInfos.Add(new BridgeInfo{
			typeId = BridgeID.SLOPE_UP_IN_AND_OUT_SMALL,
			baseOffsets = new List<BridgeBaseOffset>{
				new BridgeBaseOffset{
					coord = new FloorIntVector2(0, 0),
					heightChanges = new int[4],
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 0, cornerIndex = 0, },
						new BridgeBaseOffsetSupportInfo{ id = 1, cornerIndex = 1, },
						new BridgeBaseOffsetSupportInfo{ id = 2, cornerIndex = 2, },
						new BridgeBaseOffsetSupportInfo{ id = 3, cornerIndex = 3, },
					},
				},
				new BridgeBaseOffset{
					coord = new FloorIntVector2(0, 1),
					heightChanges = new int[]{2,2,0,0},
					supports = new List<BridgeBaseOffsetSupportInfo>{
						new BridgeBaseOffsetSupportInfo{ id = 4, cornerIndex = 0, heightChange = 2, },
						new BridgeBaseOffsetSupportInfo{ id = 5, cornerIndex = 1, heightChange = 2, },
						new BridgeBaseOffsetSupportInfo{ id = 6, cornerIndex = 2, },
						new BridgeBaseOffsetSupportInfo{ id = 7, cornerIndex = 3, },
					},
				},
			},
		});
		// The caller receives the fifteen-entry list directly; this class keeps no reference to
		// it, so a later call builds a separate list.
		return bridgeInfos;
	}
}
