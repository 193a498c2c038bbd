/*
 * Is one pooled row in the expedition type picker, showing one expedition type for a harbour. Init
 * sets the name and icon and listens for the harbour owner's research so the row can refresh;
 * Deactivate stops listening before the references are dropped. Click hands the row back to its
 * panel.
 */
using UnityEngine;
using I2.Loc;
using TMPro;
using UnityEngine.UI;

public class EntityInfoSelectExpeditionTypeRowUI : AssetPoolItem
{
	public Image iconImg;

	public TextMeshProUGUI mainLbl;

	public TextMeshProUGUI requirementLbl;

	public Button selectBtn;

	public GameObject selectedGrp;

	public GameObject lockedGrp;

	public Color mainTextCol;

	public Color lockedTextCol;

	public PortExpeditionId ExpeditionId
	{
		get;
		private set;
	}

	private EntityInfoSelectExpeditionTypeUI sidePanelUI;

	private Building harbour;

	private bool isToggled;

	public void Init(EntityInfoSelectExpeditionTypeUI sidePanelUI, Building harbour, PortExpeditionId expeditionId)
	{
		ExpeditionId = expeditionId;
		this.sidePanelUI = sidePanelUI;
		this.harbour = harbour;
		mainLbl.text = expeditionId.ToName();
		// Expeditions missing from the codex get the default missing icon instead of their target
		// building's icon.
		if (Game.instance.codex.portExpeditionsInfo.expeditionDict.TryGetValue(expeditionId, out var expeditionInfo))
		{
			iconImg.sprite = IconManager.instance.GetSpriteIcon(expeditionInfo.targetBuildingId);
		}
		else
		{
			iconImg.sprite = IconManager.instance.defaultMissingSpr;
		}
		requirementLbl.gameObject.SetActive(value: false);
		harbour.ownerData.owner.onResearchedTech += Me_onResearchedTech;
		Refresh();
	}

	public override void Deactivate()
	{
		isToggled = false;
		// Unsubscribing must come before harbour is nulled, since it reaches the owner through
		// harbour.
		harbour.ownerData.owner.onResearchedTech -= Me_onResearchedTech;
		sidePanelUI = null;
		harbour = null;
		base.Deactivate();
	}

	private void Me_onResearchedTech(TechID obj)
	{
		Refresh();
	}

	public void Refresh()
	{
		// isUnlocked is always true, so rows never show as locked. Only the current type shows as
		// selected, and every other type shows its select button.
		bool isUnlocked = true;
		requirementLbl.gameObject.SetActive(!isUnlocked);
		PortExpeditionId portExpeditionId = harbour.portExpeditionData.expeditionId;
		selectBtn.gameObject.SetActive(isUnlocked && portExpeditionId != ExpeditionId);
		lockedGrp.SetActive(!isUnlocked);
		selectedGrp.gameObject.SetActive(isUnlocked && portExpeditionId == ExpeditionId);
		mainLbl.color = ((!isUnlocked) ? lockedTextCol : mainTextCol);
	}

	public void Click()
	{
		sidePanelUI.OnRowClicked(this);
	}
}
