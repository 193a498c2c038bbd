/*
 * Moves an entity in a straight line toward a target point, following a vertical arc.
 * SetTargetPos3 sets a unit direction on x and z and a starting upward speed in dir.y. Each
 * CustomUpdate call advances the position, applies gravity, checks whether the target has been
 * passed and then calls ReachTarget. When the floored position enters a new tile, SetCurrentCoord
 * moves the entity's soft-occupier entry to that land layer and shows or hides its render based on
 * the local player's fog. Serialise and Deserialise must use the same field order.
 */
using UnityEngine;

public class EntityDirectLocomotorData : EntityDataComponent
{
	public FloorVector3 previousPos3;

	public FloorVector3 pos3;

	private FloorVector3 targetPos3;

	public FloorVector3 dir = new FloorVector3(0f, 0f, 0f);

	private FloorIntVector2 previousCoord = FloorIntVector2.ZERO;

	private FloorIntVector2 currentCoord = FloorIntVector2.ZERO;

	private bool hasGravity = true;

	private FloorTile.FogOfWar prevFogOfWar;

	/// <summary>
	/// A negative value tells CustomUpdate to use maxSpeed instead.
	/// </summary>
	private float presetFinalSpeedFactor = -1f;

	private float maxSpeed;

	public EntityDirectLocomotorData()
	{
		typeId = EntityDataComponent.TypeID.Direct_Locomotor;
	}

	public override void OnCreation(Entity entity)
	{
		base.OnCreation(entity);
		maxSpeed = GetInfo<EntityDirectLocomotorDataInfo>().speed;
	}

	public void OnCustomCreation()
	{
	}

	public override void OnPostDeserialise(Entity entity)
	{
		base.OnPostDeserialise(entity);
		// maxSpeed is not serialised, so it is read again from info after loading.
		maxSpeed = GetInfo<EntityDirectLocomotorDataInfo>().speed;
	}

	public override void OnDestroy()
	{
		// Undoes the soft occupancy added to currentCoord in SetCurrentCoord.
		Game.instance.floorData.GetLandLayer(currentCoord).RemoveSoftOccupier(entity);
		base.OnDestroy();
	}

	public void SetInstantPos3(FloorIntVector2 newCoord, FloorVector3 newPos3)
	{
		// Both positions become equal, so this step has no movement between them.
		pos3 = (previousPos3 = newPos3);
		SetCurrentCoord(newCoord);
	}

	private void SetCurrentCoord(FloorIntVector2 newCoord)
	{
		previousCoord = currentCoord;
		currentCoord = newCoord;
		// Starts at the old fog state, so the render is left alone when the tile does not change.
		FloorTile.FogOfWar fogOfWar = prevFogOfWar;
		if (previousCoord != currentCoord)
		{
			// ZERO counts as having no earlier tile to leave.
			if (previousCoord != FloorIntVector2.ZERO)
			{
				Game.instance.floorData.GetLandLayer(previousCoord).RemoveSoftOccupier(entity);
			}
			FloorTileLayer landLayer = Game.instance.floorData.GetLandLayer(currentCoord);
			landLayer.AddOccupier(entity, FloorTileLayer.OccupierType.SOFT, false);
			fogOfWar = landLayer.parentTile.GetFogOfWar(Player.me);
		}
		if (fogOfWar != prevFogOfWar)
		{
			// Fog HIDDEN hides the unit by dropping its render. Any other state recreates it.
			if (fogOfWar == FloorTile.FogOfWar.HIDDEN)
			{
				entity.DestroyRender();
			}
			else
			{
				entity.CreateRender();
			}
			prevFogOfWar = fogOfWar;
		}
	}

	public void SetTargetPos3(FloorVector3 targetPos3)
	{
		this.targetPos3 = targetPos3;
		dir.x = targetPos3.x - pos3.x;
		dir.z = targetPos3.z - pos3.z;
		float magnitude = dir.magnitude;
		float heightGap = targetPos3.y - pos3.y;
		dir.Normalise();
		// The magnitude is read before Normalise. For example, a magnitude of 4 and a height gap
		// of 8 give dir.y = 4/2 + 8/16 = 2.5.
		dir.y = magnitude / 2f + heightGap / 16f;
	}

	private void ReachTarget()
	{
		pos3.x = targetPos3.x;
		pos3.z = targetPos3.z;
		// A zero dir stops further movement in later updates. Only x and z are snapped to the
		// target.
		dir.x = (dir.y = (dir.z = 0f));
		entity.ReachDestination();
	}

	public float CustomUpdate()
	{
		float speed = ((presetFinalSpeedFactor >= 0f) ? presetFinalSpeedFactor : maxSpeed);
		previousPos3 = pos3;
		pos3.x += dir.x * speed;
		pos3.y += dir.y * speed;
		pos3.z += dir.z * speed;
		if (hasGravity)
		{
			// Gravity is applied after the move, so the first step uses the full upward speed.
			dir.y -= FloorData.gravityFactor;
		}
		// The target counts as passed when each nonzero horizontal axis has gone beyond it. For
		// example, with dir (0.6, _, -0.8) and target (5, _, 2), a position of (5.1, _, 1.9)
		// counts as passed.
		bool hasPassedTarget = false;
		if (dir.x > 0f && pos3.x > targetPos3.x)
		{
			if (dir.z > 0f)
			{
				if (pos3.z > targetPos3.z)
				{
					hasPassedTarget = true;
				}
			}
			else if (dir.z < 0f)
			{
				if (pos3.z < targetPos3.z)
				{
					hasPassedTarget = true;
				}
			}
			else
			{
				hasPassedTarget = true;
			}
		}
		else if (dir.x < 0f && pos3.x < targetPos3.x)
		{
			if (dir.z > 0f)
			{
				if (pos3.z > targetPos3.z)
				{
					hasPassedTarget = true;
				}
			}
			else if (dir.z < 0f)
			{
				if (pos3.z < targetPos3.z)
				{
					hasPassedTarget = true;
				}
			}
			else
			{
				hasPassedTarget = true;
			}
		}
		else if (dir.z > 0f)
		{
			if (pos3.z > targetPos3.z)
			{
				hasPassedTarget = true;
			}
		}
		else if (dir.z < 0f)
		{
			if (pos3.z < targetPos3.z)
			{
				hasPassedTarget = true;
			}
		}
		// currentCoord.y holds the floored z tile.
		if (Mathf.FloorToInt(pos3.x) != currentCoord.x || Mathf.FloorToInt(pos3.z) != currentCoord.y)
		{
			SetCurrentCoord(new FloorIntVector2(Mathf.FloorToInt(pos3.x), Mathf.FloorToInt(pos3.z)));
		}
		if (hasPassedTarget)
		{
			ReachTarget();
		}
		return speed;
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = previousPos3.Serialise(buffer, offset);
		offset = pos3.Serialise(buffer, offset);
		offset = targetPos3.Serialise(buffer, offset);
		offset = dir.Serialise(buffer, offset);
		offset = DataEncoder.Encode(currentCoord, buffer, offset);
		offset = DataEncoder.Encode(previousCoord, buffer, offset);
		// The base fields come after this class's fields.
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// Older data has no previousPos3, so the existing value is kept.
		if (Game.instance.currentBundleVersion >= 243)
		{
			offset = previousPos3.Deserialise(buffer, offset);
		}
		offset = pos3.Deserialise(buffer, offset);
		offset = targetPos3.Deserialise(buffer, offset);
		dir = default(FloorVector3);
		offset = dir.Deserialise(buffer, offset);
		// Older data stores no coordinates, so they keep their current values.
		if (Game.instance.currentBundleVersion >= 241)
		{
			offset = DataEncoder.Decode(out currentCoord, buffer, offset);
			offset = DataEncoder.Decode(out previousCoord, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}
}
