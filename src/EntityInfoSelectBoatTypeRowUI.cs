/*
 * A pooled row offering one boat type for a boatyard's first dock. Init fills in the name and icon
 * and, when the local player cannot build the boat, the name of its first requirement. Refresh
 * picks which buttons and groups to show from buildability and the dock's current selection. The
 * row subscribes to the boatyard owner's tech research, so a locked row updates as soon as
 * research finishes. Clicks go to the panel, which applies the choice.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityInfoSelectBoatTypeRowUI : AssetPoolItem
{
	private EntityInfoSelectBoatTypeUI sidePanelUI;
	public Image iconImg;
	public TextMeshProUGUI mainLbl;
	public TextMeshProUGUI requirementLbl;
	public Button selectBtn;
	public GameObject selectedGrp;
	public GameObject lockedGrp;
	public Color mainTextCol;
	public Color lockedTextCol;
	private Building boatyard;
	private bool isToggled;
	public BoatID boatTypeId
	{
		get;
		private set;
	}

	public void Init(EntityInfoSelectBoatTypeUI sidePanelUI, Building boatyard, BoatID boatTypeId)
	{
		this.sidePanelUI = sidePanelUI;
		this.boatyard = boatyard;
		this.boatTypeId = boatTypeId;
		mainLbl.text = boatTypeId.ToName();
		iconImg.sprite = IconManager.instance.GetSpriteIcon(boatTypeId);
		bool canBuild = Player.me.CanBuildBoat(boatTypeId);
		requirementLbl.gameObject.SetActive(!canBuild);
		if (!canBuild)
		{
			// The first requirement's target id is cast to a tech id to label what unlocks the
			// boat. The text is set only here, and Refresh only toggles its visibility.
			requirementLbl.text = ((TechID)boatTypeId.ToInfo().requirements[0].targetId).ToName();
		}
		// Each Init adds a handler. Deactivate removes it, and it must do so while boatyard is
		// still set, which is why the unsubscribe comes before the field is nulled.
		boatyard.ownerData.owner.onResearchedTech += Me_onResearchedTech;
		Refresh();
	}

	public override void Deactivate()
	{
		isToggled = false;
		boatyard.ownerData.owner.onResearchedTech -= Me_onResearchedTech;
		sidePanelUI = null;
		boatyard = null;
		base.Deactivate();
	}

	private void Me_onResearchedTech(TechID obj)
	{
		Refresh();
	}

	public void Refresh()
	{
		bool canBuild = Player.me.CanBuildBoat(boatTypeId);
		requirementLbl.gameObject.SetActive(!canBuild);
		// The current choice is read only from the first dock.
		BoatID selectedBoatTypeId = boatyard.boatyardDocksData.docks[0].selectedBoatTypeId;
		// The select button appears only on buildable rows that are not already chosen. The chosen
		// buildable row shows selectedGrp instead, and unbuildable rows show lockedGrp.
		selectBtn.gameObject.SetActive(canBuild && selectedBoatTypeId != boatTypeId);
		lockedGrp.SetActive(!canBuild);
		selectedGrp.gameObject.SetActive(canBuild && selectedBoatTypeId == boatTypeId);
		mainLbl.color = ((!canBuild) ? lockedTextCol : mainTextCol);
	}

	public void Click()
	{
		sidePanelUI.OnRowClicked(this);
	}
}
