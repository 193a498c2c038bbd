/*
 * Shows a building's next-age upgrade as a preview before it starts, or as progress while it runs,
 * and turns the player's clicks into recorded upgrade commands. Init binds the building, caches
 * localized lock messages and highlight overlay groups, then calls Draw and Open. Draw rebuilds
 * the pooled rows and the preview data, while Refresh only updates visibility, labels, the
 * progress bar and existing rows. Building events pick between a full Draw and a light Refresh.
 * Draw can queue a one-time territory highlight for military buildings, and Refresh paints it.
 * Close returns rows and overlay groups and unbinds the building.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using System.Collections.Generic;
using MiroRix.UI;

public class EntityBuildingUpgradeUI : EntitySubInfoUI
{
	[Header("Pre Upgrade")]
	public GameObject preUpgradeGrp;
	public Transform constructionRowHolder;
	public GameObject requirementsGrp;
	public Transform requirementsRowHolder;
	public Button upgradeBtn;
	public TextMeshProUGUI upgradeLockLbl;

	[Header("Pre Upgrade Active Needs")]
	public GameObject needsGrp;
	public Transform needsRowHolder;

	[Header("Pre Upgrade Military Data")]
	public GameObject militaryStatsGrp;
	public TextMeshProUGUI hitPointsLbl;
	public TextMeshProUGUI hitPointsBonusLbl;
	public Image weaponIconImg;
	public TextMeshProUGUI curWeaponNameLbl;
	public TextMeshProUGUI weaponNameLbl;
	public TextMeshProUGUI curWeaponDamageLbl;
	public TextMeshProUGUI weaponDamageLbl;
	public TextMeshProUGUI weaponDamageIncLbl;

	[Header("Pre Upgrade Production Data")]
	public GameObject productionDataGrp;
	public GameObject[] currentAgeOutputItemGrps;
	public ProductionInfoGraphOutputItemUI[] currentAgeOutput1ItemUIs;
	public ProductionInfoGraphOutputItemUI[] currentAgeOutput2ItemUIs;
	public GameObject[] newAgeOutputItemGrps;
	public ProductionInfoGraphOutputItemUI[] newAgeOutput1ItemUIs;
	public ProductionInfoGraphOutputItemUI[] newAgeOutput2ItemUIs;

	[Header("Upgrading")]
	public GameObject upgradingGrp;
	public Transform upgradingRowHolder;
	public Image progressBarImg;
	public GameObject progressGrp;
	public GameObject pausedGrp;
	public TextMeshProUGUI upgradingTitleLbl;
	public TextMeshProUGUI upgradingProgressLbl;
	public Button pauseBtn;
	public Button resumeBtn;
	public Button cancelBtn;

	Building building;
	/// <summary>
	/// Fallback width; Init replaces it with the progress bar parent's width minus 10.
	/// </summary>
	float maxBarWidth = 313f;

	/// <summary>
	/// Rows come from the shared AssetPoolManager and are kept here so Clear can hand each one
	/// back.
	/// </summary>
	List<EntityResidenceUpgradeActiveNeedChangeRowUI> needsRows = new List<EntityResidenceUpgradeActiveNeedChangeRowUI>();
	List<EntityBuildingGenericItemRequirementRowUI> constructionRows = new List<EntityBuildingGenericItemRequirementRowUI>();
	List<EntityBuildingGenericItemProgressRowUI> progressRows = new List<EntityBuildingGenericItemProgressRowUI>();
	List<ConstructionInfoPanelRequirementsRowUI> requirementRows = new List<ConstructionInfoPanelRequirementsRowUI>();

	/// <summary>
	/// Set through LockUpgrade, read by ClickUpgrade, and reset to false on Close.
	/// </summary>
	bool isUpgradeLocked;
	string constructionLockMessage;
	string researchNotUnlockedMessage;
	string researchingMessage;
	string repairingMessage;

	/// <summary>
	/// Set by Draw when a military preview is built. Refresh paints the territory overlay once and
	/// then clears it.
	/// </summary>
	bool hasQueuedHighlightLayers;
	HighlightOverlayGroup main1OverlayGroup;
	HighlightOverlayGroup main2OverlayGroup;

	/// <summary>
	/// Init must run before Open, because AddListeners and every draw path use the stored building.
	/// </summary>
	public void Init(Building building)
	{
		this.building = building;

		// Example: a parent 323 wide gives a full bar of 313, so progress 0.5 draws 156.5.
		maxBarWidth = (progressBarImg.rectTransform.parent as RectTransform).sizeDelta.x - 10f;

		constructionLockMessage = LocalizationManager.GetTranslation("BuildingUpgradeUI_LockUnderConstruction");
		researchNotUnlockedMessage = LocalizationManager.GetTranslation("BuildingUpgradeUI_NotUnlocked");
		researchingMessage = LocalizationManager.GetTranslation("BuildingUpgradeUI_LockWhileResearching");
		repairingMessage = LocalizationManager.GetTranslation("BuildingUpgradeUI_LockWhileRepairing");

		// Groups are fetched only when none is held. Close releases them and sets them to null, so
		// the next Init fetches them again.
		if (main1OverlayGroup == null)
		{
			main1OverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
		}
		if (main2OverlayGroup == null)
		{
			main2OverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
		}

		Draw();
		Open();
	}

	/// <summary>
	/// Paused, resumed and state events only change values, so they call Refresh. Start and cancel
	/// switch between the preview and the progress rows, so they call Draw.
	/// </summary>
	protected override void AddListeners()
	{
		building.onStateUpdated += Building_onStateUpdated;
		building.onUpgradeStarted += Building_onUpgradeStarted;
		building.onUpgradePaused += Building_onUpgradePaused;
		building.onUpgradeResumed += Building_onUpgradeResumed;
		building.onUpgradeCancelled += Building_onUpgradeCancelled;
		building.onUpgraded += Building_onUpgraded;
	}

	protected override void RemoveListeners()
	{
		// Guards against detaching when no building is bound.
		if (building != null)
		{
			building.onStateUpdated -= Building_onStateUpdated;
			building.onUpgradeStarted -= Building_onUpgradeStarted;
			building.onUpgradePaused -= Building_onUpgradePaused;
			building.onUpgradeResumed -= Building_onUpgradeResumed;
			building.onUpgradeCancelled -= Building_onUpgradeCancelled;
			building.onUpgraded -= Building_onUpgraded;
		}
	}

	void Building_onStateUpdated(Building.State obj)
	{
		Refresh();
	}

	void Building_onUpgradeStarted(Building obj)
	{
		Draw();
	}

	void Building_onUpgradeResumed(Building obj)
	{
		Refresh();
	}

	void Building_onUpgradePaused(Building obj)
	{
		Refresh();
	}

	void Building_onUpgradeCancelled(Building obj)
	{
		Draw();
	}

	/// <summary>
	/// The upgrade hands over a new Building object, so the info panel is pointed at it instead of
	/// staying on this one.
	/// </summary>
	void Building_onUpgraded(Building newBuilding)
	{
		GameUI.instance.SelectEntity(newBuilding, EntityInfo2PanelUI.Section._AUTO);
	}

	/// <summary>
	/// Each row list is walked backward and handed to the pool before the list is emptied.
	/// Requirement rows go back through their own helper.
	/// </summary>
	void Clear()
	{
		int i = constructionRows.Count;
		while (i-- > 0)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem(constructionRows[i]);
		}
		i = needsRows.Count;
		while (i-- > 0)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem(needsRows[i]);
		}
		i = progressRows.Count;
		while (i-- > 0)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem(progressRows[i]);
		}
		constructionRows.Clear();
		needsRows.Clear();
		progressRows.Clear();

		ClearRequirementRows();
	}

	/// <summary>
	/// Does nothing beyond Clear when the building has no further age. It does not switch
	/// preUpgradeGrp or upgradingGrp; Refresh does that.
	/// </summary>
	void Draw()
	{
		Clear();

		if (building.HasUpgrade())
		{
			Age nextAge = building.age.ToNextAge();

			if (building.IsUpgrading())
			{
				upgradingTitleLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("BuildingUpgradeStatus"), nextAge.ToName());
				// While upgrading, each running cost of the construction data gets one progress
				// row, tied to the construction incoming storage as an Upgrade demand.
				List<RunningCost> replenishCosts = building.constructionData.runningCosts;
				if (replenishCosts != null)
				{
					int j = 0;
					for(int l = replenishCosts.Count; j < l; j++)
					{
						EntityBuildingGenericItemProgressRowUI progressRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityBuildingGenericItemProgressRowUI>();
						progressRowUI.Init(building, building.constructionIncomingStorageData, ItemDemandBase.SourceType.Upgrade, replenishCosts[j]);
						progressRowUI.Activate(upgradingRowHolder);
						progressRows.Add(progressRowUI);
					}
				}
			}
			else
			{
				BuildingConstructionDataInfo nextAgeConstructionDataInfo = building.GetInfo().GetAgeCompInfo<BuildingConstructionDataInfo>(nextAge, EntityDataComponent.TypeID.Building_Construction);

				// The optional sections start hidden, so only the one that fits this building is
				// shown afterwards.
				needsGrp.SetActive(false);
				militaryStatsGrp.SetActive(false);
				productionDataGrp.SetActive(false);

				if (nextAgeConstructionDataInfo.requirements.Count > 0)
				{
					requirementsGrp.SetActive(true);
					DrawRequirementRows(nextAgeConstructionDataInfo.requirements);
				}
				else
				{
					requirementsGrp.SetActive(false);
				}

				if (building.IsMilitaryBuilding())
				{
					militaryStatsGrp.SetActive(true);

					// Both ages' military data are read so the labels can show the next age's
					// values plus the gain.
					BuildingMilitaryDataInfo curAgeInfo = building.GetInfo().GetAgeCompInfo<BuildingMilitaryDataInfo>(building.age, EntityDataComponent.TypeID.Building_Military);
					BuildingMilitaryDataInfo nextAgeInfo = building.GetInfo().GetAgeCompInfo<BuildingMilitaryDataInfo>(nextAge, EntityDataComponent.TypeID.Building_Military);

					hitPointsLbl.text = nextAgeInfo.hitPoints.ToString();
					// Example: 400 hit points now and 500 next age gives "500" and " (+100)".
					hitPointsBonusLbl.text = " (+" + (nextAgeInfo.hitPoints - curAgeInfo.hitPoints).ToString() + ")";

					ItemID curDamageItemTypeId = curAgeInfo.attackItemRequirement.itemTypeId;
					ItemID nextDamageItemTypeId = nextAgeInfo.attackItemRequirement.itemTypeId;

					// Stays 0 when the current age uses no attack item, and that hides the damage
					// increase label below.
					float curDamage = 0;
					if (curDamageItemTypeId != ItemID._NONE)
					{
						curDamage = Game.instance.codex.GetProjectileByItemTypeId(curDamageItemTypeId).ToInfo().damage;
					}

					float nextDamage = Game.instance.codex.GetProjectileByItemTypeId(nextDamageItemTypeId).ToInfo().damage;

					weaponIconImg.sprite = IconManager.instance.GetSpriteIcon(nextDamageItemTypeId);
					weaponNameLbl.text = nextDamageItemTypeId.ToName();
					weaponDamageLbl.text = nextDamage.ToString();

					if (curDamage == 0)
					{
						weaponDamageIncLbl.gameObject.SetActive(false);
					}
					else
					{
						weaponDamageIncLbl.gameObject.SetActive(true);
						weaponDamageIncLbl.text = "(+" + (nextDamage - curDamage).ToString() + ")";
					}

					hasQueuedHighlightLayers = true;
				}
				else if (building.productionData != null)
				{
					productionDataGrp.SetActive(true);

					BuildingProductionDataInfo curBuildingProductionDataInfo = building.productionData.GetInfo();
					BuildingProductionDataInfo newBuildingProductionDataInfo = building.productionData.GetUpgradeInfo();

					// Up to two output groups, each with up to two stacks, map onto the fixed UI
					// slots.
					int itemStackGroupCount = curBuildingProductionDataInfo.itemStackGroupsProduced.Count;

					// With no item stack groups, every slot is hidden and only the first slot of
					// each age can be filled, with the miscellaneous category.
					if (itemStackGroupCount == 0)
					{
						currentAgeOutputItemGrps[0].gameObject.SetActive(false);
						currentAgeOutputItemGrps[1].gameObject.SetActive(false);

						currentAgeOutput1ItemUIs[0].gameObject.SetActive(false);
						currentAgeOutput1ItemUIs[1].gameObject.SetActive(false);

						currentAgeOutput2ItemUIs[0].gameObject.SetActive(false);
						currentAgeOutput2ItemUIs[1].gameObject.SetActive(false);

						newAgeOutputItemGrps[0].gameObject.SetActive(false);
						newAgeOutputItemGrps[1].gameObject.SetActive(false);

						newAgeOutput1ItemUIs[0].gameObject.SetActive(false);
						newAgeOutput1ItemUIs[1].gameObject.SetActive(false);

						newAgeOutput2ItemUIs[0].gameObject.SetActive(false);
						newAgeOutput2ItemUIs[1].gameObject.SetActive(false);


						if (curBuildingProductionDataInfo.miscCatProduced != Game.MiscellaneousCategory._NONE)
						{
							currentAgeOutputItemGrps[0].gameObject.SetActive(true);
							newAgeOutputItemGrps[0].gameObject.SetActive(true);

							ProductionInfoGraphOutputItemUI itemUI = currentAgeOutput1ItemUIs[0];
							itemUI.gameObject.SetActive(true);
							itemUI.Init(building.typeId, curBuildingProductionDataInfo, curBuildingProductionDataInfo.miscCatProduced);

							ProductionInfoGraphOutputItemUI newItemUI = newAgeOutput1ItemUIs[0];
							newItemUI.gameObject.SetActive(true);
							newItemUI.Init(building.typeId, newBuildingProductionDataInfo, newBuildingProductionDataInfo.miscCatProduced);
						}
					}
					else
					{
						// Example: one group with one stack shows group 0, fills slot 0, hides
						// slot 1 and hides group 1. The new-age info is read at the same group and
						// stack indices, so it needs at least as many.
						for (int i = 0; i < 2; i++)
						{
							if (i < itemStackGroupCount)
							{
								currentAgeOutputItemGrps[i].gameObject.SetActive(true);
								newAgeOutputItemGrps[i].gameObject.SetActive(true);

								for (int j = 0; j < 2; j++)
								{
									if (j < curBuildingProductionDataInfo.itemStackGroupsProduced[i].stacks.Count)
									{
										ProductionInfoGraphOutputItemUI itemUI = i == 0 ? currentAgeOutput1ItemUIs[j] : currentAgeOutput2ItemUIs[j];
										itemUI.gameObject.SetActive(true);
										itemUI.Init(building.typeId, curBuildingProductionDataInfo, curBuildingProductionDataInfo.itemStackGroupsProduced[i].stacks[j]);

										ProductionInfoGraphOutputItemUI newItemUI = i == 0 ? newAgeOutput1ItemUIs[j] : newAgeOutput2ItemUIs[j];
										newItemUI.gameObject.SetActive(true);
										newItemUI.Init(building.typeId, newBuildingProductionDataInfo, newBuildingProductionDataInfo.itemStackGroupsProduced[i].stacks[j]);
									}
									else
									{
										(i == 0 ? currentAgeOutput1ItemUIs[j] : currentAgeOutput2ItemUIs[j]).gameObject.SetActive(false);
										(i == 0 ? newAgeOutput1ItemUIs[j] : newAgeOutput2ItemUIs[j]).gameObject.SetActive(false);
									}
								}
							}
							else
							{
								currentAgeOutputItemGrps[i].gameObject.SetActive(false);
								newAgeOutputItemGrps[i].gameObject.SetActive(false);
							}
						}
					}
				}


				// curCosts holds the next age's construction costs, and newCosts holds the current
				// age's.
				List<Cost> curCosts =
					building.GetInfo()
						.GetAgeCompInfo<BuildingConstructionDataInfo>(nextAge, EntityDataComponent.TypeID.Building_Construction)
						.costs;

				List<Cost> newCosts =
				 building.GetInfo()
						.GetAgeCompInfo<BuildingConstructionDataInfo>(building.age, EntityDataComponent.TypeID.Building_Construction)
						.costs;

				// Each next-age cost is reduced by every current-age cost of the same item, and a
				// row appears only for a positive remainder. Example: 10 wood next against 4 wood
				// now shows 6; against 12 it shows nothing.
				for (int i = 0, l = curCosts.Count; i < l; i++)
				{
					Cost curCost = curCosts[i];
					int diffQuantity = curCost.quantity;

					foreach (Cost newCost in newCosts)
					{
						if (newCost.itemTypeId == curCost.itemTypeId)
						{
							diffQuantity -= newCost.quantity;
						}
					}

					if (diffQuantity > 0)
					{
						EntityBuildingGenericItemRequirementRowUI requirementRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityBuildingGenericItemRequirementRowUI>();
						requirementRowUI.Init(curCost.itemTypeId, diffQuantity);
						requirementRowUI.Activate(constructionRowHolder);
						constructionRows.Add(requirementRowUI);
					}
				}
			}
		}
	}

	void ClearRequirementRows()
	{
		int i = requirementRows.Count;
		while (i-- > 0)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem(requirementRows[i]);
		}
		requirementRows.Clear();
	}

	/// <summary>
	/// Clears any earlier rows first, so calling it twice does not stack duplicates.
	/// </summary>
	void DrawRequirementRows(List<Requirement> requirements)
	{
		ClearRequirementRows();

		for (int i = 0; i < requirements.Count; i++)
		{
			ConstructionInfoPanelRequirementsRowUI requirementRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ConstructionInfoPanelRequirementsRowUI>();
			requirementRowUI.Init(requirements[i]);
			requirementRowUI.Activate(requirementsRowHolder);

			requirementRows.Add(requirementRowUI);
		}
	}

	/// <summary>
	/// The lock messages are checked in a fixed order, and the first match wins: construction,
	/// active research, repair, then unmet requirements. The button's interactable state comes only
	/// from CanUpgrade, whatever the label says.
	/// </summary>
	public override void Refresh()
	{
		bool isUpgrading = building.IsUpgrading();

		preUpgradeGrp.SetActive(!isUpgrading);
		upgradingGrp.SetActive(isUpgrading);

		upgradeBtn.gameObject.SetActive(!isUpgrading);
		upgradeBtn.interactable = building.CanUpgrade();

		if (building.IsUnderConstruction())
		{
			upgradeLockLbl.text = constructionLockMessage;
		}
		else if (building.techResearchData != null && building.techResearchData.GetActiveResearchProject() != null)
		{
			upgradeLockLbl.text = researchingMessage;
		}
		else if (building.militaryData != null && building.militaryData.captureState == BuildingMilitaryData.CaptureState.UNDER_REPAIR)
		{
			upgradeLockLbl.text = repairingMessage;
		}
		else if (!Requirement.CheckRequirements(building.ownerData.owner, building.constructionData.GetUpgradeInfo().requirements))
		{
			upgradeLockLbl.text = researchNotUnlockedMessage.ParseGameText();
		}
		else
		{
			upgradeLockLbl.text = "";
		}

		cancelBtn.gameObject.SetActive(building.IsUpgrading());

		if (building.IsUpgrading())
		{
			// Example: progress 0.456 sets the bar to 0.456 times maxBarWidth and the label to
			// "46%".
			float progress = building.GetUpgradeProgress();

			Vector2 size = progressBarImg.rectTransform.sizeDelta;
			size.x = maxBarWidth * progress;
			progressBarImg.rectTransform.sizeDelta = size;
			progressBarImg.color = ResourceSingleton<GameColours>.Instance.UI_DEFAULT_CAPACITY;

			upgradingProgressLbl.text = ReusableData.FormatString("{0}%", Mathf.RoundToInt(progress * 100f).ToString());

			// Pause and resume buttons swap, and so do the paused and progress groups, so only one
			// of each pair is visible.
			bool isPaused = building.constructionData.IsPreparedPaused();
			pauseBtn.gameObject.SetActive(!isPaused);
			resumeBtn.gameObject.SetActive(isPaused);
			pausedGrp.SetActive(isPaused);
			progressGrp.SetActive(!isPaused);
		}

		int i, l;
		i = 0;
		l = progressRows.Count;
		while (i < l)
		{
			progressRows[i].Refresh();
			i++;
		}

		// Runs only after a Draw that queued it, and only while a next age exists.
		if (hasQueuedHighlightLayers)
		{
			if (building.IsMilitaryBuilding() && building.age.ToNextAge() != Age._NONE)
			{
				int range = building.GetInfo().GetAgeCompInfo<BuildingMilitaryDataInfo>(building.age.ToNextAge(), EntityDataComponent.TypeID.Building_Military).ownershipRange;
				// Scans the square of offsets from minus range to plus range around the core tile
				// and keeps tiles whose distance is strictly under range. A tile exactly at range
				// gives 1 - 1 = 0 and is skipped. A range of 0 gives 0/0, which is NaN, so nothing
				// is marked.
				for (int x = -range; x <= range; x++)
				{
					for (int y = -range; y <= range; y++)
					{
						FloorIntVector2 coord = building.militaryData.coreLayer.coord + new FloorIntVector2(x, y);
						FloorTile tile = Game.instance.floorData.GetFloorTile(coord);
						if (tile != null)
						{
							float distance = FloorIntVector2.Distance(building.militaryData.coreLayer.coord, coord);
							if (1f - distance / range > 0f)
							{
								tile.IsOnlyOwner(building);
								// Unowned tiles go to the second overlay group. Owned tiles that
								// do not yet list this building in ownerPowerBuildingDict go to
								// the first.
								if (tile.owner == null)
								{
									main2OverlayGroup.Set(tile.layers, TerrainOverlayTypeId.TerritoryGain, default(Color));
								}
								else if (tile.ownerPowerBuildingDict == null || !tile.ownerPowerBuildingDict.ContainsKey(building))
								{
									main1OverlayGroup.Set(tile.layers, TerrainOverlayTypeId.TerritoryGain, default(Color));
								}
							}
						}
					}
				}
			}
			hasQueuedHighlightLayers = false;
		}
	}

	/// <summary>
	/// Rows and overlay groups are released before base.Close, and the building is unbound only
	/// after it.
	/// </summary>
	public override void Close()
	{
		Clear();

		GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(main1OverlayGroup);
		GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(main2OverlayGroup);
		main1OverlayGroup = null;
		main2OverlayGroup = null;

		base.Close();

		building = null;
		isUpgradeLocked = false;
	}

	public void LockUpgrade(bool isUpgradeLocked)
	{
		this.isUpgradeLocked = isUpgradeLocked;
	}

	void ConfirmUpgrade()
	{
		Game.instance.RecordUserCommand(new ChangeBuildingUpgradeUserCommand(building, true), Player.me);
	}
	/// <summary>
	/// The tutorial lock blocks the command with an alert and returns before any upgrade is
	/// recorded.
	/// </summary>
	public void ClickUpgrade()
	{
		if (isUpgradeLocked)
		{
			WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams() { message = "You can't upgrade in this tutorial yet!" });
			return;
		}

		// A level 2 Workshop gets a confirmation warning first, when BREAD_MAKING_1 is not
		// researched and LOBSTER is not among the codex resource ids. ConfirmUpgrade runs only if
		// the player accepts.
		if (building.typeId == BuildingID.Workshop && building.age == Age.LEVEL_2 && !Player.me.HasResearchedTech(TechID.BREAD_MAKING_1) && !Game.instance.codex.GetResourceIds().Contains(ItemID.LOBSTER))
		{
			GameUI.instance.alertPanelUI.Init(ReusableData.FormatString(LocalizationManager.GetTranslation("WorkshopUpgradeWarning1"), building.GetName(), Lexicon.GetName(TechID.BREAD_MAKING_1)).ParseGameText(),
				() => ConfirmUpgrade());
		}
		else
		{
			ConfirmUpgrade();
		}
	}

	/// <summary>
	/// Pause and resume are the same status command, with true for pause and false for resume.
	/// </summary>
	public void ClickPauseUpgrade()
	{
		Game.instance.RecordUserCommand(new ChangeBuildingUpgradeStatusUserCommand(building, true), Player.me);
	}

	public void ClickResumeUpgrade()
	{
		Game.instance.RecordUserCommand(new ChangeBuildingUpgradeStatusUserCommand(building, false), Player.me);
	}

	public void ClickCancel()
	{
		// Holding the skip-warning hotkey cancels at once. Otherwise the alert names that hotkey
		// and records the cancel only on confirmation.
		if (!Input.GetKey(HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning]))
		{
			GameUI.instance.alertPanelUI.Init
			(
				ReusableData.FormatString(LocalizationManager.GetTranslation("CancelUpgradeWarning"), building.GetName(), HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning].ToName()),
				() => Game.instance.RecordUserCommand(new ChangeBuildingUpgradeUserCommand(building, false), Player.me)
			);
		}
		else
		{
			Game.instance.RecordUserCommand(new ChangeBuildingUpgradeUserCommand(building, false), Player.me);
		}
	}
}
