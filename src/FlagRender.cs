using UnityEngine;

/// <summary>
/// Render of a flag. Its in-world overlay holder can be forced open (while the flag's transport
/// rules are shown).
/// </summary>
public class FlagRender : EntityRender
{
	public GameObject overlayHolderExpandedGrp;

	public void ToggleForceExpandOverlayHolder(bool isOn)
	{
		if (overlayHolderExpandedGrp != null)
		{
			overlayHolderExpandedGrp.SetActive(isOn);
		}
	}

	public override void Reset()
	{
		ToggleForceExpandOverlayHolder(false);
		base.Reset();
	}

	protected override void OnPositionUpdated()
	{
		if (entity != null && entity.occupierData != null && entity.occupierData.mainBaseLayer != null)
		{
			GameRender.instance.floorRender.SetGroundLocationDirect(transform, entity.occupierData.mainBaseLayer);
		}
	}

	public override void OnCreation(Entity entity)
	{
		base.OnCreation(entity);
		OnPositionUpdated();
	}
}
