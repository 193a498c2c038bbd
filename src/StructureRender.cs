/*
 * Base render for structures. It places the transform on its main tile with the occupier's
 * rotation and sends destruction events to virtual hooks that subclasses fill in. On creation it
 * replays the current destruction state through the same hooks, so a render created
 * mid-destruction already shows it.
 */
using UnityEngine;

public class StructureRender : EntityRender
{
	public override void OnCreation(Entity entity)
	{
		base.OnCreation(entity);
		OnPositionUpdated();
		// Runs after positioning, so the hooks see a placed transform.
		InstantRefresh();
	}

	protected virtual void InstantRefresh()
	{
		// Only DESTRUCTION_COMPLETE and UNDER_DESTRUCTION_1 have any effect here. A replayed start
		// passes isStarting as false.
		if ((entity as Structure).state == Structure.State.DESTRUCTION_COMPLETE)
		{
			OnCompleteDestruction();
		}
		else if ((entity as Structure).state == Structure.State.UNDER_DESTRUCTION_1)
		{
			OnStartDestruction(isUnderConstruction: false, isStarting: false);
		}
	}

	protected override void OnPositionUpdated()
	{
		if (!(entity.occupierData == null) && !(entity.occupierData.mainBaseLayer == null))
		{
			GameRender.instance.floorRender.SetGroundLocationDirect(base.transform, entity.occupierData.mainBaseLayer);
			base.transform.rotation = Quaternion.Euler(new Vector3(0f, entity.occupierData.rotation.ConvertToDegrees()));
		}
	}

	protected override void OnTempPositionUpdated()
	{
		if (!(entity.occupierData == null) && !(entity.occupierData.mainBaseLayer == null))
		{
			GameRender.instance.floorRender.SetGroundLocationDirect(base.transform, entity.occupierData.mainBaseLayer);
			base.transform.rotation = Quaternion.Euler(new Vector3(0f, entity.occupierData.rotation.ConvertToDegrees()));
		}
	}

	protected virtual void OnStartDestruction(bool isUnderConstruction, bool isStarting)
	{
	}

	protected virtual void OnCompleteDestruction()
	{
	}

	public override bool ProcessEvent(EntityEvent entityEvent)
	{
		if (!base.ProcessEvent(entityEvent))
		{
			switch (entityEvent.type)
			{
			case EntityEvent.Type.StructureStartDestruction:
				// A targetInt of 1 becomes the isUnderConstruction flag.
				OnStartDestruction(entityEvent.targetInt == 1, isStarting: true);
				return true;
			case EntityEvent.Type.StructureDestructionComplete:
				OnCompleteDestruction();
				return true;
			}
		}
		return false;
	}
}
