/*
 * A pooled row shows one entity's name, or a blank label when it is built for a floor layer.
 * Clicking it centres the camera on the entity's base layer and selects the entity, or centres on
 * the layer alone.
 */
using System.Text;
using TMPro;

public class AdviceItemExtraRowUI : AssetPoolItem
{
	public TextMeshProUGUI mainLbl;
	StringBuilder strBld = new StringBuilder();

	Entity entity;
	FloorTileLayer focusLayer;

	public void Init(Entity entity)
	{
		this.entity = entity;
		Refresh();
	}

	public void Init(FloorTileLayer focusLayer)
	{
		this.focusLayer = focusLayer;
		Refresh();
	}

	public override void Deactivate()
	{
		base.Deactivate();
		entity = null;
		focusLayer = null;
	}

	public void Refresh()
	{
		// Layer-only rows keep an empty label, since only an entity sets text.
		mainLbl.text = entity != null ? entity.GetName() : "";
	}

	public void ClickGoTo()
	{
		if (entity != null && entity.occupierData != null)
		{
			CameraManager.instance.CentreOnFloorPosition(GameRender.instance.floorRender.GetGroundLocation(entity.occupierData.mainBaseLayer));
			GameUI.instance.SelectEntity(entity);
		}
		else if (focusLayer != null)
		{
			CameraManager.instance.CentreOnFloorPosition(GameRender.instance.floorRender.GetGroundLocation(focusLayer));
		}
	}
}
