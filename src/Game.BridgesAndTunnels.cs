using System;
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

public partial class Game
{
	/// <summary>
	/// Checks every base tile of a track bridge at the given height and rotation. Returns false on
	/// the first failing tile with validityResult.type set (and coord where known), so later tiles
	/// are never examined. currentBridgeSupportHeight is only written when isSupported is true.
	/// </summary>
	public bool IsValidTrackBridge(Player player, BridgeID bridgeTypeId, FloorTileLayer startFloorTileLayer, FloorIntVector2 rotation, int proposedHeight, bool isSupported, ref ValidityResult validityResult, ref int currentBridgeSupportHeight)
	{
		BridgeInfo bridgeInfo = bridgeTypeId.ToInfo();
		FloorData floorData = this.floorData;
		int count = bridgeInfo.baseOffsets.Count;
		this.tempLayers.Clear();
		this.tempCoordHash.Clear();
		for (int i = 0; i < count; i++)
		{
			BridgeBaseOffset bridgeBaseOffset = bridgeInfo.baseOffsets[i];
			FloorIntVector2 coord = bridgeBaseOffset.coord;
			coord.Rotate(rotation.ToRotationInt());
			FloorTileLayer floorTileLayer = null;
			// These temp lists are cleared per tile but not read in this method; tempLayers and
			// tempCoordHash are also cleared above without further use here.
			this.tempTerrainRequirements.Clear();
			this.tempRequirements.Clear();
			FloorIntVector2 floorIntVector = startFloorTileLayer.coord + coord;
			// The bridge sits on the highest solid layer below proposedHeight; null means the
			// offset coordinate is outside the map.
			floorTileLayer = floorData.GetSolidFloorTileLayerBelow(floorIntVector, proposedHeight);
			if (floorTileLayer == null)
			{
				validityResult.type = ValidityResultType.Off_Map;
				return false;
			}
			FloorTileLayer landLayer = floorTileLayer.parentTile.GetLandLayer();
			if (floorTileLayer.parentTile.GetFogOfWar(player) == FloorTile.FogOfWar.HIDDEN)
			{
				validityResult.type = ValidityResultType.Outside_Fog_Of_War;
				return false;
			}
			FloorTileLayer topWaterLayer = floorTileLayer.parentTile.GetTopWaterLayer();
			for (int j = 0; j < 4; j++)
			{
				// Each corner j of the tile is mapped back through the reversed rotation to the
				// unrotated offset's corner index, so heightChanges, authored for the unrotated
				// bridge, lines up with this tile's corner j.
				FloorIntVector2 floorIntVector2 = FloorIntVector2.Reverse(rotation);
				int num = FloorIntVector2.AdvanceCornerIndex(j, floorIntVector2.ToAltRotationInt());
				int num2 = bridgeBaseOffset.heightChanges[num];
				// A bridge corner must stay at or above the water surface at that corner; touching
				// it exactly is allowed.
				if (proposedHeight + num2 < topWaterLayer.upperHeightData[j])
				{
					validityResult.type = ValidityResultType.Bridge_Below_Water;
					validityResult.coord = floorTileLayer.coord;
					return false;
				}
			}
			for (int k = 0; k < 4; k++)
			{
				FloorIntVector2 floorIntVector3 = FloorIntVector2.Reverse(rotation);
				int num3 = FloorIntVector2.AdvanceCornerIndex(k, floorIntVector3.ToAltRotationInt());
				int num4 = bridgeBaseOffset.heightChanges[num3];
				if (proposedHeight + num4 < landLayer.upperHeightData[k])
				{
					validityResult.type = ValidityResultType.Bridge_Below_Land;
					validityResult.coord = floorTileLayer.coord;
					return false;
				}
			}
			Bridge bridge;
			// An existing bridge on the layer directly above blocks a supported one outright; an
			// unsupported one only needs enough vertical gap under it, per
			// trackHeightLeewayNeeded.
			if (floorTileLayer.layerAbove != null && floorTileLayer.layerAbove.HasBridge(out bridge))
			{
				if (bridge.isSupported)
				{
					validityResult.type = ValidityResultType.Tile_Occupied;
					return false;
				}
				if (floorTileLayer.layerAbove.avgUpperHeight - proposedHeight < this.codex.globalInfo.trackHeightLeewayNeeded)
				{
					validityResult.type = ValidityResultType.Tile_Not_Enough_Height_Leeway;
					return false;
				}
			}
			// A heightOccupation of -1 or less means no height constraint; otherwise the deck must
			// clear topHeight by at least heightOccupation at every corner.
			if (floorTileLayer.heightOccupation > -1)
			{
				for (int l = 0; l < 4; l++)
				{
					FloorIntVector2 floorIntVector4 = FloorIntVector2.Reverse(rotation);
					int num5 = FloorIntVector2.AdvanceCornerIndex(l, floorIntVector4.ToAltRotationInt());
					int num6 = bridgeBaseOffset.heightChanges[num5];
					if (proposedHeight + num6 - floorTileLayer.topHeight < floorTileLayer.heightOccupation)
					{
						validityResult.type = ValidityResultType.Bridge_Not_Enough_Space_Below;
						validityResult.coord = floorTileLayer.coord;
						return false;
					}
				}
			}
			if (isSupported)
			{
				// Flags and trees do not block a supported bridge, so supports may stand on them.
				if (floorTileLayer.IsOccupied() && floorTileLayer.occupier.type != EntityInfo.Type.FLAG && !(floorTileLayer.occupier is Tree))
				{
					validityResult.type = ValidityResultType.Tile_Occupied;
					validityResult.coord = floorTileLayer.coord;
					validityResult.entityUId = ((floorTileLayer.occupier != null) ? floorTileLayer.occupier.uid : -1);
					return false;
				}
				// Supports cannot stand on another bridge layer; this returns false without
				// setting a result type.
				if (floorTileLayer.type == FloorTileLayer.Type.BRIDGE)
				{
					return false;
				}
				currentBridgeSupportHeight = 0;
				int num7 = this.codex.globalInfo.maxBridgeSupportHeight;
				if (this.isElevatedRailUnrestricted)
				{
					// Unrestricted elevated rail lifts the support height cap, so the check below
					// can never fail.
					num7 = int.MaxValue;
				}
				for (int m = 0; m < 4; m++)
				{
					FloorIntVector2 floorIntVector5 = FloorIntVector2.Reverse(rotation);
					int num8 = FloorIntVector2.AdvanceCornerIndex(m, floorIntVector5.ToAltRotationInt());
					int num9 = bridgeBaseOffset.heightChanges[num8];
					// Support height is the greatest gap between the deck corner and the ground
					// corner. For example, deck 20 + change 2 over ground 14 gives 8, which fails
					// if maxBridgeSupportHeight is below 8.
					int num10 = proposedHeight + num9 - floorTileLayer.upperHeightData[m];
					if (num10 > currentBridgeSupportHeight)
					{
						currentBridgeSupportHeight = num10;
					}
					if (currentBridgeSupportHeight > num7)
					{
						validityResult.type = ValidityResultType.Bridge_Too_High_For_Supports;
						return false;
					}
				}
				if (landLayer.HasAnyLandRoutes())
				{
					// A support must not cut off an existing path: each inaccessible direction is
					// rotated, reversed and checked against the land layer's path neighbours.
					foreach (FloorIntVector2 floorIntVector6 in bridgeBaseOffset.inaccessibleNeighbourDirections)
					{
						FloorIntVector2 floorIntVector7 = FloorIntVector2.Reverse(FloorIntVector2.Rotate(floorIntVector6, rotation));
						if (landLayer.HasPathNeighbour(floorIntVector7))
						{
							validityResult.type = ValidityResultType.Bridge_Invalid_Support_Break_Road;
							return false;
						}
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Validates a straight road bridge from the start layer toward the end layer, snapping the
	/// drag to one axis. It fills validityResult with terrain adjustments and result type, and
	/// fills per-tile segment results for preview. resultHeight is set only on the path that
	/// reaches the TooLong check or Success.
	/// </summary>
	public void ValidateRoadBridge(Player player, RoadBridgeID roadBridgeTypeId, FloorTileLayer startFloorTileLayer, FloorTileLayer endFloorTileLayer, bool isTemp, int fixedYChange, out int resultHeight, out FloorTileLayer resultEndLayer, ref List<RoadBridgeSegmentLayerResult> resultBridgeSegmentLayerResults, ref ValidityResult validityResult)
	{
		resultHeight = 0;
		resultEndLayer = endFloorTileLayer;
		resultBridgeSegmentLayerResults.Clear();
		validityResult.Reset();
		RoadBridgeInfo roadBridgeInfo = roadBridgeTypeId.ToInfo();
		int num = int.MaxValue;
		// maxLength 0 or less means no length limit; otherwise span is capped at maxLength + 1
		// tiles including the end tile.
		int num2 = roadBridgeInfo.minLength;
		if (roadBridgeInfo.maxLength > 0)
		{
			num = roadBridgeInfo.maxLength + 1;
		}
		int unitHeightLeewayNeeded = FloorData.unitHeightLeewayNeeded;
		int lowerHeightOccupation = roadBridgeInfo.lowerHeightOccupation;
		// The end tile's average height may differ from the deck height by at most this amount.
		int num3 = 8;
		FloorIntVector2 floorIntVector = endFloorTileLayer.coord - startFloorTileLayer.coord;
		bool flag = false;
		int num4 = -1;
		List<int> list = new List<int>();
		List<int> list2 = new List<int>();
		new List<int>();
		this.tempErrorCoordHash.Clear();
		FloorIntVector2 floorIntVector2 = default(FloorIntVector2);
		int num5 = 0;
		// The drag vector is clamped per axis before the dominant axis is chosen.
		if (floorIntVector.x > num)
		{
			floorIntVector.x = num;
		}
		if (floorIntVector.x < -num)
		{
			floorIntVector.x = -num;
		}
		if (floorIntVector.y > num)
		{
			floorIntVector.y = num;
		}
		if (floorIntVector.y < -num)
		{
			floorIntVector.y = -num;
		}
		// The dominant axis picks the direction. Start corners on the leading edge are raised to
		// deck height, and the opposite corners of the end tile are raised to match. For a
		// diagonal with |x| == |y|, no branch matches and the bridge is RoadBridge_Invalid.
		if (Mathf.Abs(floorIntVector.x) > Mathf.Abs(floorIntVector.y) && floorIntVector.x < 0)
		{
			floorIntVector.y = 0;
			resultEndLayer = floorData.GetFloorTile(startFloorTileLayer.coord + floorIntVector).GetLandLayer();
			list.Add(0);
			list.Add(2);
			num4 = Mathf.Max(startFloorTileLayer.upperHeightData[0], startFloorTileLayer.upperHeightData[2]);
			list2.Add(1);
			list2.Add(3);
			flag = true;
			floorIntVector2.x = -1;
			floorIntVector2.y = 0;
			num5 = -floorIntVector.x;
		}
		else if (Mathf.Abs(floorIntVector.x) > Mathf.Abs(floorIntVector.y) && floorIntVector.x > 0)
		{
			floorIntVector.y = 0;
			resultEndLayer = floorData.GetFloorTile(startFloorTileLayer.coord + floorIntVector).GetLandLayer();
			list.Add(3);
			list.Add(1);
			num4 = Mathf.Max(startFloorTileLayer.upperHeightData[1], startFloorTileLayer.upperHeightData[3]);
			list2.Add(0);
			list2.Add(2);
			flag = true;
			floorIntVector2.x = 1;
			floorIntVector2.y = 0;
			num5 = floorIntVector.x;
		}
		else if (Mathf.Abs(floorIntVector.y) > Mathf.Abs(floorIntVector.x) && floorIntVector.y > 0)
		{
			floorIntVector.x = 0;
			resultEndLayer = floorData.GetFloorTile(startFloorTileLayer.coord + floorIntVector).GetLandLayer();
			list.Add(1);
			list.Add(0);
			num4 = Mathf.Max(startFloorTileLayer.upperHeightData[0], startFloorTileLayer.upperHeightData[1]);
			list2.Add(2);
			list2.Add(3);
			flag = true;
			floorIntVector2.x = 0;
			floorIntVector2.y = 1;
			num5 = floorIntVector.y;
		}
		else if (Mathf.Abs(floorIntVector.y) > Mathf.Abs(floorIntVector.x) && floorIntVector.y < 0)
		{
			floorIntVector.x = 0;
			resultEndLayer = floorData.GetFloorTile(startFloorTileLayer.coord + floorIntVector).GetLandLayer();
			list.Add(3);
			list.Add(2);
			num4 = Mathf.Max(startFloorTileLayer.upperHeightData[2], startFloorTileLayer.upperHeightData[3]);
			list2.Add(0);
			list2.Add(1);
			flag = true;
			floorIntVector2.x = 0;
			floorIntVector2.y = -1;
			num5 = -floorIntVector.y;
		}
		if (resultEndLayer.IsFullyBelowWater())
		{
			Debug.LogFormat("error A - fully below water", Array.Empty<object>());
			validityResult.type = ValidityResultType.RoadBridge_CantAdjustEnd;
			return;
		}
		// The deck is 2 above the highest leading-edge corner, then shifted by the manual change
		// and rounded down to an even height. For example, corners 7 and 9 with change 3 give 9 +
		// 2 + 3 = 14; 14 stays 14, and 15 would become 14. The result never goes below sea level +
		// 2.
		num4 += 2;
		if (flag)
		{
			num4 += fixedYChange;
			num4 -= num4 % 2;
			if (num4 < FloorData.seaLevel + 2)
			{
				num4 = FloorData.seaLevel + 2;
			}
			using (List<int>.Enumerator enumerator = list.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					int cornerIndex = enumerator.Current;
					FloorTileLayerAdjustment layerAdjustment = ReusableData.GetLayerAdjustment();
					layerAdjustment.layer = startFloorTileLayer;
					layerAdjustment.cornerIndex = cornerIndex;
					layerAdjustment.height = num4;
					// Each start adjustment is queued here, before any later check can fail, so on
					// failure validityResult can still hold these entries.
					layerAdjustment.isDoNeighbours = true;
					validityResult.layerAdjustments.Add(layerAdjustment);
				}
			}
			bool flag2 = true;
			FloorIntVector2 floorIntVector3 = startFloorTileLayer.coord + floorIntVector2;
			int num6 = 0;
			if (num5 > num)
			{
				num5 = num;
			}
			FloorTileLayer floorTileLayer = null;
			// This visits only the num5 - 1 tiles strictly between start and end.
			for (; num6 < num5 - 1; num6++)
			{
				FloorTile floorTile = floorData.GetFloorTile(floorIntVector3);
				int i = 0;
				while (i < floorTile.layers.Count)
				{
					floorTileLayer = floorTile.layers[i];
					bool flag3 = true;
					// A layer reaching into the space under the deck is a problem only if it is
					// occupied or carries routes, or cannot be lowered to the clearance height at
					// all four corners.
					if (floorTileLayer.avgUpperHeight + floorTileLayer.heightOccupation > num4 - lowerHeightOccupation)
					{
						if (floorTileLayer.IsOccupied() || floorTileLayer.HasAnyLandRoutes())
						{
							flag3 = false;
							validityResult.layers.Add(floorTileLayer);
						}
						else
						{
							int testHeight = num4 - lowerHeightOccupation;
							if (!floorTileLayer.CanAdjustCornerHeight(player, 0, testHeight, null, null, 0, false) || !floorTileLayer.CanAdjustCornerHeight(player, 1, testHeight, null, null, 0, false) || !floorTileLayer.CanAdjustCornerHeight(player, 2, testHeight, null, null, 0, false) || !floorTileLayer.CanAdjustCornerHeight(player, 3, testHeight, null, null, 0, false))
							{
								flag3 = false;
							}
						}
					}
					else if (floorTileLayer.type != FloorTileLayer.Type.LAND && floorTileLayer.topHeight > num4 && floorTileLayer.lowHeight <= num4 + unitHeightLeewayNeeded)
					{
						flag3 = false;
					}
					if (floorTileLayer.type == FloorTileLayer.Type.LAND)
					{
						resultBridgeSegmentLayerResults.Add(new RoadBridgeSegmentLayerResult
						{
							coord = floorTileLayer.coord,
							height = floorTileLayer.topHeight,
							isError = (!flag3 || floorTile.owner != player)
						});
					}
					if (!flag3)
					{
						this.tempErrorCoordHash.Add(floorTileLayer.coord);
						flag2 = false;
					}
					i++;
				}
				floorIntVector3 += floorIntVector2;
			}
			// num6 ends at num5 - 1 and num5 is capped at num, so this check cannot trigger.
			if (num6 >= num)
			{
				validityResult.type = ValidityResultType.RoadBridge_TooLong;
				return;
			}
			// num6 counts the intermediate tiles, so minLength counts only the span without start
			// and end.
			if (num6 < num2)
			{
				validityResult.type = ValidityResultType.RoadBridge_TooShort;
				return;
			}
			for (int j = 0; j < list.Count; j++)
			{
				if (!startFloorTileLayer.CanAdjustCornerHeight(player, list[j], num4, null, null, 0, false))
				{
					validityResult.type = ValidityResultType.RoadBridge_CantAdjustStart;
					return;
				}
			}
			for (int k = 0; k < list2.Count; k++)
			{
				// These end-tile checks do not depend on k, so only the first pass can fail; they
				// repeat for each end corner.
				if (resultEndLayer.IsOccupied())
				{
					Debug.LogFormat("error A - occupied", Array.Empty<object>());
					validityResult.type = ValidityResultType.RoadBridge_CantAdjustEnd;
					return;
				}
				if (resultEndLayer.parentTile.owner != player)
				{
					validityResult.type = ValidityResultType.Outside_Territory;
					return;
				}
				if (!resultEndLayer.CanAdjustCornerHeight(player, list2[k], num4, null, null, 0, false))
				{
					Debug.LogFormat("error B: bridgeHeight: {0}, endLayerAdjustCorners[i]: {1}", new object[]
					{
						num4,
						list2[k]
					});
					validityResult.type = ValidityResultType.RoadBridge_CantAdjustEnd;
					return;
				}
				if (Mathf.Abs(num4 - resultEndLayer.avgUpperHeight) > num3)
				{
					Debug.LogFormat("error C: bridgeHeight: {0}, resultEndLayer.avgUpperHeight: {1}, maxEndAdjust: {2}", new object[]
					{
						num4,
						resultEndLayer.avgUpperHeight,
						num3
					});
					validityResult.type = ValidityResultType.RoadBridge_CantAdjustEnd;
					return;
				}
				FloorTileLayerAdjustment layerAdjustment2 = ReusableData.GetLayerAdjustment();
				layerAdjustment2.layer = resultEndLayer;
				layerAdjustment2.cornerIndex = list2[k];
				layerAdjustment2.height = num4;
				layerAdjustment2.isDoNeighbours = true;
				validityResult.layerAdjustments.Add(layerAdjustment2);
			}
			// Start-side corners of the end tile at or below sea level are lifted just above it,
			// so the far bank is not under water.
			for (int l = 0; l < list.Count; l++)
			{
				if (resultEndLayer.upperHeightData[list[l]] <= FloorData.seaLevel)
				{
					FloorTileLayerAdjustment layerAdjustment3 = ReusableData.GetLayerAdjustment();
					layerAdjustment3.layer = resultEndLayer;
					layerAdjustment3.cornerIndex = list[l];
					layerAdjustment3.height = FloorData.seaLevel + 1;
					layerAdjustment3.isDoNeighbours = true;
					validityResult.layerAdjustments.Add(layerAdjustment3);
				}
			}
			floorIntVector3 = startFloorTileLayer.coord + floorIntVector2;
			// Segment results from the scan are discarded and rebuilt with the deck height,
			// carrying error flags from tempErrorCoordHash.
			resultBridgeSegmentLayerResults.Clear();
			num6 = 0;
			bool flag4 = false;
			resultBridgeSegmentLayerResults.Clear();
			for (; num6 < num5 - 1; num6++)
			{
				FloorTile floorTile2 = floorData.GetFloorTile(floorIntVector3);
				if (floorTile2.owner != player)
				{
					flag4 = true;
				}
				if (floorIntVector3 != startFloorTileLayer.coord && floorIntVector3 != resultEndLayer.coord)
				{
					FloorTileLayer landLayer = floorTile2.GetLandLayer();
					// Only land at or above deck height is cut down, to deck height minus
					// lowerHeightOccupation, and only the offending corners. Neighbours are not
					// adjusted.
					if (landLayer.topHeight >= num4)
					{
						for (int m = 0; m < 4; m++)
						{
							if (landLayer.upperHeightData[m] > num4 - lowerHeightOccupation)
							{
								FloorTileLayerAdjustment layerAdjustment4 = ReusableData.GetLayerAdjustment();
								layerAdjustment4.layer = landLayer;
								layerAdjustment4.cornerIndex = m;
								layerAdjustment4.height = num4 - lowerHeightOccupation;
								layerAdjustment4.isDoNeighbours = false;
								validityResult.layerAdjustments.Add(layerAdjustment4);
							}
						}
					}
				}
				resultBridgeSegmentLayerResults.Add(new RoadBridgeSegmentLayerResult
				{
					coord = floorIntVector3,
					height = num4,
					isError = this.tempErrorCoordHash.Contains(floorIntVector3)
				});
				floorIntVector3 += floorIntVector2;
			}
			// Blocked-by-occupier takes priority over outside-territory, so the preview still gets
			// a full segment list.
			if (!flag2)
			{
				validityResult.type = ValidityResultType.RoadBridge_BlockedByOccupier;
				return;
			}
			if (flag4)
			{
				validityResult.type = ValidityResultType.Outside_Territory;
				return;
			}
			resultHeight = num4;
			if (num6 > num)
			{
				validityResult.type = ValidityResultType.RoadBridge_TooLong;
				return;
			}
			validityResult.type = ValidityResultType.Success;
			return;
		}
		validityResult.type = ValidityResultType.RoadBridge_Invalid;
	}

	/// <summary>
	/// Creates the road bridge entity and registers it; segments are created separately through
	/// CreateRoadBridgeSegment.
	/// </summary>
	public RoadBridge CreateRoadBridge(Player player, RoadBridgeID roadBridgeTypeId, FloorIntVector2 direction, List<RoadBridgeSegmentLayerResult> layerHeights, List<FloorTileLayerAdjustment> layerAdjustments, bool isAutoConstruction)
	{
		RoadBridge roadBridge = this.CreateEntity<RoadBridge>((byte)roadBridgeTypeId);
		roadBridge.OnCreation(player, direction, layerHeights, layerAdjustments, isAutoConstruction);
		this.roadBridges.Add(roadBridge);
		return roadBridge;
	}

	public RoadBridgeSegment CreateRoadBridgeSegment(Player player, RoadBridge roadBridge, RoadBridgeSegmentID roadBridgeSegmentTypeId, FloorTileLayer layer, FloorIntVector2 rotation, bool isAutoConstruction)
	{
		RoadBridgeSegment roadBridgeSegment = this.CreateEntity<RoadBridgeSegment>((byte)roadBridgeSegmentTypeId);
		roadBridgeSegment.OnCreation(player, roadBridge, layer, rotation, isAutoConstruction);
		this.roadBridgeSegments.Add(roadBridgeSegment);
		return roadBridgeSegment;
	}

	public void DestroyRoadBridge(RoadBridge roadBridge)
	{
		this.roadBridges.Remove(roadBridge);
		this.OnEntityDestroyed(roadBridge);
	}

	public void DestroyRoadBridgeSegment(RoadBridgeSegment roadBridgeSegment)
	{
		this.roadBridgeSegments.Remove(roadBridgeSegment);
		this.OnEntityDestroyed(roadBridgeSegment);
	}

	/// <summary>
	/// Adds one bridge layer per base offset above the land layer of each rotated coordinate. For a
	/// supported bridge, it also records supports and bans the rotated inaccessible neighbour
	/// directions on the ground. It does no validation, so callers are expected to run
	/// IsValidTrackBridge first. The floorTile read at the start is not used.
	/// </summary>
	public Bridge CreateBridge(Player player, BridgeID bridgeTypeId, FloorTileLayer landLayer, int height, FloorIntVector2 rotation, bool isSupported)
	{
		FloorTile floorTile = this.floorData.GetFloorTile(landLayer.coord);
		Bridge bridge = this.CreateEntity<Bridge>((byte)bridgeTypeId);
		List<FloorTileLayer> list = new List<FloorTileLayer>();
		List<BridgeSupport> list2 = null;
		if (isSupported)
		{
			list2 = new List<BridgeSupport>();
		}
		BridgeInfo bridgeInfo = bridgeTypeId.ToInfo();
		int count = bridgeInfo.baseOffsets.Count;
		for (int i = 0; i < count; i++)
		{
			BridgeBaseOffset bridgeBaseOffset = bridgeInfo.baseOffsets[i];
			FloorIntVector2 coord = bridgeBaseOffset.coord;
			coord.Rotate(rotation.ToRotationInt());
			FloorTileLayer floorTileLayer = null;
			this.tempTerrainRequirements.Clear();
			this.tempRequirements.Clear();
			FloorIntVector2 floorIntVector = landLayer.coord + coord;
			floorTileLayer = this.floorData.GetLandLayer(floorIntVector);
			FloorTileLayer floorTileLayer2 = floorTileLayer.parentTile.AddBridgeLayer(bridgeTypeId, rotation, i, height, 4);
			list.Add(floorTileLayer2);
			if (isSupported)
			{
				foreach (BridgeBaseOffsetSupportInfo bridgeBaseOffsetSupportInfo in bridgeBaseOffset.supports)
				{
					// Each support gets its own copy of the inaccessible directions, stored
					// unrotated; the banned directions applied to the ground below are rotated.
					list2.Add(new BridgeSupport
					{
						id = bridgeBaseOffsetSupportInfo.id,
						cornerIndex = bridgeBaseOffsetSupportInfo.cornerIndex,
						offsetPos = bridgeBaseOffsetSupportInfo.offset,
						layer = floorTileLayer2,
						belowLayer = floorTileLayer,
						heightChange = bridgeBaseOffsetSupportInfo.heightChange,
						inaccessibleNeighbours = ((bridgeBaseOffset.inaccessibleNeighbourDirections == null) ? null : new HashSet<FloorIntVector2>(bridgeBaseOffset.inaccessibleNeighbourDirections, FloorIntVector2IDComparer.instance))
					});
				}
				foreach (FloorIntVector2 floorIntVector2 in bridgeBaseOffset.inaccessibleNeighbourDirections)
				{
					FloorIntVector2 fromId = FloorIntVector2.Rotate(floorIntVector2, rotation);
					floorTileLayer.AddBannedNeighbourDirection(fromId);
					floorTileLayer.OnChanged(FloorTileLayerRender.RefreshTypes.FLOOR, false);
				}
			}
		}
		bridge.OnCreation(player, list, rotation, isSupported, list2);
		this.bridges.Add(bridge);
		return bridge;
	}

	public void DestroyBridge(Bridge bridge)
	{
		this.bridges.Remove(bridge);
		this.OnEntityDestroyed(bridge);
	}

	public Tunnel CreateTunnel(Player player, TunnelID tunnelTypeId, List<FloorIntVector2> coords, int baseHeight, int ceilingHeight)
	{
		Tunnel tunnel = this.CreateEntity<Tunnel>((byte)tunnelTypeId);
		tunnel.OnCreation(player, coords, baseHeight, ceilingHeight);
		this.tunnels.Add(tunnel);
		return tunnel;
	}

	/// <summary>
	/// Finds a tunnel path starting at startFloorTileLayer. The entry direction comes from the
	/// highest start corner plus the corner ranked rotationIndex + 1 by height. This requires
	/// rotationIndex from 0 to 2 because the list holds four corners. The method returns true only
	/// when the path goes under terrain and then comes back out below base height. resultCoords
	/// holds the scanned tiles even when it returns false.
	/// </summary>
	public bool IsValidTunnel(Player player, TunnelID tunnelTypeId, FloorTileLayer startFloorTileLayer, int rotationIndex, ref List<FloorIntVector2> resultCoords, out int baseHeight, out int ceilingHeight)
	{
		List<FloorTileLayerCornerHeight> list = ReusableData.tempTunnelValidationCornerHeights;
		list.Clear();
		int minTunnelHeight = this.codex.globalInfo.minTunnelHeight;
		int maxTunnelLength = this.codex.globalInfo.maxTunnelLength;
		resultCoords.Clear();
		list.Clear();
		for (int i = 0; i < 4; i++)
		{
			list.Add(new FloorTileLayerCornerHeight
			{
				cornerIndex = i,
				height = startFloorTileLayer.upperHeightData[i]
			});
		}
		// The corners are sorted from highest to lowest. A top pair that is not an edge of the
		// tile leaves the direction at NORTH.
		list.Sort(delegate(FloorTileLayerCornerHeight c1, FloorTileLayerCornerHeight c2)
		{
			return c2.height.CompareTo(c1.height);
		});
		FloorIntVector2 floorIntVector = FloorIntVector2.NORTH;
		if (list[0].cornerIndex == 0)
		{
			if (list[rotationIndex + 1].cornerIndex == 1)
			{
				floorIntVector = FloorIntVector2.NORTH;
			}
			else if (list[rotationIndex + 1].cornerIndex == 2)
			{
				floorIntVector = FloorIntVector2.WEST;
			}
		}
		else if (list[0].cornerIndex == 1)
		{
			if (list[rotationIndex + 1].cornerIndex == 0)
			{
				floorIntVector = FloorIntVector2.NORTH;
			}
			else if (list[rotationIndex + 1].cornerIndex == 3)
			{
				floorIntVector = FloorIntVector2.EAST;
			}
		}
		else if (list[0].cornerIndex == 2)
		{
			if (list[rotationIndex + 1].cornerIndex == 0)
			{
				floorIntVector = FloorIntVector2.WEST;
			}
			else if (list[rotationIndex + 1].cornerIndex == 3)
			{
				floorIntVector = FloorIntVector2.SOUTH;
			}
		}
		else if (list[0].cornerIndex == 3)
		{
			if (list[rotationIndex + 1].cornerIndex == 1)
			{
				floorIntVector = FloorIntVector2.EAST;
			}
			else if (list[rotationIndex + 1].cornerIndex == 2)
			{
				floorIntVector = FloorIntVector2.SOUTH;
			}
		}
		// The base is the third-highest corner, rounded up to even. For example, 7 becomes 8, and
		// the ceiling is then 8 + minTunnelHeight.
		baseHeight = list[2].height;
		baseHeight += baseHeight % 2;
		ceilingHeight = baseHeight + minTunnelHeight;
		int cornerIndex = 0;
		int cornerIndex2 = 1;
		if (floorIntVector == FloorIntVector2.NORTH)
		{
			cornerIndex = 0;
			cornerIndex2 = 1;
		}
		else if (floorIntVector == FloorIntVector2.EAST)
		{
			cornerIndex = 1;
			cornerIndex2 = 3;
		}
		else if (floorIntVector == FloorIntVector2.SOUTH)
		{
			cornerIndex = 2;
			cornerIndex2 = 3;
		}
		else if (floorIntVector == FloorIntVector2.WEST)
		{
			cornerIndex = 0;
			cornerIndex2 = 2;
		}
		int num = 0;
		bool flag = false;
		bool flag2 = false;
		int num2 = 5;
		while (num < maxTunnelLength)
		{
			FloorIntVector2 floorIntVector2 = startFloorTileLayer.coord + floorIntVector * num;
			FloorTileLayer landLayer = this.floorData.GetLandLayer(floorIntVector2);
			// The scan stops on missing or submerged land, an existing tunnel here or on either
			// side tile, or an occupier reaching below the ceiling.
			if (landLayer == null || landLayer.IsBelowWater() || landLayer.parentTile.HasLayer(FloorTileLayer.Type.TUNNEL) || (landLayer.IsOccupied() && landLayer.lowHeight < ceilingHeight) || this.floorData.GetFloorTile(floorIntVector2 + FloorIntVector2.Rotate(floorIntVector, 1)).HasLayer(FloorTileLayer.Type.TUNNEL) || this.floorData.GetFloorTile(floorIntVector2 + FloorIntVector2.Rotate(floorIntVector, 3)).HasLayer(FloorTileLayer.Type.TUNNEL))
			{
				break;
			}
			// Terrain whose low point is at or above the ceiling counts as covered; after that, a
			// leading edge dipping below base counts as the exit.
			if (landLayer.lowHeight >= ceilingHeight)
			{
				flag2 = true;
			}
			else if (landLayer.upperHeightData[cornerIndex] < baseHeight || landLayer.upperHeightData[cornerIndex2] < baseHeight)
			{
				if (flag2)
				{
					flag = true;
				}
			}
			resultCoords.Add(floorIntVector2);
			// If no covered tile is found within the first num2 + 1 tiles, the scan gives up.
			if (flag || (!flag2 && num == num2))
			{
				break;
			}
			num++;
		}
		return flag;
	}

	public TunnelSegment CreateTunnelSegment(Player player, Tunnel tunnel, TunnelSegmentID tunnelSegmentTypeId, FloorTileLayer layer, FloorIntVector2 rotation, int baseHeight, int ceilingHeight)
	{
		TunnelSegment tunnelSegment = this.CreateEntity<TunnelSegment>((byte)tunnelSegmentTypeId);
		tunnelSegment.OnCreation(player, tunnel, layer, rotation, baseHeight, ceilingHeight);
		this.tunnelSegments.Add(tunnelSegment);
		return tunnelSegment;
	}

	public void DestroyTunnel(Tunnel tunnel)
	{
		this.tunnels.Remove(tunnel);
		this.OnEntityDestroyed(tunnel);
	}

	public void DestroyTunnelSegment(TunnelSegment tunnelSegment)
	{
		this.tunnelSegments.Remove(tunnelSegment);
		this.OnEntityDestroyed(tunnelSegment);
	}

	/// <summary>
	/// Reserves a building site. It adds a prepared dirt path at the flag facing the building, or
	/// collects custom entrance tiles. It marks each base tile that needs to be unoccupied with the
	/// prepared building and its terrain offsets, then tags all collected layers with commandUId.
	/// It dereferences preparedBuilding for every such tile, and it always returns null.
	/// </summary>
	public Building PrepareBuildingSite(Player owner, BuildingID buildingTypeId, FloorTileLayer flagFloorTileLayer, FloorIntVector2 buildingRotation, bool isFlipped, int manualHeightChange, int commandUId, Building preparedBuilding)
	{
		BuildingInfo buildingInfo = buildingTypeId.ToInfo();
		List<FloorTileLayer> layerList = ReusableData.GetLayerList();
		if (buildingInfo.customEntranceDirections.Count == 0)
		{
			flagFloorTileLayer.AddAdditionPreparedLandRoute(LandRouteID.DIRT_PATH, FloorIntVector2.Reverse(buildingRotation), commandUId);
			flagFloorTileLayer.RefreshLandRoute(null, false);
		}
		else
		{
			foreach (FloorIntVector2Direction floorIntVector2Direction in buildingInfo.customEntranceDirections)
			{
				// An x of int.MinValue marks an entrance entry that should be skipped.
				if (floorIntVector2Direction.coord.x != -2147483648)
				{
					FloorIntVector2 entranceOffset = floorIntVector2Direction.coord + floorIntVector2Direction.dir;
					if (isFlipped)
					{
						entranceOffset.Flip();
					}
					entranceOffset.Rotate(buildingRotation.ToRotationInt());
					FloorTile floorTile = this.floorData.GetFloorTile(flagFloorTileLayer.coord + entranceOffset);
					if (floorTile != null)
					{
						FloorTileLayer landLayer = floorTile.GetLandLayer();
						layerList.Add(landLayer);
					}
				}
			}
		}
		int count = buildingInfo.baseOffsets.Count;
		for (int i = 0; i < count; i++)
		{
			BuildingBaseOffset buildingBaseOffset = buildingInfo.baseOffsets[i];
			FloorIntVector2 coord = buildingBaseOffset.coord;
			if (isFlipped)
			{
				coord.Flip();
			}
			coord.Rotate(buildingRotation.ToRotationInt());
			// Base offsets are relative to the building origin, which sits one step from the flag
			// against the rotation.
			coord -= buildingRotation;
			FloorTileLayer floorTileLayer = null;
			this.tempTerrainRequirements.Clear();
			this.tempRequirements.Clear();
			bool flag = buildingBaseOffset.doesNeedUnoccupied;
			using (List<Requirement>.Enumerator enumerator3 = buildingBaseOffset.requirements.GetEnumerator())
			{
				while (enumerator3.MoveNext())
				{
					Requirement item = enumerator3.Current;
					if (item.type == Requirement.Type.Terrain_Type)
					{
						this.tempTerrainRequirements.Add(item);
					}
					else
					{
						this.tempRequirements.Add(item);
					}
					// Mountain mine occupier requirements cancel the unoccupied requirement, so
					// those tiles are not reserved.
					if (item.type == Requirement.Type.Mountain_Mine_Occupier)
					{
						flag = false;
					}
				}
			}
			if (flag)
			{
				FloorIntVector2 floorIntVector = flagFloorTileLayer.coord + coord;
				floorTileLayer = this.floorData.GetLandLayer(floorIntVector);
				if (floorTileLayer != null)
				{
					floorTileLayer.SetPreparedOccupier(preparedBuilding);
					preparedBuilding.tempOccupierData.additionalBaseLayers.Add(floorTileLayer);
					floorTileLayer.SetTerrainOffsets(preparedBuilding.tempOccupierData.isFlipped ? FloorIntVector2.Flip(buildingBaseOffset.coord) : buildingBaseOffset.coord, preparedBuilding.tempOccupierData.rotation.ToRotationInt(), preparedBuilding.tempOccupierData.isFlipped, true, preparedBuilding);
					layerList.Add(floorTileLayer);
				}
			}
		}
		int num = layerList.Count;
		while (num-- > 0)
		{
			layerList[num].AddPreparedOccupationCommandUId(commandUId);
		}
		ReusableData.Release(layerList);
		return null;
	}

	/// <summary>
	/// Reverses PrepareBuildingSite. It must be called with the same type, flag, rotation and flip
	/// so that exactly the same tiles are walked and released.
	/// </summary>
	public void UnprepareBuildingSite(Player owner, BuildingID buildingTypeId, FloorTileLayer flagFloorTileLayer, FloorIntVector2 buildingRotation, bool isFlipped, int manualHeightChange, int commandUId)
	{
		BuildingInfo buildingInfo = buildingTypeId.ToInfo();
		List<FloorTileLayer> layerList = ReusableData.GetLayerList();
		if (buildingInfo.customEntranceDirections.Count == 0)
		{
			flagFloorTileLayer.RemoveAdditionPreparedLandRoute(commandUId);
			flagFloorTileLayer.RefreshLandRoute(null, false);
		}
		else
		{
			foreach (FloorIntVector2Direction floorIntVector2Direction in buildingInfo.customEntranceDirections)
			{
				if (floorIntVector2Direction.coord.x != -2147483648)
				{
					FloorIntVector2 entranceOffset = floorIntVector2Direction.coord + floorIntVector2Direction.dir;
					if (isFlipped)
					{
						entranceOffset.Flip();
					}
					entranceOffset.Rotate(buildingRotation.ToRotationInt());
					FloorTile floorTile = this.floorData.GetFloorTile(flagFloorTileLayer.coord + entranceOffset);
					if (floorTile != null)
					{
						FloorTileLayer landLayer = floorTile.GetLandLayer();
						layerList.Add(landLayer);
					}
				}
			}
		}
		int count = buildingInfo.baseOffsets.Count;
		for (int i = 0; i < count; i++)
		{
			BuildingBaseOffset buildingBaseOffset = buildingInfo.baseOffsets[i];
			FloorIntVector2 coord = buildingBaseOffset.coord;
			if (isFlipped)
			{
				coord.Flip();
			}
			coord.Rotate(buildingRotation.ToRotationInt());
			coord -= buildingRotation;
			FloorTileLayer floorTileLayer = null;
			this.tempTerrainRequirements.Clear();
			this.tempRequirements.Clear();
			bool flag = buildingBaseOffset.doesNeedUnoccupied;
			using (List<Requirement>.Enumerator enumerator3 = buildingBaseOffset.requirements.GetEnumerator())
			{
				while (enumerator3.MoveNext())
				{
					Requirement item = enumerator3.Current;
					if (item.type == Requirement.Type.Terrain_Type)
					{
						this.tempTerrainRequirements.Add(item);
					}
					else
					{
						this.tempRequirements.Add(item);
					}
					if (item.type == Requirement.Type.Mountain_Mine_Occupier)
					{
						flag = false;
					}
				}
			}
			if (flag)
			{
				FloorIntVector2 floorIntVector = flagFloorTileLayer.coord + coord;
				floorTileLayer = this.floorData.GetLandLayer(floorIntVector);
				if (floorTileLayer != null)
				{
					floorTileLayer.UnsetPreparedOccupier();
					floorTileLayer.ClearTerrainOffsets(false);
					layerList.Add(floorTileLayer);
				}
			}
		}
		// RemovePreparedOccupationCommandUId takes no id, so every collected layer is released
		// whatever command tagged it.
		int num = layerList.Count;
		while (num-- > 0)
		{
			layerList[num].RemovePreparedOccupationCommandUId();
		}
		ReusableData.Release(layerList);
	}
}
