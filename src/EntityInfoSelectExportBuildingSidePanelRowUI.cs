/*
 * Is one pooled row in the export target picker, showing a target building with an add or a remove
 * button. Init stores whether the row can be selected and shows the error message when it cannot;
 * UpdateState flips that state after the panel adds or removes an export rule. Hover groups follow
 * the panel's hover calls, and Click centres the camera on the target.
 */
using UnityEngine;
using UnityEngine.UI;

public class EntityInfoSelectExportBuildingSidePanelRowUI : AssetPoolItem
{
	public GameObject[] defaultGrps;

	public GameObject[] hoverGrps;

	public Image iconImg;

	public GameObject defaultBackgroundGrp;

	public GameObject selectedBackgroundGrp;

	public TMPro.TextMeshProUGUI mainLbl;

	public GameObject subErrorGrp;

	public TMPro.TextMeshProUGUI subErrorLbl;

	public Button selectBtn;

	public Button removeBtn;

	private EntityInfoSelectExportBuildingSidePanelUI sidePanelUI;

	private bool isToggled;

	/// <summary>
	/// True shows the default background and select button; false shows the selected background and
	/// remove button.
	/// </summary>
	private bool isSelectable;

	public Building sourceBuilding
	{
		get;
		private set;
	}

	public Building targetBuilding
	{
		get;
		private set;
	}

	public void Init(EntityInfoSelectExportBuildingSidePanelUI sidePanelUI, Building sourceBuilding, Building targetBuilding, bool isSelected, string isEnabledMessage)
	{
		this.sidePanelUI = sidePanelUI;
		this.sourceBuilding = sourceBuilding;
		this.targetBuilding = targetBuilding;
		mainLbl.text = targetBuilding.GetName();
		iconImg.sprite = IconManager.instance.GetSpriteIcon(targetBuilding.typeId, targetBuilding.age);
		// The isSelected argument is stored as isSelectable; when it is false the error line shows
		// isEnabledMessage.
		isSelectable = isSelected;
		if (isSelected)
		{
			subErrorGrp.SetActive(value: false);
		}
		else
		{
			subErrorLbl.text = isEnabledMessage;
			subErrorGrp.SetActive(value: true);
		}
		RefreshState();
	}

	public override void Deactivate()
	{
		isToggled = false;
		sidePanelUI = null;
		sourceBuilding = null;
		targetBuilding = null;
		// Resets hover so a reused pooled row starts in its default look.
		ChangeHover(isHover: false);
		base.Deactivate();
	}

	public void UpdateState(bool isSelectable)
	{
		this.isSelectable = isSelectable;
		RefreshState();
	}

	private void RefreshState()
	{
		defaultBackgroundGrp.gameObject.SetActive(isSelectable);
		selectedBackgroundGrp.gameObject.SetActive(!isSelectable);
		selectBtn.gameObject.SetActive(isSelectable);
		removeBtn.gameObject.SetActive(!isSelectable);
	}

	/// <summary>
	/// Each default group shows when not hovered and each hover group shows when hovered, so
	/// exactly one set is visible.
	/// </summary>
	public void ChangeHover(bool isHover)
	{
		int i = 0;
		for (int count = defaultGrps.Length; i < count; i++)
		{
			defaultGrps[i].SetActive(!isHover);
		}
		int j = 0;
		for (int count = hoverGrps.Length; j < count; j++)
		{
			hoverGrps[j].SetActive(isHover);
		}
	}

	public void Click()
	{
		CameraManager.instance.CentreOnFloorPosition(targetBuilding, 0.35f);
	}

	/// <summary>
	/// Adding and removing are both decided by the panel, which then calls UpdateState on this row.
	/// </summary>
	public void ClickAdd()
	{
		sidePanelUI.OnRowClicked(this);
	}

	public void ClickRemove()
	{
		sidePanelUI.OnRemoveRowClicked(this);
	}
}
