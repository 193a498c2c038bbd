/*
 * Places a train vehicle on its track from the locomotor data's current track, entry direction and
 * progress. UpdatePosition asks the track for the planar position, height, yaw and pitch at that
 * progress and applies them to the transform. It runs on creation, on every passing CustomUpdate
 * and on a stop event that the base does not take.
 */
using System;
using UnityEngine;

public class TrainEntityRender : EntityRender
{
	public Vector3 offset = Vector3.up;

	protected TrainLocomotorData trainLocomotorData;

	private Vector3 targetUp;
	/// <summary>
	/// Reused between updates: x and z come from the track, y from UpdateHeight.
	/// </summary>
	private Vector3 currentPos;
	/// <summary>
	/// Only y is ever set, so x and z stay 0 and pitch is applied separately.
	/// </summary>
	private Vector3 currentRot;

	public override void OnCreation(Entity entity)
	{
		base.OnCreation(entity);
		trainLocomotorData = ((TrainEntity)entity).trainLocomotorData;
		InstantRefresh();
	}

	private void UpdateHeight()
    {
		// Scales track height into world units by the floor tile layer's height scale.
		this.currentPos.y = this.trainLocomotorData.currentTrackSubLoc.track.GetProgressHeight(this.trainLocomotorData.currentTrackSubLoc.entryDirection, this.trainLocomotorData.GetProgress()) * FloorTileLayerRender.HEIGHT_SCALE;
    }

	public void InstantRefresh()
	{
		UpdatePosition();
	}

	public void MoveToLocation(FloorIntVector2 pos)
	{
		// Centres on the tile; for example, tile (3, 7) maps to (3.5, 0, 7.5), with tile y
		// becoming world z.
		this.transform.position = new Vector3(pos.x + 0.5f, 0, pos.y + 0.5f);
	}

	private void UpdatePosition()
	{
		float progress = this.trainLocomotorData.GetProgress();
		// With no current track the transform keeps its last pose.
		if (trainLocomotorData.currentTrackSubLoc.track == null)
        {
			return;
        }
		FloorVector2 progressPosition = trainLocomotorData.currentTrackSubLoc.track.GetProgressPosition(trainLocomotorData.currentTrackSubLoc.entryDirection, progress);
		this.currentPos.x = progressPosition.x;
		this.currentPos.z = progressPosition.y;
		this.UpdateHeight();
		float progressPitch = this.trainLocomotorData.currentTrackSubLoc.track.GetProgressPitch(this.trainLocomotorData.currentTrackSubLoc.entryDirection, this.trainLocomotorData.isMovingForwards, progress);
		this.currentRot.y = this.trainLocomotorData.currentTrackSubLoc.track.GetProgressRotation(this.trainLocomotorData.currentTrackSubLoc.entryDirection, this.trainLocomotorData.isMovingForwards, progress);

		// Only the engine turns around: when not moving forwards its yaw gains 180 degrees and its
		// pitch is negated to match that facing.
		if(entity.type == EntityInfo.Type.TRAIN_ENGINE && !this.trainLocomotorData.isMovingForwards)
        {
			this.currentRot.y += 180;
			progressPitch *= -1;
		}

		// Applies yaw first, then pitch about the resulting local X axis.
		Quaternion quaternion = Quaternion.Euler(this.currentRot);
		quaternion *= Quaternion.AngleAxis(progressPitch, Vector3.right);
		this.transform.rotation = quaternion;
		this.transform.position = this.currentPos;
	}

	public override bool ProcessEvent(EntityEvent entityEvent)
	{
		if (!base.ProcessEvent(entityEvent))
		{
			// A stop the base does not take snaps the vehicle to its final progress.
			if(entityEvent.type == EntityEvent.Type.TrainStopMoving)
            {
				UpdatePosition();
				return true;
			}
		}
		return false;
	}

	public override bool CustomUpdate()
    {
		if (base.CustomUpdate())
		{
			this.UpdatePosition();
			return true;
		}
		return false;
	}
}
