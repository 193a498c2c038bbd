/*
 * Moves an entity across floor tile layers along a queued route, and keeps its tile, occupancy,
 * visibility and speed in step with its position. SetFloorTileLayerSequence turns a list of layers
 * into pooled sub-locations, and each one is dequeued in turn as the current target. CustomUpdate
 * advances pos2 by movement times finalSpeedFactor on every call. It switches layer whenever the
 * position enters a new tile and takes the next target once the current one is passed. When the
 * queue runs dry the entity is told it has arrived. Deserialise restores saved state, which
 * OnPostDeserialise then turns back into live layers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class EntityLocomotorData : EntityDataComponent
{
	public FloorVector2 movement = new FloorVector2(0f, 0f);

	public FloorIntVector2 movementDir = new FloorIntVector2(0, 0);

	/// <summary>
	/// World position in units where one tile spans 10000, since the tile coordinate is pos2 ×
	/// 0.0001 rounded down.
	/// </summary>
	public FloorVector2 pos2;

	private FloorVector2 targetPos2;

	private float targetRotationY;

	public Vector3 rotation;

	public FloorTileLayer currentLayer;

	/// <summary>
	/// Tile of the current layer, compared on each update to detect when the position enters
	/// another tile.
	/// </summary>
	private FloorIntVector2 currentCoord;

	/// <summary>
	/// Decoded layer reference, resolved into currentLayer by OnPostDeserialise.
	/// </summary>
	private FloorTileLayerRef ppCurrentLayerRef;

	public FloorTileLayer finalLayer;

	private FloorTileLayerRef ppFinalLayerRef;

	private FloorTileLayer previousLayer;

	/// <summary>
	/// Filled by Deserialise and emptied into the queue by OnPostDeserialise; nothing else here
	/// adds to it.
	/// </summary>
	public List<FloorTileLayerSubLocation> zzz_floorTileLayerSubSequence = new List<FloorTileLayerSubLocation>();

	private FloorTileLayerSubLocation zzz_nextLayerSub;

	public Queue<FloorTileLayerSubLocation> floorTileLayerSubSequenceQueue = new Queue<FloorTileLayerSubLocation>();

	/// <summary>
	/// Route layers by tile coordinate, so entering a route tile picks the route's layer there.
	/// </summary>
	public Dictionary<FloorIntVector2, FloorTileLayer> floorTileLayerSubSequenceDict = new Dictionary<FloorIntVector2, FloorTileLayer>(FloorIntVector2IDComparer.instance);

	/// <summary>
	/// Decoded layer references, resolved into floorTileLayerSubSequenceDict by OnPostDeserialise.
	/// </summary>
	public Dictionary<FloorIntVector2, FloorTileLayerRef> ppFloorTileLayerSubSequenceDict = new Dictionary<FloorIntVector2, FloorTileLayerRef>(FloorIntVector2IDComparer.instance);

	private float maxSpeed;

	private float currentSpeed;

	private float finalSpeedFactor;

	/// <summary>
	/// Each boost factor is clamped by its setter to at least minSpeedFactor.
	/// </summary>
	private float baseBoostSpeedFactor = 1f;

	private float productionSpeedFactor = 1f;

	private float proximityBoostSpeedFactor = 1f;

	/// <summary>
	/// Number of route entries, including any extra sub-location; it is the denominator in
	/// GetProgress.
	/// </summary>
	public int currentRouteLength;

	private float minSpeedFactor = 0.1f;

	private int curCoordX;

	private int curCoordY;

	public bool isReverse;

	private FloorTile.FogOfWar prevFogOfWar;

	/// <summary>
	/// lastGameTick and debugCount limit how many ReachDestination calls take effect in one tick.
	/// </summary>
	private int lastGameTick;

	private int debugCount;

	private FloorTileLayer debugCurrent;

	private FloorTileLayer debugTarget;

	private FloorTileLayer debugUltimateTarget;

	private bool isDebug;

	public event Action<FloorTileLayer> onNewLayer;

	public EntityLocomotorData()
	{
		typeId = TypeID.Locomotor;
	}

	public void OnCustomCreation(FloorTileLayer layer, FloorIntVector2 direction)
	{
		// The entity starts rendered only if its tile isn't hidden to the local player.
		maxSpeed = GetInfo<EntityLocomotorDataInfo>().maxSpeed;
		SetInstantlyToLayer(layer);
		if (layer.parentTile.GetFogOfWar(Player.me) != FloorTile.FogOfWar.HIDDEN)
		{
			entity.CreateRender();
		}
	}

	public override void OnPostDeserialise(Entity entity)
	{
		base.OnPostDeserialise(entity);
		maxSpeed = GetInfo<EntityLocomotorDataInfo>().maxSpeed;
		// Saved list entries are appended after any decoded queue entries, and then the list is
		// emptied.
		int count = zzz_floorTileLayerSubSequence.Count;
		for (int i = 0; i < count; i++)
		{
			floorTileLayerSubSequenceQueue.Enqueue(zzz_floorTileLayerSubSequence[i]);
		}
		zzz_floorTileLayerSubSequence.Clear();
		foreach (KeyValuePair<FloorIntVector2, FloorTileLayerRef> entry in ppFloorTileLayerSubSequenceDict)
		{
			// References that don't resolve to a layer are left out of the live dictionary.
			FloorTileLayer layer = entry.Value.GetLayer();
			if (layer != null)
			{
				floorTileLayerSubSequenceDict[entry.Key] = layer;
			}
		}
		FloorTileLayer floorTileLayer = null;
		// The loop leaves the last queued layer in hand, and it becomes finalLayer when no
		// final-layer reference exists.
		foreach (FloorTileLayerSubLocation subLocation in floorTileLayerSubSequenceQueue)
		{
			subLocation.OnPostDeserialise();
			floorTileLayer = subLocation.layer;
		}
		// The original route length is not saved, so progress restarts from the entries that
		// remain.
		currentRouteLength = floorTileLayerSubSequenceQueue.Count;
		if (ppCurrentLayerRef != null)
		{
			previousLayer = (currentLayer = Game.instance.floorData.GetFloorTileLayerByRef(ppCurrentLayerRef));
		}
		if (currentLayer != null)
		{
			// Restores the soft occupancy that SetCurrentLayer would otherwise register.
			currentLayer.AddOccupier(entity, FloorTileLayer.OccupierType.SOFT);
		}
		else
		{
			UnityEngine.Debug.Log("Null currentLayer for " + this?.ToString() + ", ppCurrentLayerRef:" + ppCurrentLayerRef);
		}
		if (ppFinalLayerRef != null)
		{
			finalLayer = ppFinalLayerRef.GetLayer();
		}
		else
		{
			finalLayer = floorTileLayer;
		}
	}

	public override void OnDestroy()
	{
		if (currentLayer != null)
		{
			currentLayer.RemoveSoftOccupier(entity);
		}
		// Releases the remaining queued sub-locations after the entity leaves its layer's
		// occupiers.
		ClearFloorTileLayerSubSequence();
		base.OnDestroy();
	}

	public void SetBaseBoostSpeedFactor(float speedFactor)
	{
		baseBoostSpeedFactor = speedFactor;
		// Values below 0.1 are raised to 0.1, and the new value only takes effect at the next
		// CalculateFinalSpeedFactor.
		if (baseBoostSpeedFactor < minSpeedFactor)
		{
			baseBoostSpeedFactor = minSpeedFactor;
		}
	}

	public void SetProductionSpeedFactor(float speedFactor)
	{
		productionSpeedFactor = speedFactor;
		if (productionSpeedFactor < minSpeedFactor)
		{
			productionSpeedFactor = minSpeedFactor;
		}
	}

	public void SetProximityBoostSpeedFactor(float speedFactor)
	{
		proximityBoostSpeedFactor = speedFactor;
		if (proximityBoostSpeedFactor < minSpeedFactor)
		{
			proximityBoostSpeedFactor = minSpeedFactor;
		}
	}

	public void SetInstantlyToLayer(FloorTileLayer layer)
	{
		// Sets both position and target to the layer's world position, so no movement is pending.
		pos2 = (targetPos2 = layer.coord.ToWorldFloorVector2());
		SetCurrentLayer(layer);
	}

	public FloorTileLayer GetFinalTargetFloorTileLayer()
	{
		// While the entity heads for its last target the queue is already empty, so this returns
		// currentLayer rather than finalLayer.
		if (floorTileLayerSubSequenceQueue.Count == 0)
		{
			return currentLayer;
		}
		return finalLayer;
	}

	public void SetFloorTileLayerSequence(List<FloorTileLayer> floorTileLayers, FloorTileLayerSubLocation extraLayerSub = null, bool shouldAdjustFinalMove = false)
	{
		// Old entries are released before new ones are taken.
		ClearFloorTileLayerSubSequence();
		FloorTileLayerSubLocation floorTileLayerSubLocation = null;
		int count = floorTileLayers.Count;
		for (int i = 0; i < count; i++)
		{
			FloorTileLayerSubLocation layerSubLocation = ReusableData.GetLayerSubLocation();
			FloorIntVector2 floorIntVector;
			// Each offset is half the step from the previous tile to this one, e.g. going from
			// (3,4) to (4,4) gives (-1,0), so subX is -0.5 and subY is 0.
			if (i == 0)
			{
				floorIntVector = currentLayer.coord - floorTileLayers[i].coord;
			}
			else
			{
				floorIntVector = floorTileLayers[i - 1].coord - floorTileLayers[i].coord;
			}
			layerSubLocation.layer = floorTileLayers[i];
			layerSubLocation.subX = floorIntVector.x / 2f;
			layerSubLocation.subY = floorIntVector.y / 2f;
			floorTileLayerSubSequenceQueue.Enqueue(layerSubLocation);
			floorTileLayerSubSequenceDict[layerSubLocation.layer.coord] = layerSubLocation.layer;
			floorTileLayerSubLocation = layerSubLocation;
		}
		// finalLayer is the last listed layer, never the extra sub-location's layer.
		finalLayer = ((floorTileLayerSubLocation != null) ? floorTileLayerSubLocation.layer : null);
		currentRouteLength = floorTileLayerSubSequenceQueue.Count;
		if (extraLayerSub != null)
		{
			// If the extra sub-location sits on the final tile, one of its offsets is copied onto
			// the last route entry. subX is copied if it isn't ±0.5, otherwise subY if that isn't
			// ±0.5, and nothing is copied when both are ±0.5. The currentRouteLength check
			// guarantees floorTileLayerSubLocation is non-null here.
			if (currentRouteLength > 0 && shouldAdjustFinalMove && extraLayerSub.layer.coord == floorTileLayerSubLocation.layer.coord)
			{
				if (!Mathf.Approximately(extraLayerSub.subX, 0.5f) && !Mathf.Approximately(extraLayerSub.subX, -0.5f))
				{
					floorTileLayerSubLocation.subX = extraLayerSub.subX;
				}
				else if (!Mathf.Approximately(extraLayerSub.subY, 0.5f) && !Mathf.Approximately(extraLayerSub.subY, -0.5f))
				{
					floorTileLayerSubLocation.subY = extraLayerSub.subY;
				}
			}
			floorTileLayerSubSequenceQueue.Enqueue(extraLayerSub);
			floorTileLayerSubSequenceDict[extraLayerSub.layer.coord] = extraLayerSub.layer;
			currentRouteLength++;
		}
		// Movement starts at once; an empty route goes straight to ReachDestination.
		GoToNextFloorTileLayerSubLocation();
	}

	private void ClearFloorTileLayerSubSequence()
	{
		// Dequeued entries are released in SetTargetFloorTileLayerSub, so only the queued ones are
		// released here.
		foreach (FloorTileLayerSubLocation subLocation in floorTileLayerSubSequenceQueue)
		{
			subLocation.Release();
		}
		floorTileLayerSubSequenceQueue.Clear();
		floorTileLayerSubSequenceDict.Clear();
	}

	public float GetProgress()
	{
		if (currentRouteLength > 0)
		{
			// The target being walked to still counts as remaining. With 4 entries, after the
			// first dequeue 3 remain and progress is 1 - 4/4 = 0; with the queue empty it is 1 -
			// 1/4 = 0.75.
			return 1f - (floorTileLayerSubSequenceQueue.Count + 1) / (float)currentRouteLength;
		}
		return 0f;
	}

	protected void GoToNextFloorTileLayerSubLocation()
	{
		if (floorTileLayerSubSequenceQueue.Count > 0)
		{
			FloorTileLayerSubLocation floorTileLayerSubLocation = floorTileLayerSubSequenceQueue.Dequeue();
			SetTargetFloorTileLayerSub(floorTileLayerSubLocation);
		}
		else
		{
			ReachDestination();
		}
	}

	protected void SetTargetFloorTileLayerSub(FloorTileLayerSubLocation targetLayerSub)
	{
		// Everything needed is copied out first, because the sub-location is released straight
		// after.
		FloorVector2 worldFloorVector = targetLayerSub.GetWorldFloorVector2();
		isReverse = targetLayerSub.isReverse;
		targetRotationY = targetLayerSub.rotationY;
		targetLayerSub.Release();
		movement.x = worldFloorVector.x - pos2.x;
		movement.y = worldFloorVector.y - pos2.y;
		// An offset under 100 units on an axis, which is 1% of a tile, counts as no movement on
		// that axis.
		if (movement.x < 100f && movement.x > -100f)
		{
			movement.x = 0f;
		}
		if (movement.y < 100f && movement.y > -100f)
		{
			movement.y = 0f;
		}
		if (!Mathf.Approximately(movement.x, 0f) || !Mathf.Approximately(movement.y, 0f))
		{
			targetPos2 = worldFloorVector;
			movement.NormaliseMovement();
			movementDir.NormaliseFrom(movement);
			CalculateFinalSpeedFactor();
		}
		else
		{
			// A target at the current position is skipped, and this recurses until a real move is
			// found or the queue empties.
			GoToNextFloorTileLayerSubLocation();
		}
	}

	public void Cancel()
	{
		// Drops the route and stops motion without calling ReachDestination or zeroing
		// currentSpeed.
		ClearFloorTileLayerSubSequence();
		movement.Clear();
	}

	/// <summary>
	/// Picks a quadrant by comparing pos2 with 0.5: 2 when both coordinates are at most 0.5, 0 when
	/// only x is, 3 when only y is, and 1 otherwise.
	/// </summary>
	private int GetSubGridId()
	{
		if (pos2.x <= 0.5f)
		{
			if (pos2.y <= 0.5f)
			{
				return 2;
			}
			return 0;
		}
		if (pos2.y <= 0.5f)
		{
			return 3;
		}
		return 1;
	}

	/// <summary>
	/// Interpolates the layer's top surface over two triangles split along the tile's diagonal,
	/// with pos given in tile units. Corners 0 and 1 lie on the y+1 edge, and corners 2 and 3 on
	/// the y edge. For local (0.25, 0.75) with heights 2, 4 and 0 at corners 0, 1 and 2, the height
	/// is 2 + (0 - 2) × 0.25 + (4 - 2) × 0.25 = 2. The result is rounded up.
	/// </summary>
	private int GetYPos(FloorVector2 pos, FloorTileLayer layer)
	{
		FloorIntVector2 coord = layer.coord;
		Vector3 corner0 = new Vector3(coord.x, layer.renderUpperHeightData[0], coord.y + 1);
		Vector3 corner1 = new Vector3(coord.x + 1, layer.renderUpperHeightData[1], coord.y + 1);
		Vector3 corner2 = new Vector3(coord.x, layer.renderUpperHeightData[2], coord.y);
		Vector3 corner3 = new Vector3(coord.x + 1, layer.renderUpperHeightData[3], coord.y);
		Vector2 localPos = new Vector2(pos.x - coord.x, pos.y - coord.y);
		float height;
		if (localPos.y > localPos.x)
		{
			float deltaFromCorner2 = (corner2.y - corner0.y) * (1f - localPos.y);
			float deltaFromCorner1 = (corner1.y - corner0.y) * localPos.x;
			height = corner0.y + deltaFromCorner2 + deltaFromCorner1;
		}
		else
		{
			float deltaFromCorner2 = (corner2.y - corner3.y) * (1f - localPos.x);
			float deltaFromCorner1 = (corner1.y - corner3.y) * localPos.y;
			height = corner3.y + deltaFromCorner2 + deltaFromCorner1;
		}
		return Mathf.CeilToInt(height);
	}

	private void SetCurrentLayer(int x, int y)
	{
		// A tile on the route uses the route's own layer; otherwise the top walkable layer there
		// is chosen near the surface height under the current position.
		if (floorTileLayerSubSequenceDict.TryGetValue(new FloorIntVector2(x, y), out var value))
		{
			SetCurrentLayer(value);
			return;
		}
		int yPos = GetYPos(pos2 * 0.0001f, currentLayer);
		SetCurrentLayer(Game.instance.floorData.GetTopWalkableLayer(new FloorIntVector2(x, y), yPos, FloorData.unitHeightLeewayNeeded));
	}

	private void SetCurrentLayer(FloorTileLayer layer)
	{
		// A missing layer falls back to the local player's headquarters main entrance.
		if (layer == null)
		{
			layer = Player.me.headquarters.occupierData.GetMainEntranceLayer();
		}
		previousLayer = currentLayer;
		currentLayer = layer;
		currentCoord = currentLayer.coord;
		// Occupancy and onNewLayer only change when the layer itself changes.
		if (previousLayer != currentLayer)
		{
			if (previousLayer != null)
			{
				previousLayer.RemoveSoftOccupier(entity);
			}
			currentLayer.AddOccupier(entity, FloorTileLayer.OccupierType.SOFT);
			if (this.onNewLayer != null)
			{
				this.onNewLayer(currentLayer);
			}
		}
		FloorTile.FogOfWar fogOfWar = currentLayer.parentTile.GetFogOfWar(Player.me);
		// The render is created or destroyed only when fog changes, and a newly shown entity with
		// dirty flags is queued so its render catches up.
		if (fogOfWar != prevFogOfWar)
		{
			if (fogOfWar == FloorTile.FogOfWar.HIDDEN)
			{
				entity.DestroyRender();
			}
			else
			{
				entity.CreateRender();
				if (entity.dirtyTypes != EntityDirtyType.NONE)
				{
					GameRender.instance.AddDirtyEntityToQueue(entity.uid);
				}
			}
			prevFogOfWar = fogOfWar;
		}
		// Slope and speed multiplier depend on the layer, so speed is recomputed here.
		CalculateFinalSpeedFactor();
	}

	private void ReachDestination()
	{
		// Within one tick the first four calls take effect and later ones return early, as
		// debugCount goes 0, 1, 2, 3 and then 4 exceeds 3.
		if (lastGameTick == Game.instance.gameTick)
		{
			debugCount++;
			if (debugCount > 3)
			{
				return;
			}
		}
		else
		{
			debugCount = 0;
		}
		lastGameTick = Game.instance.gameTick;
		// A zero currentSpeed is what IsStopped reports, and the target rotation is applied only
		// on arrival.
		currentSpeed = 0f;
		rotation.y = targetRotationY;
		movement.Clear();
		entity.ReachDestination();
	}

	private void CalculateFinalSpeedFactor()
	{
		// currentSpeed is reset to maxSpeed, so the entity stops reporting stopped.
		currentSpeed = maxSpeed;
		float weSlopeFactor = 1f;
		float nsSlopeFactor = 1f;
		finalSpeedFactor = 0f;
		if (movementDir.x != 0)
		{
			// Moving against the slope's sign divides the slope by 16, and moving with it divides
			// by 100. With movementDir.x = 1, slopeWE -8 gives 1 - 0.5 = 0.5, and slopeWE 8 gives
			// 1.08.
			weSlopeFactor = ((movementDir.x <= 0) ? ((!(currentLayer.slopeWE > 0f)) ? (1f + movementDir.x * (currentLayer.slopeWE / 100f)) : (1f + movementDir.x * (currentLayer.slopeWE / 16f))) : ((!(currentLayer.slopeWE < 0f)) ? (1f + movementDir.x * (currentLayer.slopeWE / 100f)) : (1f + movementDir.x * (currentLayer.slopeWE / 16f))));
		}
		if (movementDir.y != 0)
		{
			// The north-south slope enters with the opposite sign, so a positive slopeNS slows
			// positive y movement: movementDir.y = 1 with slopeNS 8 gives 1 - 0.5 = 0.5.
			nsSlopeFactor = ((movementDir.y <= 0) ? ((!(currentLayer.slopeNS < 0f)) ? (1f + movementDir.y * (0f - currentLayer.slopeNS / 100f)) : (1f + movementDir.y * (0f - currentLayer.slopeNS / 16f))) : ((!(currentLayer.slopeNS > 0f)) ? (1f + movementDir.y * (0f - currentLayer.slopeNS / 100f)) : (1f + movementDir.y * (0f - currentLayer.slopeNS / 16f))));
		}
		// Only the axis whose factor strays further from 1 is used; the two factors are not
		// multiplied together.
		if (Mathf.Abs(1f - weSlopeFactor) > Mathf.Abs(1f - nsSlopeFactor))
		{
			finalSpeedFactor = currentSpeed * baseBoostSpeedFactor * productionSpeedFactor * proximityBoostSpeedFactor * weSlopeFactor;
		}
		else
		{
			finalSpeedFactor = currentSpeed * baseBoostSpeedFactor * productionSpeedFactor * proximityBoostSpeedFactor * nsSlopeFactor;
		}
		// The 0.005 floor is applied before the layer multiplier, so a multiplier below 1 can
		// still take the result under it.
		if (finalSpeedFactor < 0.005f)
		{
			finalSpeedFactor = 0.005f;
		}
		finalSpeedFactor *= currentLayer.speedMultiplier;
	}

	public bool IsStopped()
	{
		return Mathf.Approximately(currentSpeed, 0f);
	}

	public float GetFinalSpeedFactor()
	{
		return finalSpeedFactor;
	}

	public void CustomUpdate()
	{
		// Position moves by movement × finalSpeedFactor on each call.
		pos2.x += movement.x * finalSpeedFactor;
		pos2.y += movement.y * finalSpeedFactor;
		bool hasReachedTarget = false;
		// A target counts as reached only once the position has passed it on every axis that has
		// movement; an axis with zero movement is ignored.
		if (movement.x > 0f)
		{
			if (pos2.x > targetPos2.x)
			{
				if (movement.y > 0f)
				{
					if (pos2.y > targetPos2.y)
					{
						hasReachedTarget = true;
					}
				}
				else if (movement.y < 0f)
				{
					if (pos2.y < targetPos2.y)
					{
						hasReachedTarget = true;
					}
				}
				else
				{
					hasReachedTarget = true;
				}
			}
		}
		else if (movement.x < 0f)
		{
			if (pos2.x < targetPos2.x)
			{
				if (movement.y > 0f)
				{
					if (pos2.y > targetPos2.y)
					{
						hasReachedTarget = true;
					}
				}
				else if (movement.y < 0f)
				{
					if (pos2.y < targetPos2.y)
					{
						hasReachedTarget = true;
					}
				}
				else
				{
					hasReachedTarget = true;
				}
			}
		}
		else if (movement.y > 0f)
		{
			if (pos2.y > targetPos2.y)
			{
				hasReachedTarget = true;
			}
		}
		else if (movement.y < 0f)
		{
			if (pos2.y < targetPos2.y)
			{
				hasReachedTarget = true;
			}
		}
		// The tile is checked before snapping to the target; e.g. pos2.x = 25000 falls in tile 2.
		int tileX = Mathf.FloorToInt(pos2.x * 0.0001f);
		int tileY = Mathf.FloorToInt(pos2.y * 0.0001f);
		if (currentCoord.x != tileX || currentCoord.y != tileY)
		{
			SetCurrentLayer(tileX, tileY);
		}
		// Overshoot is removed by snapping to the target before the next target is taken.
		if (hasReachedTarget)
		{
			pos2.x = targetPos2.x;
			pos2.y = targetPos2.y;
			GoToNextFloorTileLayerSubLocation();
		}
	}

	/// <summary>
	/// Debug mode places a sphere at each queued sub-location, and RefreshHighlights does nothing.
	/// </summary>
	public void ToggleDebug(bool isOn)
	{
		isDebug = isOn;
		if (isDebug)
		{
			RefreshHighlights();
			SetLayerDebugSpheres();
		}
	}

	private void ClearHighlights()
	{
		if (debugCurrent != null)
		{
			GameRender.instance.floorRender.GetFloorTileLayerRender(debugCurrent).ClearOverlay();
		}
		if (debugTarget != null)
		{
			GameRender.instance.floorRender.GetFloorTileLayerRender(debugTarget).ClearOverlay();
		}
		debugCurrent = null;
		debugTarget = null;
	}

	private void SetLayerDebugSpheres()
	{
		// Pooled spheres are reset first, so only the current route is shown.
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<DebugSphere>();
		foreach (FloorTileLayerSubLocation subLocation in floorTileLayerSubSequenceQueue)
		{
			FloorVector2 floorVector = subLocation.GetFloorVector2();
			DebugSphere debugSphere = ResourceSingleton<AssetPoolManager>.Instance.Get<DebugSphere>();
			debugSphere.Activate();
			debugSphere.transform.localScale = Vector3.one * 0.2f;
			GameRender.instance.floorRender.SetGroundLocationRaycast(new Vector3(floorVector.x, 0f, floorVector.y), debugSphere.transform, 5000, false);
		}
	}

	private void RefreshHighlights()
	{
	}

	public override string ToString()
	{
		return base.ToString() + "__EntityLocomotorData";
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = pos2.Serialise(buffer, offset);
		offset = targetPos2.Serialise(buffer, offset);
		offset = movement.Serialise(buffer, offset);
		offset = movementDir.Serialise(buffer, offset);
		// A missing layer is logged, reported and written as a null reference, so the later fields
		// stay aligned.
		if (currentLayer == null)
		{
			Debug.LogError(ReusableData.FormatString<EntityLocomotorData, string, string>("EntityLocomotorData.Serialise() -> currentLayer is null - {0}, entity:{1}, previousLayer:{2}", this, (entity != null) ? entity.ToString() : "[null]", (previousLayer != null) ? previousLayer.ToString() : "[null]"));
			BugReportManager.QueueRegisterBug(null, false);
			offset = DataEncoder.EncodeObj(null, buffer, offset);
		}
		else
		{
			offset = DataEncoder.EncodeObj(currentLayer.GetRef(), buffer, offset);
		}
		offset = DataEncoder.Encode(currentCoord, buffer, offset);
		offset = DataEncoder.Encode(finalSpeedFactor, buffer, offset);
		offset = DataEncoder.EncodeList(zzz_floorTileLayerSubSequence, buffer, offset);
		offset = DataEncoder.Encode(floorTileLayerSubSequenceQueue, buffer, offset);
		offset = DataEncoder.EncodeCoordLayerDict(floorTileLayerSubSequenceDict, buffer, offset);
		// The rendered rotation is saved when a render exists; otherwise the stored rotation is
		// saved.
		if (entity.TryGetRender(out EntityRender render))
		{
			offset = DataEncoder.Encode(render.transform.rotation.eulerAngles, buffer, offset);
		}
		else
		{
			offset = DataEncoder.Encode(rotation, buffer, offset);
		}
		offset = DataEncoder.Encode(targetRotationY, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// Reads follow Serialise's order, and each version check skips a field that older bundles
		// lack, leaving that field's current value.
		offset = pos2.Deserialise(buffer, offset);
		offset = targetPos2.Deserialise(buffer, offset);
		offset = movement.Deserialise(buffer, offset);
		offset = movementDir.Deserialise(buffer, offset);
		offset = DataEncoder.DecodeObj(out ppCurrentLayerRef, buffer, offset);
		if (Game.instance.currentBundleVersion >= 241)
		{
			offset = DataEncoder.Decode(out currentCoord, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 248)
		{
			offset = DataEncoder.Decode(out finalSpeedFactor, buffer, offset);
		}
		offset = DataEncoder.DecodeList(out zzz_floorTileLayerSubSequence, buffer, offset);
		if (Game.instance.currentBundleVersion >= 375)
		{
			offset = DataEncoder.Decode(out floorTileLayerSubSequenceQueue, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 1305)
		{
			offset = DataEncoder.DecodeCoordLayerDict(out ppFloorTileLayerSubSequenceDict, buffer, offset);
		}
		// Older bundles hold an extra sub-location at this point, and it must be read so that
		// later fields line up.
		if (Game.instance.currentBundleVersion < 267)
		{
			offset = DataEncoder.DecodeObj(out zzz_nextLayerSub, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 217)
		{
			offset = DataEncoder.Decode(out rotation, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 487)
		{
			offset = DataEncoder.Decode(out targetRotationY, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}
}
