/*
 * Validates and builds road bridges, track bridges and tunnels on the layered floor grid, and
 * reserves or releases building sites before construction. IsValidTrackBridge, ValidateRoadBridge
 * and IsValidTunnel report their results through ref and out parameters; ValidateRoadBridge also
 * queues pooled corner-height adjustments in validityResult for the caller to apply. The Create
 * methods build entities through CreateEntity, run OnCreation and add them to the game's per-type
 * lists. The Destroy methods remove an entity from its list before calling OnEntityDestroyed.
 * CreateBridge repeats IsValidTrackBridge's walk over the rotated base offsets but does no checks
 * of its own. PrepareBuildingSite and UnprepareBuildingSite mirror each other over the same
 * entrance and base-offset tiles, tagging or untagging them with a command uid.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

public partial class Game
{
	/// <summary>
	/// Checks each base-offset tile of a track bridge at proposedHeight and returns false at the
	/// first failure, with validityResult.type set to the reason. For supported bridges,
	/// currentBridgeSupportHeight is reset for each offset, so on success it holds the tallest
	/// support of the last offset checked.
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
			// Rotates the offset in place so the footprint follows the bridge's orientation before
			// it is added to the start coordinate.
			coord.Rotate(rotation.ToRotationInt());
			FloorTileLayer floorTileLayer = null;
			this.tempTerrainRequirements.Clear();
			this.tempRequirements.Clear();
			FloorIntVector2 tileCoord = startFloorTileLayer.coord + coord;
			// Uses the highest solid layer below the proposed deck height; a null here is reported
			// as off the map.
			floorTileLayer = floorData.GetSolidFloorTileLayerBelow(tileCoord, proposedHeight);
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
			// The reverse rotation maps each world corner j back to the offset's own corner index,
			// because heightChanges is defined for the unrotated bridge.
			for (int j = 0; j < 4; j++)
			{
				FloorIntVector2 reverseRotation = FloorIntVector2.Reverse(rotation);
				int offsetCornerIndex = FloorIntVector2.AdvanceCornerIndex(j, reverseRotation.ToAltRotationInt());
				int heightChange = bridgeBaseOffset.heightChanges[offsetCornerIndex];
				// The deck height at a corner is proposedHeight plus that corner's heightChange.
				// For example, 10 + (-2) = 8 fails against a water corner at 9.
				if (proposedHeight + heightChange < topWaterLayer.upperHeightData[j])
				{
					validityResult.type = ValidityResultType.Bridge_Below_Water;
					validityResult.coord = floorTileLayer.coord;
					return false;
				}
			}
			for (int k = 0; k < 4; k++)
			{
				FloorIntVector2 reverseRotation = FloorIntVector2.Reverse(rotation);
				int offsetCornerIndex = FloorIntVector2.AdvanceCornerIndex(k, reverseRotation.ToAltRotationInt());
				int heightChange = bridgeBaseOffset.heightChanges[offsetCornerIndex];
				// Applies the same corner-by-corner test as the water check, but against the land
				// surface, so the deck can never cut into the ground.
				if (proposedHeight + heightChange < landLayer.upperHeightData[k])
				{
					validityResult.type = ValidityResultType.Bridge_Below_Land;
					validityResult.coord = floorTileLayer.coord;
					return false;
				}
			}
			Bridge bridge;
			// A supported bridge on the layer above blocks the tile outright. An unsupported one
			// is allowed only if it sits at least trackHeightLeewayNeeded above the new deck: with
			// the layer above at 20, proposed height 14 and leeway 6, the gap of 6 passes.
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
			// A heightOccupation of -1 or less means nothing stands on the layer. Otherwise the
			// deck at every corner must clear topHeight + heightOccupation: with topHeight 4,
			// occupation 3 and deck 6, the gap is 2 < 3 and the check fails.
			if (floorTileLayer.heightOccupation > -1)
			{
				for (int l = 0; l < 4; l++)
				{
					FloorIntVector2 reverseRotation = FloorIntVector2.Reverse(rotation);
					int offsetCornerIndex = FloorIntVector2.AdvanceCornerIndex(l, reverseRotation.ToAltRotationInt());
					int heightChange = bridgeBaseOffset.heightChanges[offsetCornerIndex];
					if (proposedHeight + heightChange - floorTileLayer.topHeight < floorTileLayer.heightOccupation)
					{
						validityResult.type = ValidityResultType.Bridge_Not_Enough_Space_Below;
						validityResult.coord = floorTileLayer.coord;
						return false;
					}
				}
			}
			if (isSupported)
			{
				// Supports need free footing, but flags and trees do not count as blocking
				// occupiers.
				if (floorTileLayer.IsOccupied() && floorTileLayer.occupier.type != EntityInfo.Type.FLAG && !(floorTileLayer.occupier is Tree))
				{
					validityResult.type = ValidityResultType.Tile_Occupied;
					validityResult.coord = floorTileLayer.coord;
					validityResult.entityUId = ((floorTileLayer.occupier != null) ? floorTileLayer.occupier.uid : -1);
					return false;
				}
				if (floorTileLayer.type == FloorTileLayer.Type.BRIDGE)
				{
					return false;
				}
				// Support height is the deck height minus the ground corner, maxed over the four
				// corners. With proposed 12, heightChange 0 and ground corners 2, 3, 4, 5, the
				// supports are 10, 9, 8, 7 and the tallest is 10; a limit of 8 fails.
				// isElevatedRailUnrestricted removes the limit.
				currentBridgeSupportHeight = 0;
				int maxSupportHeight = this.codex.globalInfo.maxBridgeSupportHeight;
				if (this.isElevatedRailUnrestricted)
				{
					maxSupportHeight = int.MaxValue;
				}
				for (int m = 0; m < 4; m++)
				{
					FloorIntVector2 reverseRotation = FloorIntVector2.Reverse(rotation);
					int offsetCornerIndex = FloorIntVector2.AdvanceCornerIndex(m, reverseRotation.ToAltRotationInt());
					int heightChange = bridgeBaseOffset.heightChanges[offsetCornerIndex];
					int supportHeight = proposedHeight + heightChange - floorTileLayer.upperHeightData[m];
					if (supportHeight > currentBridgeSupportHeight)
					{
						currentBridgeSupportHeight = supportHeight;
					}
					// Tested inside the corner loop, so the first corner that pushes the running
					// maximum over the limit ends validation.
					if (currentBridgeSupportHeight > maxSupportHeight)
					{
						validityResult.type = ValidityResultType.Bridge_Too_High_For_Supports;
						return false;
					}
				}
				if (landLayer.HasAnyLandRoutes())
				{
					// A support must not cut off an existing path: each inaccessible direction is
					// rotated, reversed and checked against the land layer's path neighbours.
					foreach (FloorIntVector2 inaccessibleDirection in bridgeBaseOffset.inaccessibleNeighbourDirections)
					{
						FloorIntVector2 neighbourDirection = FloorIntVector2.Reverse(FloorIntVector2.Rotate(inaccessibleDirection, rotation));
						if (landLayer.HasPathNeighbour(neighbourDirection))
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
	/// Snaps the drag from start to end onto its dominant axis and takes the deck height from the
	/// start tile's edge facing the drag. It scans the tiles between the two ends for obstructions,
	/// then checks that the start and end corners can be moved to deck height. Adjustments go into
	/// validityResult.layerAdjustments and preview entries into resultBridgeSegmentLayerResults. A
	/// drag whose |x| equals |y|, including a zero drag, picks no axis and ends as
	/// RoadBridge_Invalid, unless the end layer is fully below water.
	/// </summary>
	public void ValidateRoadBridge(Player player, RoadBridgeID roadBridgeTypeId, FloorTileLayer startFloorTileLayer, FloorTileLayer endFloorTileLayer, bool isTemp, int fixedYChange, out int resultHeight, out FloorTileLayer resultEndLayer, ref List<RoadBridgeSegmentLayerResult> resultBridgeSegmentLayerResults, ref ValidityResult validityResult)
	{
		resultHeight = 0;
		resultEndLayer = endFloorTileLayer;
		resultBridgeSegmentLayerResults.Clear();
		validityResult.Reset();
		RoadBridgeInfo roadBridgeInfo = roadBridgeTypeId.ToInfo();
		// A maxLength of 0 or less means unlimited. Otherwise the span is allowed one extra tile
		// because it includes the end tile: a maxLength of 5 clamps the drag to 6, which leaves 5
		// intermediate tiles.
		int maxSpanLength = int.MaxValue;
		int minLength = roadBridgeInfo.minLength;
		if (roadBridgeInfo.maxLength > 0)
		{
			maxSpanLength = roadBridgeInfo.maxLength + 1;
		}
		int unitHeightLeewayNeeded = FloorData.unitHeightLeewayNeeded;
		int lowerHeightOccupation = roadBridgeInfo.lowerHeightOccupation;
		// Limits how far the end tile's average height may differ from the deck.
		int maxEndAdjust = 8;
		FloorIntVector2 dragVector = endFloorTileLayer.coord - startFloorTileLayer.coord;
		bool hasAxis = false;
		int bridgeHeight = -1;
		List<int> startLayerAdjustCorners = new List<int>();
		List<int> endLayerAdjustCorners = new List<int>();
		new List<int>();
		this.tempErrorCoordHash.Clear();
		FloorIntVector2 stepDirection = default(FloorIntVector2);
		int spanLength = 0;
		// Each drag component is clamped separately, before the dominant axis is chosen.
		if (dragVector.x > maxSpanLength)
		{
			dragVector.x = maxSpanLength;
		}
		if (dragVector.x < -maxSpanLength)
		{
			dragVector.x = -maxSpanLength;
		}
		if (dragVector.y > maxSpanLength)
		{
			dragVector.y = maxSpanLength;
		}
		if (dragVector.y < -maxSpanLength)
		{
			dragVector.y = -maxSpanLength;
		}
		// Dragging toward negative x uses start corners 0 and 2 and end corners 1 and 3; the four
		// branches together show corners 0 and 1 on the negative-y edge and 0 and 2 on the
		// negative-x edge. The deck starts from the higher of the two start corners.
		if (Mathf.Abs(dragVector.x) > Mathf.Abs(dragVector.y) && dragVector.x < 0)
		{
			dragVector.y = 0;
			// The end is re-read as the land layer at the snapped end coordinate, so it can differ
			// from endFloorTileLayer.
			resultEndLayer = floorData.GetFloorTile(startFloorTileLayer.coord + dragVector).GetLandLayer();
			startLayerAdjustCorners.Add(0);
			startLayerAdjustCorners.Add(2);
			bridgeHeight = Mathf.Max(startFloorTileLayer.upperHeightData[0], startFloorTileLayer.upperHeightData[2]);
			endLayerAdjustCorners.Add(1);
			endLayerAdjustCorners.Add(3);
			hasAxis = true;
			stepDirection.x = -1;
			stepDirection.y = 0;
			spanLength = -dragVector.x;
		}
		else if (Mathf.Abs(dragVector.x) > Mathf.Abs(dragVector.y) && dragVector.x > 0)
		{
			dragVector.y = 0;
			resultEndLayer = floorData.GetFloorTile(startFloorTileLayer.coord + dragVector).GetLandLayer();
			startLayerAdjustCorners.Add(3);
			startLayerAdjustCorners.Add(1);
			bridgeHeight = Mathf.Max(startFloorTileLayer.upperHeightData[1], startFloorTileLayer.upperHeightData[3]);
			endLayerAdjustCorners.Add(0);
			endLayerAdjustCorners.Add(2);
			hasAxis = true;
			stepDirection.x = 1;
			stepDirection.y = 0;
			spanLength = dragVector.x;
		}
		else if (Mathf.Abs(dragVector.y) > Mathf.Abs(dragVector.x) && dragVector.y > 0)
		{
			dragVector.x = 0;
			resultEndLayer = floorData.GetFloorTile(startFloorTileLayer.coord + dragVector).GetLandLayer();
			startLayerAdjustCorners.Add(1);
			startLayerAdjustCorners.Add(0);
			bridgeHeight = Mathf.Max(startFloorTileLayer.upperHeightData[0], startFloorTileLayer.upperHeightData[1]);
			endLayerAdjustCorners.Add(2);
			endLayerAdjustCorners.Add(3);
			hasAxis = true;
			stepDirection.x = 0;
			stepDirection.y = 1;
			spanLength = dragVector.y;
		}
		else if (Mathf.Abs(dragVector.y) > Mathf.Abs(dragVector.x) && dragVector.y < 0)
		{
			dragVector.x = 0;
			resultEndLayer = floorData.GetFloorTile(startFloorTileLayer.coord + dragVector).GetLandLayer();
			startLayerAdjustCorners.Add(3);
			startLayerAdjustCorners.Add(2);
			bridgeHeight = Mathf.Max(startFloorTileLayer.upperHeightData[2], startFloorTileLayer.upperHeightData[3]);
			endLayerAdjustCorners.Add(0);
			endLayerAdjustCorners.Add(1);
			hasAxis = true;
			stepDirection.x = 0;
			stepDirection.y = -1;
			spanLength = -dragVector.y;
		}
		if (resultEndLayer.IsFullyBelowWater())
		{
			Debug.LogFormat("error A - fully below water", Array.Empty<object>());
			validityResult.type = ValidityResultType.RoadBridge_CantAdjustEnd;
			return;
		}
		// The deck is raised by 2 and by fixedYChange, then rounded down to even. For example,
		// start corners 6 and 7 with fixedYChange 0 give 7 + 2 = 9, then 8. The result is never
		// lower than seaLevel + 2.
		bridgeHeight += 2;
		if (hasAxis)
		{
			bridgeHeight += fixedYChange;
			bridgeHeight -= bridgeHeight % 2;
			if (bridgeHeight < FloorData.seaLevel + 2)
			{
				bridgeHeight = FloorData.seaLevel + 2;
			}
			// The start corners are queued here, before any of the checks below, so a failing
			// result can still carry them.
			using (List<int>.Enumerator enumerator = startLayerAdjustCorners.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					int cornerIndex = enumerator.Current;
					FloorTileLayerAdjustment layerAdjustment = ReusableData.GetLayerAdjustment();
					layerAdjustment.layer = startFloorTileLayer;
					layerAdjustment.cornerIndex = cornerIndex;
					layerAdjustment.height = bridgeHeight;
					layerAdjustment.isDoNeighbours = true;
					validityResult.layerAdjustments.Add(layerAdjustment);
				}
			}
			bool isUnblocked = true;
			FloorIntVector2 segmentCoord = startFloorTileLayer.coord + stepDirection;
			int segmentCount = 0;
			if (spanLength > maxSpanLength)
			{
				spanLength = maxSpanLength;
			}
			FloorTileLayer floorTileLayer = null;
			// This visits only the spanLength - 1 tiles strictly between start and end.
			for (; segmentCount < spanLength - 1; segmentCount++)
			{
				FloorTile floorTile = floorData.GetFloorTile(segmentCoord);
				int i = 0;
				while (i < floorTile.layers.Count)
				{
					floorTileLayer = floorTile.layers[i];
					bool isLayerClear = true;
					// A layer reaching above the clearance line (deck minus lowerHeightOccupation)
					// must be cleared. With deck 10 and occupation 3 the line is 7, so a layer at
					// average 6 plus occupation 2 reaches 8 and is tested. Occupied or routed
					// layers block; otherwise all four corners must be lowerable to the line.
					if (floorTileLayer.avgUpperHeight + floorTileLayer.heightOccupation > bridgeHeight - lowerHeightOccupation)
					{
						if (floorTileLayer.IsOccupied() || floorTileLayer.HasAnyLandRoutes())
						{
							isLayerClear = false;
							validityResult.layers.Add(floorTileLayer);
						}
						else
						{
							int testHeight = bridgeHeight - lowerHeightOccupation;
							if (!floorTileLayer.CanAdjustCornerHeight(player, 0, testHeight, null, null, 0, false) || !floorTileLayer.CanAdjustCornerHeight(player, 1, testHeight, null, null, 0, false) || !floorTileLayer.CanAdjustCornerHeight(player, 2, testHeight, null, null, 0, false) || !floorTileLayer.CanAdjustCornerHeight(player, 3, testHeight, null, null, 0, false))
							{
								isLayerClear = false;
							}
						}
					}
					else if (floorTileLayer.type != FloorTileLayer.Type.LAND && floorTileLayer.topHeight > bridgeHeight && floorTileLayer.lowHeight <= bridgeHeight + unitHeightLeewayNeeded)
					{
						isLayerClear = false;
					}
					if (floorTileLayer.type == FloorTileLayer.Type.LAND)
					{
						// These first-pass preview entries are cleared before the second pass
						// rebuilds the list.
						resultBridgeSegmentLayerResults.Add(new RoadBridgeSegmentLayerResult
						{
							coord = floorTileLayer.coord,
							height = floorTileLayer.topHeight,
							isError = (!isLayerClear || floorTile.owner != player)
						});
					}
					if (!isLayerClear)
					{
						// Records blocked coordinates so that the second pass can flag the
						// matching segment entries as errors.
						this.tempErrorCoordHash.Add(floorTileLayer.coord);
						isUnblocked = false;
					}
					i++;
				}
				segmentCoord += stepDirection;
			}
			// segmentCount ends at spanLength - 1 and spanLength is capped at maxSpanLength, so this check cannot trigger.
			if (segmentCount >= maxSpanLength)
			{
				validityResult.type = ValidityResultType.RoadBridge_TooLong;
				return;
			}
			// segmentCount counts the intermediate tiles, so minLength counts only the span without start
			// and end.
			if (segmentCount < minLength)
			{
				validityResult.type = ValidityResultType.RoadBridge_TooShort;
				return;
			}
			// Each start corner must be adjustable to the exact deck height.
			for (int j = 0; j < startLayerAdjustCorners.Count; j++)
			{
				if (!startFloorTileLayer.CanAdjustCornerHeight(player, startLayerAdjustCorners[j], bridgeHeight, null, null, 0, false))
				{
					validityResult.type = ValidityResultType.RoadBridge_CantAdjustStart;
					return;
				}
			}
			// Occupancy and ownership do not depend on k, so they can only fail on the first pass;
			// later passes re-check the corner height and queue one adjustment per end corner.
			for (int k = 0; k < endLayerAdjustCorners.Count; k++)
			{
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
				if (!resultEndLayer.CanAdjustCornerHeight(player, endLayerAdjustCorners[k], bridgeHeight, null, null, 0, false))
				{
					Debug.LogFormat("error B: bridgeHeight: {0}, endLayerAdjustCorners[i]: {1}", new object[]
					{
						bridgeHeight,
						endLayerAdjustCorners[k]
					});
					validityResult.type = ValidityResultType.RoadBridge_CantAdjustEnd;
					return;
				}
				// Compares against the end tile's average height: with deck 12 and average 3 the
				// difference is 9 > 8, so the end cannot be adjusted.
				if (Mathf.Abs(bridgeHeight - resultEndLayer.avgUpperHeight) > maxEndAdjust)
				{
					Debug.LogFormat("error C: bridgeHeight: {0}, resultEndLayer.avgUpperHeight: {1}, maxEndAdjust: {2}", new object[]
					{
						bridgeHeight,
						resultEndLayer.avgUpperHeight,
						maxEndAdjust
					});
					validityResult.type = ValidityResultType.RoadBridge_CantAdjustEnd;
					return;
				}
				FloorTileLayerAdjustment layerAdjustment2 = ReusableData.GetLayerAdjustment();
				layerAdjustment2.layer = resultEndLayer;
				layerAdjustment2.cornerIndex = endLayerAdjustCorners[k];
				layerAdjustment2.height = bridgeHeight;
				layerAdjustment2.isDoNeighbours = true;
				validityResult.layerAdjustments.Add(layerAdjustment2);
			}
			// On the end tile, the corner indices used for the start edge lie on its far side from
			// the span. Any of those corners at or below sea level is raised to seaLevel + 1.
			for (int l = 0; l < startLayerAdjustCorners.Count; l++)
			{
				if (resultEndLayer.upperHeightData[startLayerAdjustCorners[l]] <= FloorData.seaLevel)
				{
					FloorTileLayerAdjustment layerAdjustment3 = ReusableData.GetLayerAdjustment();
					layerAdjustment3.layer = resultEndLayer;
					layerAdjustment3.cornerIndex = startLayerAdjustCorners[l];
					layerAdjustment3.height = FloorData.seaLevel + 1;
					layerAdjustment3.isDoNeighbours = true;
					validityResult.layerAdjustments.Add(layerAdjustment3);
				}
			}
			// The second pass restarts at the first intermediate tile and rebuilds the preview
			// with every segment at deck height.
			segmentCoord = startFloorTileLayer.coord + stepDirection;
			resultBridgeSegmentLayerResults.Clear();
			segmentCount = 0;
			bool isOutsideTerritory = false;
			resultBridgeSegmentLayerResults.Clear();
			for (; segmentCount < spanLength - 1; segmentCount++)
			{
				FloorTile floorTile2 = floorData.GetFloorTile(segmentCoord);
				if (floorTile2.owner != player)
				{
					isOutsideTerritory = true;
				}
				if (segmentCoord != startFloorTileLayer.coord && segmentCoord != resultEndLayer.coord)
				{
					FloorTileLayer landLayer = floorTile2.GetLandLayer();
					// Land is cut only when its top reaches the deck. Its corners above the
					// clearance line are then lowered to that line: with deck 10 and occupation 3,
					// corners 10, 9, 6, 5 queue cuts to 7 for the first two. isDoNeighbours is
					// false here, unlike the start and end adjustments.
					if (landLayer.topHeight >= bridgeHeight)
					{
						for (int m = 0; m < 4; m++)
						{
							if (landLayer.upperHeightData[m] > bridgeHeight - lowerHeightOccupation)
							{
								FloorTileLayerAdjustment layerAdjustment4 = ReusableData.GetLayerAdjustment();
								layerAdjustment4.layer = landLayer;
								layerAdjustment4.cornerIndex = m;
								layerAdjustment4.height = bridgeHeight - lowerHeightOccupation;
								layerAdjustment4.isDoNeighbours = false;
								validityResult.layerAdjustments.Add(layerAdjustment4);
							}
						}
					}
				}
				resultBridgeSegmentLayerResults.Add(new RoadBridgeSegmentLayerResult
				{
					coord = segmentCoord,
					height = bridgeHeight,
					isError = this.tempErrorCoordHash.Contains(segmentCoord)
				});
				segmentCoord += stepDirection;
			}
			// A blockage is reported before a territory problem. resultHeight is set only once
			// both checks pass.
			if (!isUnblocked)
			{
				validityResult.type = ValidityResultType.RoadBridge_BlockedByOccupier;
				return;
			}
			if (isOutsideTerritory)
			{
				validityResult.type = ValidityResultType.Outside_Territory;
				return;
			}
			resultHeight = bridgeHeight;
			if (segmentCount > maxSpanLength)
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
	/// Takes the segment results and adjustments in the shapes ValidateRoadBridge produces, and
	/// passes isAutoConstruction on to OnCreation.
	/// </summary>
	public RoadBridge CreateRoadBridge(Player player, RoadBridgeID roadBridgeTypeId, FloorIntVector2 direction, List<RoadBridgeSegmentLayerResult> layerHeights, List<FloorTileLayerAdjustment> layerAdjustments, bool isAutoConstruction)
	{
		RoadBridge roadBridge = this.CreateEntity<RoadBridge>((byte)roadBridgeTypeId);
		roadBridge.OnCreation(player, direction, layerHeights, layerAdjustments, isAutoConstruction);
		this.roadBridges.Add(roadBridge);
		return roadBridge;
	}

	/// <summary>
	/// Segments are tracked in their own list, apart from the parent road bridge they are created
	/// with.
	/// </summary>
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
	/// For each rotated base offset, adds a bridge layer at the given height to the tile that holds
	/// that offset's land layer. The offset index i is passed so that each layer knows its place in
	/// the footprint. For supported bridges it also collects support records and bans the offset's
	/// inaccessible neighbour directions. GetLandLayer's result is used without a null check.
	/// </summary>
	public Bridge CreateBridge(Player player, BridgeID bridgeTypeId, FloorTileLayer landLayer, int height, FloorIntVector2 rotation, bool isSupported)
	{
		FloorTile floorTile = this.floorData.GetFloorTile(landLayer.coord);
		Bridge bridge = this.CreateEntity<Bridge>((byte)bridgeTypeId);
		List<FloorTileLayer> bridgeLayers = new List<FloorTileLayer>();
		List<BridgeSupport> bridgeSupports = null;
		if (isSupported)
		{
			bridgeSupports = new List<BridgeSupport>();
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
			FloorIntVector2 tileCoord = landLayer.coord + coord;
			floorTileLayer = this.floorData.GetLandLayer(tileCoord);
			FloorTileLayer bridgeLayer = floorTileLayer.parentTile.AddBridgeLayer(bridgeTypeId, rotation, i, height, 4);
			bridgeLayers.Add(bridgeLayer);
			if (isSupported)
			{
				foreach (BridgeBaseOffsetSupportInfo bridgeBaseOffsetSupportInfo in bridgeBaseOffset.supports)
				{
					bridgeSupports.Add(new BridgeSupport
					{
						id = bridgeBaseOffsetSupportInfo.id,
						cornerIndex = bridgeBaseOffsetSupportInfo.cornerIndex,
						offsetPos = bridgeBaseOffsetSupportInfo.offset,
						layer = bridgeLayer,
						belowLayer = floorTileLayer,
						heightChange = bridgeBaseOffsetSupportInfo.heightChange,
						inaccessibleNeighbours = ((bridgeBaseOffset.inaccessibleNeighbourDirections == null) ? null : new HashSet<FloorIntVector2>(bridgeBaseOffset.inaccessibleNeighbourDirections, FloorIntVector2IDComparer.instance))
					});
				}
				// Each direction is rotated to the bridge's orientation, banned on the land layer
				// beneath, and followed by a floor refresh.
				foreach (FloorIntVector2 inaccessibleDirection in bridgeBaseOffset.inaccessibleNeighbourDirections)
				{
					FloorIntVector2 fromId = FloorIntVector2.Rotate(inaccessibleDirection, rotation);
					floorTileLayer.AddBannedNeighbourDirection(fromId);
					floorTileLayer.OnChanged(FloorTileLayerRender.RefreshTypes.FLOOR, false);
				}
			}
		}
		bridge.OnCreation(player, bridgeLayers, rotation, isSupported, bridgeSupports);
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
	/// Picks a tunnel direction from the start tile's slope, then walks along it for up to
	/// maxTunnelLength tiles and collects their coordinates. The result is true only if the walk
	/// reaches a covered stretch that is later followed by a dip below the base height.
	/// resultCoords is filled even when the result is false.
	/// </summary>
	public bool IsValidTunnel(Player player, TunnelID tunnelTypeId, FloorTileLayer startFloorTileLayer, int rotationIndex, ref List<FloorIntVector2> resultCoords, out int baseHeight, out int ceilingHeight)
	{
		List<FloorTileLayerCornerHeight> cornerHeights = ReusableData.tempTunnelValidationCornerHeights;
		cornerHeights.Clear();
		int minTunnelHeight = this.codex.globalInfo.minTunnelHeight;
		int maxTunnelLength = this.codex.globalInfo.maxTunnelLength;
		resultCoords.Clear();
		cornerHeights.Clear();
		for (int i = 0; i < 4; i++)
		{
			cornerHeights.Add(new FloorTileLayerCornerHeight
			{
				cornerIndex = i,
				height = startFloorTileLayer.upperHeightData[i]
			});
		}
		// Sorts the corners by height, highest first. List.Sort is not stable, so the order of
		// corners with equal heights can vary.
		cornerHeights.Sort(delegate(FloorTileLayerCornerHeight c1, FloorTileLayerCornerHeight c2)
		{
			return c2.height.CompareTo(c1.height);
		});
		FloorIntVector2 tunnelDirection = FloorIntVector2.NORTH;
		// The highest corner and the corner at position rotationIndex + 1 choose the direction.
		// With heights 8, 7, 5, 4 for corners 0 to 3 and rotationIndex 0, the pair is 0 and 1,
		// which gives NORTH. A diagonal pair leaves the NORTH default.
		if (cornerHeights[0].cornerIndex == 0)
		{
			if (cornerHeights[rotationIndex + 1].cornerIndex == 1)
			{
				tunnelDirection = FloorIntVector2.NORTH;
			}
			else if (cornerHeights[rotationIndex + 1].cornerIndex == 2)
			{
				tunnelDirection = FloorIntVector2.WEST;
			}
		}
		else if (cornerHeights[0].cornerIndex == 1)
		{
			if (cornerHeights[rotationIndex + 1].cornerIndex == 0)
			{
				tunnelDirection = FloorIntVector2.NORTH;
			}
			else if (cornerHeights[rotationIndex + 1].cornerIndex == 3)
			{
				tunnelDirection = FloorIntVector2.EAST;
			}
		}
		else if (cornerHeights[0].cornerIndex == 2)
		{
			if (cornerHeights[rotationIndex + 1].cornerIndex == 0)
			{
				tunnelDirection = FloorIntVector2.WEST;
			}
			else if (cornerHeights[rotationIndex + 1].cornerIndex == 3)
			{
				tunnelDirection = FloorIntVector2.SOUTH;
			}
		}
		else if (cornerHeights[0].cornerIndex == 3)
		{
			if (cornerHeights[rotationIndex + 1].cornerIndex == 1)
			{
				tunnelDirection = FloorIntVector2.EAST;
			}
			else if (cornerHeights[rotationIndex + 1].cornerIndex == 2)
			{
				tunnelDirection = FloorIntVector2.SOUTH;
			}
		}
		// The base is the third-highest corner rounded up to even, so 5 becomes 6; the ceiling
		// sits minTunnelHeight above the base.
		baseHeight = cornerHeights[2].height;
		baseHeight += baseHeight % 2;
		ceilingHeight = baseHeight + minTunnelHeight;
		int cornerIndex = 0;
		int cornerIndex2 = 1;
		// Selects the two corners on the tile edge shared by the chosen direction, which are used
		// below to detect the exit dip.
		if (tunnelDirection == FloorIntVector2.NORTH)
		{
			cornerIndex = 0;
			cornerIndex2 = 1;
		}
		else if (tunnelDirection == FloorIntVector2.EAST)
		{
			cornerIndex = 1;
			cornerIndex2 = 3;
		}
		else if (tunnelDirection == FloorIntVector2.SOUTH)
		{
			cornerIndex = 2;
			cornerIndex2 = 3;
		}
		else if (tunnelDirection == FloorIntVector2.WEST)
		{
			cornerIndex = 0;
			cornerIndex2 = 2;
		}
		int tileIndex = 0;
		bool hasExit = false;
		bool isCovered = false;
		int maxUncoveredIndex = 5;
		while (tileIndex < maxTunnelLength)
		{
			FloorIntVector2 tileCoord = startFloorTileLayer.coord + tunnelDirection * tileIndex;
			FloorTileLayer landLayer = this.floorData.GetLandLayer(tileCoord);
			// The walk stops before adding the tile if there is no land layer, if the land is
			// below water, if a tunnel layer is already present, or if an occupied layer starts
			// below the ceiling. It also stops if a tunnel is on either side neighbour, found by
			// rotating the direction by 1 and 3.
			if (landLayer == null || landLayer.IsBelowWater() || landLayer.parentTile.HasLayer(FloorTileLayer.Type.TUNNEL) || (landLayer.IsOccupied() && landLayer.lowHeight < ceilingHeight) || this.floorData.GetFloorTile(tileCoord + FloorIntVector2.Rotate(tunnelDirection, 1)).HasLayer(FloorTileLayer.Type.TUNNEL) || this.floorData.GetFloorTile(tileCoord + FloorIntVector2.Rotate(tunnelDirection, 3)).HasLayer(FloorTileLayer.Type.TUNNEL))
			{
				break;
			}
			// A tile is covered when the land layer's bottom is at or above the ceiling. An exit
			// counts only after some covered tile has been seen.
			if (landLayer.lowHeight >= ceilingHeight)
			{
				isCovered = true;
			}
			else if (landLayer.upperHeightData[cornerIndex] < baseHeight || landLayer.upperHeightData[cornerIndex2] < baseHeight)
			{
				if (isCovered)
				{
					hasExit = true;
				}
			}
			resultCoords.Add(tileCoord);
			// If no covered tile is found within the first maxUncoveredIndex + 1 tiles, the scan gives up.
			if (hasExit || (!isCovered && tileIndex == maxUncoveredIndex))
			{
				break;
			}
			tileIndex++;
		}
		return hasExit;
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
	/// Reserves a building site ahead of construction. Without custom entrances, it adds a prepared
	/// dirt path on the flag layer facing the building. With custom entrances, it collects the
	/// entrance tiles' land layers instead. Base offsets that need to be unoccupied get
	/// preparedBuilding as their prepared occupier and terrain offsets. Every collected layer is
	/// then tagged with commandUId.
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
				// Entries whose x is int.MinValue are skipped.
				if (floorIntVector2Direction.coord.x != -2147483648)
				{
					FloorIntVector2 entranceOffset = floorIntVector2Direction.coord + floorIntVector2Direction.dir;
					if (isFlipped)
					{
						// The entrance offset is flipped before it is rotated, the same order used
						// for base offsets below.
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
			// Offsets are measured from one step opposite buildingRotation from the flag. With
			// rotation (0,1), base offset (0,0) lands on flag + (0,-1).
			coord -= buildingRotation;
			FloorTileLayer floorTileLayer = null;
			this.tempTerrainRequirements.Clear();
			this.tempRequirements.Clear();
			bool needUnoccupied = buildingBaseOffset.doesNeedUnoccupied;
			using (List<Requirement>.Enumerator enumerator3 = buildingBaseOffset.requirements.GetEnumerator())
			{
				while (enumerator3.MoveNext())
				{
					Requirement requirement = enumerator3.Current;
					if (requirement.type == Requirement.Type.Terrain_Type)
					{
						this.tempTerrainRequirements.Add(requirement);
					}
					else
					{
						this.tempRequirements.Add(requirement);
					}
					// A Mountain_Mine_Occupier requirement overrides doesNeedUnoccupied, so that
					// offset is not reserved.
					if (requirement.type == Requirement.Type.Mountain_Mine_Occupier)
					{
						needUnoccupied = false;
					}
				}
			}
			if (needUnoccupied)
			{
				FloorIntVector2 tileCoord = flagFloorTileLayer.coord + coord;
				floorTileLayer = this.floorData.GetLandLayer(tileCoord);
				if (floorTileLayer != null)
				{
					floorTileLayer.SetPreparedOccupier(preparedBuilding);
					preparedBuilding.tempOccupierData.additionalBaseLayers.Add(floorTileLayer);
					// Terrain offsets use the unrotated base coordinate together with the flip and
					// rotation stored in preparedBuilding.tempOccupierData, not the method's
					// arguments, so that data must already be set.
					floorTileLayer.SetTerrainOffsets(preparedBuilding.tempOccupierData.isFlipped ? FloorIntVector2.Flip(buildingBaseOffset.coord) : buildingBaseOffset.coord, preparedBuilding.tempOccupierData.rotation.ToRotationInt(), preparedBuilding.tempOccupierData.isFlipped, true, preparedBuilding);
					layerList.Add(floorTileLayer);
				}
			}
		}
		// Tags every collected layer, then returns the pooled list; layerList must not be used
		// after Release.
		int layerIndex = layerList.Count;
		while (layerIndex-- > 0)
		{
			layerList[layerIndex].AddPreparedOccupationCommandUId(commandUId);
		}
		ReusableData.Release(layerList);
		return null;
	}

	/// <summary>
	/// Undoes PrepareBuildingSite. It must be given the same building type, flag, rotation and flip
	/// so that it visits the same tiles. The dirt path is removed by commandUId, prepared occupiers
	/// and terrain offsets are cleared, and each layer's prepared command uid is removed.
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
			bool needUnoccupied = buildingBaseOffset.doesNeedUnoccupied;
			using (List<Requirement>.Enumerator enumerator3 = buildingBaseOffset.requirements.GetEnumerator())
			{
				while (enumerator3.MoveNext())
				{
					Requirement requirement = enumerator3.Current;
					if (requirement.type == Requirement.Type.Terrain_Type)
					{
						this.tempTerrainRequirements.Add(requirement);
					}
					else
					{
						this.tempRequirements.Add(requirement);
					}
					if (requirement.type == Requirement.Type.Mountain_Mine_Occupier)
					{
						needUnoccupied = false;
					}
				}
			}
			if (needUnoccupied)
			{
				FloorIntVector2 tileCoord = flagFloorTileLayer.coord + coord;
				floorTileLayer = this.floorData.GetLandLayer(tileCoord);
				if (floorTileLayer != null)
				{
					floorTileLayer.UnsetPreparedOccupier();
					floorTileLayer.ClearTerrainOffsets(false);
					layerList.Add(floorTileLayer);
				}
			}
		}
		int layerIndex = layerList.Count;
		while (layerIndex-- > 0)
		{
			layerList[layerIndex].RemovePreparedOccupationCommandUId();
		}
		ReusableData.Release(layerList);
	}
}
