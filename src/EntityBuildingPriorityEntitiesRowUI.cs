/*
 * One pooled row in the priority-entity list: it shows an entity's icon and name, and marks
 * whether it is the building's current priority. Clicks on the row and its remove button are
 * passed to whichever panel subscribed to the row's events.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityBuildingPriorityEntitiesRowUI : AssetPoolItem
{
	public Image iconImg;
	public TextMeshProUGUI titleLbl;
	public GameObject currentIndexGrp;

	public event Action<EntityBuildingPriorityEntitiesRowUI> onClick;
	public event Action<EntityBuildingPriorityEntitiesRowUI> onRemove;

	public Entity entity { get; private set; }

	private bool isSelected = false;

	public void Init(Entity entity)
	{
		this.entity = entity;
		iconImg.sprite = IconManager.instance.GetSpriteIcon(entity);
		titleLbl.text = entity.GetName();
		RefreshSelected();
	}

	public override void Activate()
	{
		base.Activate();
	}

	public override void Deactivate()
	{
		// The reference, the selected mark and both event subscriber lists are cleared here. A
		// pooled row reused later then starts blank and cannot call back into the panel that used
		// it before.
		entity = null;
		isSelected = false;
		onClick = null;
		onRemove = null;
		base.Deactivate();
	}

	public void SetCurrentIndex(bool isOn)
	{
		isSelected = isOn;
		RefreshSelected();
	}

	private void RefreshSelected()
	{
		currentIndexGrp.SetActive(isSelected);
	}

	public void ClickGoTo()
	{
		onClick?.Invoke(this);
	}

	public void ClickRemove()
	{
		onRemove?.Invoke(this);
	}
}
