using UnityEngine;

/// <summary>
/// Render of a water content (a fish shoal and the like), placed on its water layer.
/// </summary>
public class WaterContentRender : EntityRender
{
	public override void OnCreation(Entity entity)
	{
		base.OnCreation(entity);
		OnPositionUpdated();
	}

	protected override void OnPositionUpdated()
	{
		if (entity != null && entity.occupierData != null && entity.occupierData.mainBaseLayer != null)
		{
			GameRender.instance.floorRender.SetGroundLocationDirect(transform, entity.occupierData.mainBaseLayer);
		}
	}
}
