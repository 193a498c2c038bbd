/*
 * Moves a boat entity along a queued route of pooled tile-layer sub-locations, advancing one
 * target at a time as position passes each target. SetFloorTileLayerSequence fills the queue and
 * starts the first leg, CustomUpdate moves the boat each update and changes tile layer when it
 * crosses a tile border, and GoToNextFloorTileLayerSubLocation pulls the next target or ends the
 * route. Tile changes keep soft occupancy, the onNewLayer event and fog-of-war rendering in step.
 * Serialise and Deserialise share one field order, and OnPostDeserialise must then run to rebuild
 * the queue and resolve stored layer references.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class BoatLocomotorData : EntityDataComponent
{
	/// <summary>
	/// World position; CustomUpdate divides it by 10000 to find the tile the boat is on.
	/// </summary>
	public FloorVector2 pos2;

	/// <summary>
	/// End point of the current leg; CustomUpdate tests for passing it.
	/// </summary>
	private FloorVector2 targetPos2;

	public Vector3 zzz_rotation;

	public float rotation;

	private float targetRotation;

	private float curRotation;

	public FloorVector2 movement = new FloorVector2(0f, 0f);

	public FloorIntVector2 movementDir = new FloorIntVector2(0, 0);

	public FloorTileLayer currentLayer;

	private FloorIntVector2 currentCoord;

	/// <summary>
	/// Layer reference read by Deserialise, resolved into currentLayer only in OnPostDeserialise.
	/// </summary>
	private FloorTileLayerRef ppCurrentLayerRef;

	private FloorTileLayer previousLayer;

	public FloorTileLayer finalLayer;

	private FloorTileLayerRef ppFinalLayerRef;

	public List<FloorTileLayerSubLocation> zzz_floorTileLayerSubSequence = new List<FloorTileLayerSubLocation>();

	/// <summary>
	/// Steps still to run; the step being driven toward is held in nextLayerSub, not here.
	/// </summary>
	public Queue<FloorTileLayerSubLocation> floorTileLayerSubSequenceQueue = new Queue<FloorTileLayerSubLocation>();

	public FloorTileLayerSubLocation nextLayerSub;

	/// <summary>
	/// Last step taken from the queue; it is released back to the pool when the next step replaces
	/// it.
	/// </summary>
	private FloorTileLayerSubLocation prevLayerSub;

	private float maxSpeed;

	private float currentSpeed;

	private float acceleration;

	private float speedFactor = 1f;

	private float minSpeedFactor = 0.4f;

	private float finalSpeedFactor;

	public FloorIntVector2 direction = FloorIntVector2.DEFAULT_ROTATION;

	public int currentRouteLength;

	private int curCoordX;

	private int curCoordY;

	public bool isReverse;

	private FloorTile.FogOfWar prevFogOfWar;

	/// <summary>
	/// lastGameTick and debugCount limit how often ReachDestination can act within one game tick.
	/// </summary>
	private int lastGameTick;

	private int debugCount;

	public event Action<FloorTileLayer> onNewLayer;

	public event Action onNewRoute;

	private FloorTileLayer debugCurrent;

	private FloorTileLayer debugTarget;

	private FloorTileLayer debugUltimateTarget;

	private bool isDebug;

	public BoatLocomotorData()
	{
		typeId = TypeID.Boat_Locomotor;
	}

	/// <summary>
	/// Speed is set before placement; the render is created here when the tile's fog-of-war value
	/// for the local player is not zero.
	/// </summary>
	public void OnCustomCreation(FloorTileLayer layer, FloorIntVector2 direction)
	{
		RefreshSpeed();
		SetInstantlyToLayer(layer, direction);
		if (currentLayer.parentTile.GetFogOfWar(Player.me) != 0)
		{
			entity.CreateRender();
		}
	}

	/// <summary>
	/// Moves any steps decoded into the list form into the queue, then resolves each step and the
	/// layer references against the loaded floor data.
	/// </summary>
	public override void OnPostDeserialise(Entity entity)
	{
		base.OnPostDeserialise(entity);
		int count = zzz_floorTileLayerSubSequence.Count;
		for (int i = 0; i < count; i++)
		{
			floorTileLayerSubSequenceQueue.Enqueue(zzz_floorTileLayerSubSequence[i]);
		}
		zzz_floorTileLayerSubSequence.Clear();
		FloorTileLayer layer = null;
		foreach (FloorTileLayerSubLocation subLocation in floorTileLayerSubSequenceQueue)
		{
			subLocation.OnPostDeserialise();
			layer = subLocation.layer;
		}
		// previousLayer is set equal to currentLayer, so the next SetCurrentLayer call sees a real
		// change and moves the soft occupancy.
		previousLayer = (currentLayer = Game.instance.floorData.GetFloorTileLayerByRef(ppCurrentLayerRef));
		currentLayer.AddOccupier(entity, FloorTileLayer.OccupierType.SOFT);
		// When no final-layer reference was stored, the last queued step's layer stands in; with
		// an empty queue this leaves it null.
		if (ppFinalLayerRef != null)
		{
			finalLayer = ppFinalLayerRef.GetLayer();
		}
		else
		{
			finalLayer = layer;
		}
		nextLayerSub?.OnPostDeserialise();
		prevLayerSub?.OnPostDeserialise();
		// Saves below version 288 lack a stored direction, so it is rebuilt from the last step
		// taken.
		if (Game.instance.currentBundleVersion < 288 && prevLayerSub != null)
		{
			direction = currentLayer.coord - prevLayerSub.layer.coord;
		}
	}

	/// <summary>
	/// Gives up soft occupancy and releases queued steps to the pool before base teardown.
	/// </summary>
	public override void OnDestroy()
	{
		currentLayer.RemoveSoftOccupier(entity);
		ClearFloorTileLayerSubSequence();
		base.OnDestroy();
	}

	/// <summary>
	/// The multiplier applies twice to acceleration: info maxSpeed 10, accelerationFactor 0.1 and
	/// multiplier 2 give maxSpeed 20 and acceleration 20 × 0.1 × 2 = 4.
	/// </summary>
	public void RefreshSpeed()
	{
		float speedMultiplier = entity.ownerData.owner.GetVehicleSpeedMultiplier();
		speedMultiplier += entity.ownerData.owner.GetBoatSpeedBoost();
		maxSpeed = GetInfo<BoatLocomotorDataInfo>().maxSpeed * speedMultiplier;
		acceleration = maxSpeed * GetInfo<BoatLocomotorDataInfo>().accelerationFactor * speedMultiplier;
	}

	private void OnLayersChanged()
	{
		RefreshHighlights();
	}

	/// <summary>
	/// Places the boat with no movement: position, target and rotation all snap to the layer and
	/// direction given.
	/// </summary>
	public void SetInstantlyToLayer(FloorTileLayer layer, FloorIntVector2 direction)
	{
		pos2 = (targetPos2 = layer.coord.ToWorldFloorVector2());
		this.direction = direction;
		SetCurrentLayer(layer);
		rotation = (targetRotation = direction.ToRotation());
	}

	/// <summary>
	/// Once the queue is empty this returns currentLayer, even while the boat still drives to
	/// nextLayerSub.
	/// </summary>
	public FloorTileLayer GetFinalTargetFloorTileLayer()
	{
		if (floorTileLayerSubSequenceQueue.Count == 0)
		{
			return currentLayer;
		}
		return finalLayer;
	}

	/// <summary>
	/// Builds a step for each layer in order, then starts the first leg at once; onNewRoute fires
	/// once while clearing and again at the end.
	/// </summary>
	public void SetFloorTileLayerSequence(List<FloorTileLayer> floorTileLayers, FloorTileLayerSubLocation extraLayerSub = null, bool shouldAdjustFinalMove = false)
	{
		ClearFloorTileLayerSubSequence();
		FloorTileLayerSubLocation floorTileLayerSubLocation = null;
		int count = floorTileLayers.Count;
		for (int i = 0; i < count; i++)
		{
			FloorTileLayerSubLocation layerSubLocation = ReusableData.GetLayerSubLocation();
			layerSubLocation.layer = floorTileLayers[i];
			floorTileLayerSubSequenceQueue.Enqueue(layerSubLocation);
			floorTileLayerSubLocation = layerSubLocation;
		}
		// finalLayer is the last path layer and never the layer of extraLayerSub.
		finalLayer = ((floorTileLayerSubLocation != null) ? floorTileLayerSubLocation.layer : null);
		currentRouteLength = floorTileLayerSubSequenceQueue.Count;
		if (extraLayerSub != null)
		{
			// When the extra step is on the same tile as the last path step, its sub-offset is
			// copied across so the last move already heads there. Only an offset that is not ±0.5
			// is copied, and subX wins over subY: subX 0.5 with subY 0.2 copies only subY.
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
			// The extra step counts toward route length, so GetProgress includes it.
			currentRouteLength++;
		}
		GoToNextFloorTileLayerSubLocation();
		if (this.onNewRoute != null)
		{
			this.onNewRoute();
		}
	}

	/// <summary>
	/// Returns every queued step to the pool; nextLayerSub and prevLayerSub are left in place.
	/// </summary>
	private void ClearFloorTileLayerSubSequence()
	{
		foreach (FloorTileLayerSubLocation subLocation in floorTileLayerSubSequenceQueue)
		{
			subLocation.Release();
		}
		floorTileLayerSubSequenceQueue.Clear();
		if (this.onNewRoute != null)
		{
			this.onNewRoute();
		}
	}

	public void OnDock()
	{
		currentSpeed = 0f;
	}

	/// <summary>
	/// Ends the route and zeroes speed, so the next route accelerates from rest.
	/// </summary>
	public void Stop()
	{
		ClearFloorTileLayerSubSequence();
		movement.Clear();
		currentSpeed = 0f;
	}

	/// <summary>
	/// Steps done are counted from the queue size plus the one in progress: a route of 4 with 2
	/// queued gives 1 − 3/4 = 0.25.
	/// </summary>
	public float GetProgress()
	{
		if (currentRouteLength > 0)
		{
			float stepFraction = 1f / currentRouteLength;
			float completedFraction = 1f - (floorTileLayerSubSequenceQueue.Count + 1) / (float)currentRouteLength;
			float currentStepProgress = 0f;
			return completedFraction + currentStepProgress * stepFraction;
		}
		return 0f;
	}

	/// <summary>
	/// Spheres are placed before the dequeue, so the step about to become the target is shown too.
	/// </summary>
	protected void GoToNextFloorTileLayerSubLocation()
	{
		if (isDebug)
		{
			SetLayerDebugSpheres();
		}
		if (floorTileLayerSubSequenceQueue.Count > 0)
		{
			nextLayerSub = floorTileLayerSubSequenceQueue.Dequeue();
			SetTargetFloorTileLayerSub(nextLayerSub);
		}
		else
		{
			ReachDestination();
		}
	}

	/// <summary>
	/// Sets the leg from the current position to this step, turning only when the tile changes; a
	/// step on the same tile keeps the heading.
	/// </summary>
	protected void SetTargetFloorTileLayerSub(FloorTileLayerSubLocation targetLayerSub)
	{
		FloorVector2 worldFloorVector = targetLayerSub.GetWorldFloorVector2();
		if (prevLayerSub != null)
		{
			if (targetLayerSub.layer.coord != prevLayerSub.layer.coord)
			{
				direction = targetLayerSub.layer.coord - prevLayerSub.layer.coord;
				targetRotation = direction.ToRotation();
			}
			prevLayerSub.Release();
		}
		prevLayerSub = targetLayerSub;
		isReverse = targetLayerSub.isReverse;
		movement.x = worldFloorVector.x - pos2.x;
		movement.y = worldFloorVector.y - pos2.y;
		// A gap below 100 units on an axis counts as none, so tiny offsets cause no sideways
		// drift.
		if (movement.x < 100f && movement.x > -100f)
		{
			movement.x = 0f;
		}
		if (movement.y < 100f && movement.y > -100f)
		{
			movement.y = 0f;
		}
		// When both axes round to zero the step is already reached and the next one is taken
		// straight away, which can recurse through several such steps or end the route.
		if (!Mathf.Approximately(movement.x, 0f) || !Mathf.Approximately(movement.y, 0f))
		{
			targetPos2 = worldFloorVector;
			movement.NormaliseMovement();
			movementDir.NormaliseFrom(movement);
		}
		else
		{
			GoToNextFloorTileLayerSubLocation();
		}
	}

	private int GetSubGridId()
	{
		int result = 0;
		if (pos2.x <= 0.5f)
		{
			if (pos2.y <= 0.5f)
			{
				result = 2;
			}
			else
			{
				result = 0;
			}
		}
		else if (pos2.y <= 0.5f)
		{
			result = 3;
		}
		else
		{
			result = 1;
		}
		return result;
	}

	private void SetCurrentLayer(int x, int y)
	{
		SetCurrentLayer(Game.instance.floorData.GetTopWaterLayer(new FloorIntVector2(x, y)));
	}

	/// <summary>
	/// Occupancy and onNewLayer change only when the layer differs, but fog and highlight checks
	/// run on every call.
	/// </summary>
	public void SetCurrentLayer(FloorTileLayer layer)
	{
		previousLayer = currentLayer;
		currentLayer = layer;
		currentCoord = currentLayer.coord;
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
		// The render is created or destroyed only when the fog value changes: destroyed at zero,
		// created for any other value.
		if (fogOfWar != prevFogOfWar)
		{
			if (fogOfWar == 0)
			{
				entity.DestroyRender();
			}
			else
			{
				entity.CreateRender();
			}
			prevFogOfWar = fogOfWar;
		}
		OnLayersChanged();
		if (isDebug)
		{
			UpdateDebugCurrentLayer();
		}
	}

	/// <summary>
	/// Within one game tick, the first call plus three repeats succeed; further calls that tick
	/// return without effect.
	/// </summary>
	private void ReachDestination()
	{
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
		// Snaps exactly onto the last target so overshoot from the final step is dropped.
		pos2 = targetPos2;
		movement.Clear();
		nextLayerSub = null;
		entity.ReachDestination();
	}

	/// <summary>
	/// Speed rises by acceleration on each call up to maxSpeed, and this is the amount a movement
	/// vector is scaled by this update.
	/// </summary>
	private float CalculateFinalSpeedFactor()
	{
		currentSpeed += acceleration;
		if (currentSpeed > maxSpeed)
		{
			currentSpeed = maxSpeed;
		}
		return currentSpeed * speedFactor;
	}

	public void CustomUpdate()
	{
		float stepSpeedFactor = CalculateFinalSpeedFactor();
		pos2.x += movement.x * stepSpeedFactor;
		pos2.y += movement.y * stepSpeedFactor;
		rotation = targetRotation;
		bool hasReachedTarget = false;
		// A target counts as reached once the boat has passed it on each axis it moves along; a
		// leg moving on both axes needs both passed.
		if (movement.x > 0f && pos2.x > targetPos2.x)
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
		else if (movement.x < 0f && pos2.x < targetPos2.x)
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
		// Floor of position over 10000: x of 25000 gives tile 2, and −1 gives tile −1.
		int tileX = Mathf.FloorToInt(pos2.x * 0.0001f);
		int tileY = Mathf.FloorToInt(pos2.y * 0.0001f);
		// The layer changes before the next target is taken, so occupancy follows the tile the
		// boat is actually on.
		if (currentCoord.x != tileX || currentCoord.y != tileY)
		{
			SetCurrentLayer(tileX, tileY);
		}
		if (hasReachedTarget)
		{
			GoToNextFloorTileLayerSubLocation();
		}
	}

	/// <summary>
	/// Turning debug on draws the queued steps and the current-layer marker at once; turning it off
	/// leaves what was drawn.
	/// </summary>
	public void ToggleDebug(bool isOn)
	{
		isDebug = isOn;
		if (isDebug)
		{
			RefreshHighlights();
			SetLayerDebugSpheres();
			UpdateDebugCurrentLayer();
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

	/// <summary>
	/// Returns all pooled spheres, then places one at each queued step, snapped to the water
	/// surface.
	/// </summary>
	private void SetLayerDebugSpheres()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<DebugSphere>();
		foreach (FloorTileLayerSubLocation subLocation in floorTileLayerSubSequenceQueue)
		{
			FloorVector2 floorVector = subLocation.GetFloorVector2();
			DebugSphere debugSphere = ResourceSingleton<AssetPoolManager>.Instance.Get<DebugSphere>();
			debugSphere.Activate();
			debugSphere.transform.localScale = Vector3.one * 0.2f;
			GameRender.instance.floorRender.SetGroundLocationRaycastWater(new Vector3(floorVector.x, 0f, floorVector.y), debugSphere.transform, 5000f);
		}
	}

	private void UpdateDebugCurrentLayer()
	{
		GameRender.instance.floorRender.SetGroundLocationDirect(GameRender.instance.debugCurrentLayerGrp.transform, currentLayer, -1);
	}

	private void RefreshHighlights()
	{
	}

	public override string ToString()
	{
		return base.ToString() + "__BoatLocomotorData";
	}

	/// <summary>
	/// Field order here must match Deserialise exactly; finalLayer may be null and is written as a
	/// null object.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset)
	{
		offset = pos2.Serialise(buffer, offset);
		offset = targetPos2.Serialise(buffer, offset);
		offset = movement.Serialise(buffer, offset);
		offset = movementDir.Serialise(buffer, offset);
		offset = DataEncoder.Encode(maxSpeed, buffer, offset);
		offset = DataEncoder.Encode(acceleration, buffer, offset);
		offset = DataEncoder.EncodeObj(currentLayer.GetRef(), buffer, offset);
		offset = DataEncoder.Encode(currentCoord, buffer, offset);
		offset = DataEncoder.EncodeObj(finalLayer?.GetRef(), buffer, offset);
		offset = DataEncoder.Encode(finalSpeedFactor, buffer, offset);
		offset = DataEncoder.EncodeList(zzz_floorTileLayerSubSequence, buffer, offset);
		offset = DataEncoder.Encode(floorTileLayerSubSequenceQueue, buffer, offset);
		offset = DataEncoder.EncodeObj(nextLayerSub, buffer, offset);
		offset = DataEncoder.EncodeObj(prevLayerSub, buffer, offset);
		offset = DataEncoder.Encode(zzz_rotation, buffer, offset);
		offset = DataEncoder.Encode(rotation, buffer, offset);
		offset = DataEncoder.Encode(targetRotation, buffer, offset);
		offset = DataEncoder.Encode(curRotation, buffer, offset);
		offset = DataEncoder.Encode(direction, buffer, offset);
		offset = DataEncoder.Encode(currentRouteLength, buffer, offset);
		offset = DataEncoder.Encode(currentSpeed, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	/// <summary>
	/// Each gated field is read only for saves at or above that bundle version; older saves keep
	/// the field's current value.
	/// </summary>
	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = pos2.Deserialise(buffer, offset);
		offset = targetPos2.Deserialise(buffer, offset);
		offset = movement.Deserialise(buffer, offset);
		offset = movementDir.Deserialise(buffer, offset);
		if (Game.instance.currentBundleVersion >= 252)
		{
			offset = DataEncoder.Decode(out maxSpeed, buffer, offset);
			offset = DataEncoder.Decode(out acceleration, buffer, offset);
		}
		offset = DataEncoder.DecodeObj(out ppCurrentLayerRef, buffer, offset);
		if (Game.instance.currentBundleVersion >= 241)
		{
			offset = DataEncoder.Decode(out currentCoord, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 375)
		{
			offset = DataEncoder.DecodeObj(out ppFinalLayerRef, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 248)
		{
			offset = DataEncoder.Decode(out finalSpeedFactor, buffer, offset);
		}
		// The list is still read for every version; OnPostDeserialise moves its entries into the
		// queue.
		offset = DataEncoder.DecodeList(out zzz_floorTileLayerSubSequence, buffer, offset);
		if (Game.instance.currentBundleVersion >= 375)
		{
			offset = DataEncoder.Decode(out floorTileLayerSubSequenceQueue, buffer, offset);
		}
		offset = DataEncoder.DecodeObj(out nextLayerSub, buffer, offset);
		if (Game.instance.currentBundleVersion >= 267)
		{
			offset = DataEncoder.DecodeObj(out prevLayerSub, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 217)
		{
			offset = DataEncoder.Decode(out zzz_rotation, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 267)
		{
			offset = DataEncoder.Decode(out rotation, buffer, offset);
			offset = DataEncoder.Decode(out targetRotation, buffer, offset);
			offset = DataEncoder.Decode(out curRotation, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 288)
		{
			offset = DataEncoder.Decode(out direction, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 514)
		{
			offset = DataEncoder.Decode(out currentRouteLength, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 677)
		{
			offset = DataEncoder.Decode(out currentSpeed, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}
}
