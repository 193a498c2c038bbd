/*
 * Shows the details of one constructible entity: a building gets age tabs plus an info tab, and
 * any other entity gets only a description. Open stores the target, clears the tabs under the
 * isResetting guard, picks the starting age and calls ChangeSection. After that, tab toggles,
 * AdvanceToNextAvailableSection and the research and building events drive ChangeSection or
 * RefreshSection. ChangeSection records the section and age, syncs the build input state and the
 * entity icon, and RefreshSection rebuilds the subheader and subpanels from the entity's data for
 * that age. InitGame must run before those events can refresh the panel, and UnInitGame removes
 * the listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System;
using DarkTonic.MasterAudio;
using I2.Loc;

public class ConstructionInfoPanelUI : BaseMonoBehaviour
{
	/// <summary>
	/// AdvanceToNextAvailableSection walks these values in order and uses each value as its index
	/// in EnumUtil's list; _Unset matches no tab there and is passed over.
	/// </summary>
	public enum Section
	{
		_Unset,
		Age,
		Info
	}

	public TextMeshProUGUI titleLbl;
	public Button closeBtn;

	[Header("Age Tabs")]
	public GameObject tabsGrp;
	/// <summary>
	/// Tab i stands for (Age)i, so index 1 is the LEVEL_2 tab, as ToggleAge2 and the upgrade prompt
	/// in Open show.
	/// </summary>
	public ConstructionInfoPanelAgeTabUI[] ageTabUIs;
	public Color ageTabIconDefaultCol;
	public Color ageTabIconLockedCol;
	public Toggle infoTabTgl;

	[Header("Sections")]
	public GameObject subHeaderGrp;
	public TextMeshProUGUI subHeaderTitleLbl;

	[Header("Age Panels")]
	public ConstructionInfoPanelConstructionHintUI constructionHintUI;
	public ConstructionInfoPanelProductionUI productionUI;
	public ConstructionInfoPanelMilitaryUI militaryUI;
	public ConstructionInfoPanelNaturalResourcesUI naturalResourcesUI;
	public ConstructionInfoPanelStorageUI storageUI;
	public ConstructionInfoPanelCostsUI costsUI;
	public ConstructionInfoPanelRequirementsUI requirementsUI;
	public ConstructionInfoPanelBuildingLimitsUI buildingLimitsUI;
	public ConstructionInfoPanelProximityBoostUI proximityBoostUI;
	public ConstructionInfoPanelBotCreationUI botCreationUI;

	[Header("Info Panel")]
	public ConstructionInfoPanelInfoPanelUI infoPanelUI;

	[Header("RoadBridgeConstuction Panel")]
	public ConstructionInfoPanelRoadBridgeSegmentCostsUI roadBridgeSegmentCostsUI;
	public ConstructionInfoPanelRoadBridgeMaxLengthUI roadBridgeMaxLengthUI;

	[Header("Audio")]
	[SoundGroup]
	public string toggleTabSFX;

	/// <summary>
	/// True while Open switches every toggle off, so the toggle handlers ignore the isOn changes
	/// this causes.
	/// </summary>
	private bool isResetting;
	/// <summary>
	/// Set by Open and cleared by Close; the toggle handlers and both event callbacks do nothing
	/// while it is false.
	/// </summary>
	private bool isOpen;

	/// <summary>
	/// Age currently shown; ChangeSection may replace the requested age with the building's lowest
	/// age.
	/// </summary>
	public Age currentAge{ get; private set; }
	private Age selectedAge;

	private Section currentSection;

	private EntityInfo entityInfo;
	private ConstructionEntityIconUI entityIconUI;

	/// <summary>
	/// Subscribes the two events that refresh the open panel; each call must be paired with
	/// UnInitGame.
	/// </summary>
	public void InitGame()
	{
		GameEventAggregator.Listen(this, "meResearchedTech", OnTechResearched);
		GameEventAggregator.Listen(this, "meBuildingCreated", OnBuildingCreated);
	}

	public void UnInitGame()
	{
		GameEventAggregator.StopListening(this, "meResearchedTech");
		GameEventAggregator.StopListening(this, "meBuildingCreated");
	}

	public void Open(ConstructionEntityIconUI entityIconUI, EntityInfo entityInfo, Age presetAge)
	{
		this.entityIconUI = entityIconUI;
		this.entityInfo = entityInfo;
		// ChangeSection overwrites this below; a presetAge of _NONE means use the remembered age,
		// or else LEVEL_1.
		currentAge = presetAge;

		isOpen = true;
		gameObject.SetActive(true);

		string name = Lexicon.GetName(entityInfo.type, entityInfo.byteTypeId);
		titleLbl.text = name;

		// In the first scenario the panel can't be closed until the player owns more than two
		// buildings.
		closeBtn.gameObject.SetActive(Game.instance.scenarioData.scenarioId != ScenarioID.SCENARIO_A || Player.me.buildings.Count > 2);
		tabsGrp.SetActive(entityInfo.type == EntityInfo.Type.BUILDING);
		subHeaderGrp.SetActive(entityInfo.type == EntityInfo.Type.BUILDING && (entityInfo as BuildingInfo).ageComponentsDict.Count > 1);

		// isOpen is already true here, so the flag is what keeps the handlers from acting on these
		// resets.
		isResetting = true;
		foreach(ConstructionInfoPanelAgeTabUI ageTabUI in ageTabUIs)
		{
			ageTabUI.mainTgl.isOn = false;
		}
		infoTabTgl.isOn = false;
		isResetting = false;

		if(entityInfo.type == EntityInfo.Type.BUILDING)
		{
			BuildingInfo buildingInfo = entityInfo as BuildingInfo;

			// Get last selected age
			if(presetAge == Age._NONE && Player.me.lastSelectedBuildingAgeDict.ContainsKey(buildingInfo.typeId))
			{
				// ChangeSection fills this dictionary each time a valid age is shown, so the panel
				// reopens on the last age the player viewed for this type.
				presetAge = Player.me.lastSelectedBuildingAgeDict[buildingInfo.typeId];
			}
			else if(presetAge == Age._NONE)
			{
				presetAge = Age.LEVEL_1;
			}

			// Slot i holds whether the player can place this building at (Age)i, one slot per age
			// tab.
			bool[] isAgeUnlockedArr = new bool[5];
			for(int i = 0; i < isAgeUnlockedArr.Length; i++)
			{
				isAgeUnlockedArr[i] = Player.me.CanPlaceBuildingAtAge(buildingInfo.typeId, (Age)i);
			}

			for(int i = 0; i < ageTabUIs.Length; i++)
			{
				ConstructionInfoPanelAgeTabUI ageTabUI = ageTabUIs[i];
				// Tabs for ages the building lacks are hidden, while ages it has but the player
				// can't place yet stay visible with the locked overlay and tint.
				ageTabUI.gameObject.SetActive(buildingInfo.HasAge((Age)i));
				ageTabUI.lockedGrp.SetActive(!isAgeUnlockedArr[i]);
				ageTabUI.iconImg.color = isAgeUnlockedArr[i] ? ageTabIconDefaultCol : ageTabIconLockedCol;
			}

			if(presetAge != Age._NONE)
			{
				int index = (int)presetAge;
				// For example, a presetAge of LEVEL_3 turns on ageTabUIs[(int)Age.LEVEL_3], and
				// ChangeSection is then called directly with the same age.
				ageTabUIs[index].mainTgl.isOn = true;
				ChangeSection(Section.Age, presetAge);
			}
			else
			{
				// Picks the highest placeable age: if ages 0 to 2 are unlocked, index 2 is chosen.
				for(int i = isAgeUnlockedArr.Length - 1; i >= 0; i--)
				{
					if(isAgeUnlockedArr[i])
					{
						ageTabUIs[i].mainTgl.isOn = true;
						ChangeSection(Section.Age, (Age)i);
						break;
					}
				}
			}

			// Tutorial overlays appear only outside sandbox, at most one per Open, checked in this
			// order.
			if(!Game.instance.isSandbox)
			{
				if(Player.me.shouldShowOverlayGeneralUpgrade && buildingInfo.ageComponentsDict.Count > 1)
				{
					GameUI.instance.tutorialDialoguePanelUI.constructionDialogueOverlayUI.CustomInit(TutorialDialogueID._Overlay_GeneralBuildingUpgrade);
					// Starts the prompt animation on the LEVEL_2 tab; ToggleAge2 sets it back to
					// Normal.
					ageTabUIs[1].promptAnm.SetBool("Prompt", true);
				}
				else if(buildingInfo.typeId == BuildingID.Watchtower && Player.me.shouldShowOverlayWatchtowerUpgrade)
				{
					GameUI.instance.tutorialDialoguePanelUI.constructionDialogueOverlayUI.CustomInit(TutorialDialogueID._Overlay_WatchtowerUpgrade);
				}
				else if(buildingInfo.typeId == BuildingID.Surface_Mine && Player.me.shouldShowOverlaySurfaceMineUpgrade)
				{
					GameUI.instance.tutorialDialoguePanelUI.constructionDialogueOverlayUI.CustomInit(TutorialDialogueID._Overlay_SurfaceMineUpgrade);
				}
				else if(buildingInfo.typeId == BuildingID.Shaft_Mine && Player.me.shouldShowOverlayShaftMineUnlock)
				{
					GameUI.instance.tutorialDialoguePanelUI.constructionDialogueOverlayUI.CustomInit(TutorialDialogueID._Overlay_ShaftMineUnlock);
				}
			}
		}
		else
		{
			// Non-building entities have no age tabs, so they always open in the Info section.
			infoTabTgl.isOn = true;
			ChangeSection(Section.Info, Age.LEVEL_1);
		}

		RefreshNewIcons();
	}

	/// <summary>
	/// Clears every "new" badge, then shows it on each tab whose age is listed for this building in
	/// the construction panel's newlyUnlockedValidBuildingAges; non-buildings keep all badges
	/// hidden.
	/// </summary>
	private void RefreshNewIcons()
	{
		foreach(ConstructionInfoPanelAgeTabUI ageTabUI in ageTabUIs)
		{
			ageTabUI.newGrp.SetActive(false);
		}

		if(entityInfo.type == EntityInfo.Type.BUILDING)
		{
			BuildingID buildingId = (entityInfo as BuildingInfo).typeId;
			for(int i = 0; i < ageTabUIs.Length; i++)
			{
				ageTabUIs[i].newGrp.SetActive(GameUI.instance.constructionPanelUI.newlyUnlockedValidBuildingAges.ContainsKey(buildingId)
					&& GameUI.instance.constructionPanelUI.newlyUnlockedValidBuildingAges[buildingId].Contains((Age)i));
			}
		}
	}

	// Used to advance to the next section (next age)
	public void AdvanceToNextAvailableSection()
	{
		// Acts only on an open panel that shows a building.
		if(entityInfo == null || entityInfo.type != EntityInfo.Type.BUILDING || !gameObject.activeSelf)
		{
			return;
		}

		// First try to advance an age
		if(currentSection == Section.Age)
		{
			// Falls back to LEVEL_1 when no age tab is on.
			Age selectedAge = Age.LEVEL_1;
			for(int i = 0; i < ageTabUIs.Length; i++)
			{
				if(ageTabUIs[i].mainTgl.isOn)
				{
					selectedAge = (Age)i;
					break;
				}
			}

			// For example, with the LEVEL_2 tab on and a building that has LEVEL_3, the LEVEL_3
			// toggle is switched on and the call ends there.
			Age nextAge = selectedAge.ToNextAge();
			if((entityInfo as BuildingInfo).HasAge(nextAge))
			{
				ageTabUIs[(int)nextAge].mainTgl.isOn = true;
				return;
			}
		}

		// Otherwise it cycles through the Section values after currentSection, wrapping to the
		// start, until it finds a section with a visible toggle or arrives back at currentSection.
		// For example, from Age it tries Info (index 2) first; if that toggle is inactive it wraps
		// to _Unset (no case), then reaches Age, which equals currentSection, and stops.
		List<ConstructionInfoPanelUI.Section> sections = EnumUtil.GetValueList<Section>();

		int nextSectionIndex = (int)currentSection;
		bool foundNewSection = true;
		while(foundNewSection)
		{
			nextSectionIndex++;

			if(nextSectionIndex >= sections.Count)
			{
				nextSectionIndex = 0;
			}

			Section section = sections[nextSectionIndex];
			if(section == currentSection)
			{
				break;
			}

			switch(section)
			{
				case Section.Age:
					// Picks the first tab whose toggle object is active, which is the lowest age
					// shown.
					for(int i = 0; i < ageTabUIs.Length; i++)
					{
						if(ageTabUIs[i].mainTgl.gameObject.activeSelf)
						{
							ageTabUIs[i].mainTgl.isOn = true;
							return;
						}
					}

					break;
				case Section.Info:
					if(infoTabTgl.gameObject.activeSelf)
					{
						infoTabTgl.isOn = true;
						return;
					}

					break;
			}
		}
	}

	/// <summary>
	/// Records the section and age. For a building, an age it lacks is replaced by the player's
	/// lowest age for that type, and a valid age is remembered for the next Open. The build input
	/// state and the icon then follow the final age before the panel and badges are redrawn. The
	/// cast assumes the current input state is an InputBuildState whenever a building is shown.
	/// </summary>
	public void ChangeSection(Section newSection, Age selectedAge = Age.LEVEL_1)
	{
		currentSection = newSection;
		currentAge = selectedAge;

		// Choosing any age above LEVEL_1 counts as seeing the general upgrade; this is checked
		// against the requested age, before any fallback.
		if(currentAge > Age.LEVEL_1)
		{
			Player.me.RegisterGeneralUpgradeSeen();
		}

		if(entityInfo.type == EntityInfo.Type.BUILDING)
		{
			BuildingID buildingId = (entityInfo as BuildingInfo).typeId;

			if((entityInfo as BuildingInfo).HasAge(currentAge) == false)
			{
				currentAge = Player.me.GetLowestAgeForBuildingTypeId(buildingId);
			}
			else
			{
				Player.me.lastSelectedBuildingAgeDict[buildingId] = currentAge;
			}

			(InputManager.instance.currentInputState as InputBuildState).ChangeBuilding(buildingId, currentAge);

			GameUI.instance.constructionPanelUI.OnValidBuildingSeen(buildingId, currentAge);
		}

		if(entityIconUI != null)
		{
			entityIconUI.UpdateIcon(currentAge);
		}

		// RefreshNewIcons runs after OnValidBuildingSeen, so the badges are rebuilt from the
		// construction panel's current set.
		RefreshSection();
		RefreshNewIcons();
	}

	/// <summary>
	/// Rebuilds the subheader and subpanels from currentSection and currentAge. The event callbacks
	/// also call it, so the shown data updates without changing the tab.
	/// </summary>
	private void RefreshSection()
	{
		if(currentSection == Section.Info)
		{
			subHeaderTitleLbl.text = LocalizationManager.GetTranslation("ConstructionPanel_Info");
		}
		else if(Player.me.CanPlaceBuildingAtAge((entityInfo as BuildingInfo).typeId, currentAge) == false)
		{
			// Only buildings reach this cast, because non-buildings stay in the Info section. The
			// text has the form "{age name} ({locked text})".
			subHeaderTitleLbl.text = ReusableData.FormatString("{0} ({1})", currentAge.ToName(), LocalizationManager.GetTranslation("ConstructionPanel_LevelLocked"));
		}
		else
		{
			subHeaderTitleLbl.text = currentAge.ToName();
		}

		// Every subpanel is hidden first; only those whose Init is called below can show data for
		// this section.
		constructionHintUI.gameObject.SetActive(false);
		productionUI.gameObject.SetActive(false);
		militaryUI.gameObject.SetActive(false);
		naturalResourcesUI.gameObject.SetActive(false);
		storageUI.gameObject.SetActive(false);
		costsUI.gameObject.SetActive(false);
		requirementsUI.gameObject.SetActive(false);
		buildingLimitsUI.gameObject.SetActive(false);
		proximityBoostUI.gameObject.SetActive(false);
		botCreationUI.gameObject.SetActive(false);
		infoPanelUI.gameObject.SetActive(false);
		roadBridgeSegmentCostsUI.gameObject.SetActive(false);
		roadBridgeMaxLengthUI.gameObject.SetActive(false);

		if(entityInfo.type == EntityInfo.Type.BUILDING && currentSection != Section.Info)
		{
			BuildingInfo buildingInfo = entityInfo as BuildingInfo;
			// The result is used without a null check, so each age shown must carry a construction
			// component.
			BuildingConstructionDataInfo buildingConstructionInfo = buildingInfo.GetAgeCompInfo<BuildingConstructionDataInfo>(currentAge, EntityDataComponent.TypeID.Building_Construction);
			List<Cost> costList = buildingConstructionInfo.costs;
			float time = buildingConstructionInfo.time;
			// The costs panel is skipped when the cost list is empty.
			if(costList.Count > 0)
			{
				costsUI.Init(costList, time);
			}

			// Production
			BuildingFuelConsumptionDataInfo fuelConsumptionInfo = buildingInfo.GetAgeCompInfo<BuildingFuelConsumptionDataInfo>(currentAge, EntityDataComponent.TypeID.Building_Fuel_Consumption);
			BuildingTechResearchDataInfo techResearchInfo = buildingInfo.GetAgeCompInfo<BuildingTechResearchDataInfo>(currentAge, EntityDataComponent.TypeID.Building_Tech_Research);
			BuildingProductionDataInfo productionInfo = buildingInfo.GetAgeCompInfo<BuildingProductionDataInfo>(currentAge);
			// The production panel shows if this age produces or researches; the fuel info may be
			// null.
			if(productionInfo != null || techResearchInfo != null)
			{
				productionUI.Init(buildingInfo.typeId, productionInfo, fuelConsumptionInfo, techResearchInfo);
			}

			// Military
			BuildingMilitaryDataInfo militaryInfo = buildingInfo.GetAgeCompInfo<BuildingMilitaryDataInfo>(currentAge, EntityDataComponent.TypeID.Building_Military);
			if(militaryInfo != null && militaryInfo.canBeAttacked)
			{
				militaryUI.Init(militaryInfo);
			}

			// Natural resources
			BuildingProductionResourceCollectorDataInfo surfaceMineInfo = buildingInfo.GetAgeCompInfo<BuildingProductionResourceCollectorDataInfo>(currentAge, EntityDataComponent.TypeID.Building_Production_Resource_Collector);
			if(surfaceMineInfo != null)
			{
				naturalResourcesUI.Init(surfaceMineInfo);
			}

			BuildingProductionMountainMineDataInfo mountainMineInfo = buildingInfo.GetAgeCompInfo<BuildingProductionMountainMineDataInfo>(currentAge, EntityDataComponent.TypeID.Building_Production_Mountain_Mine);
			if(mountainMineInfo != null)
			{
				naturalResourcesUI.Init(mountainMineInfo);
			}

			// Storage
			BuildingStorageDataInfo storageInfo = buildingInfo.GetCompInfo<BuildingStorageDataInfo>(EntityDataComponent.TypeID.Building_Storage_Temporary);
			if(storageInfo != null && storageInfo.isStorehouse)
			{
				storageUI.Init(storageInfo);
			}

			// Requirements
			if(buildingConstructionInfo.requirements.Count > 0)
			{
				requirementsUI.Init(buildingConstructionInfo.requirements);
			}

			// Needed construction for train hint
			if(buildingInfo.typeId.IsTrainStation())
			{
				constructionHintUI.Init();
			}

			// Building Limit
			if(buildingInfo.maxAmount > -1)
			{
				buildingLimitsUI.Init(buildingInfo);
			}

			// Proximity Boost
			BuildingProximityBoostDataInfo proximityBoostInfo = buildingInfo.GetAgeCompInfo<BuildingProximityBoostDataInfo>(currentAge, EntityDataComponent.TypeID.Building_Proximity_Boost);
			if(proximityBoostInfo != null)
			{
				proximityBoostUI.Init(proximityBoostInfo);
			}

			// Bot Creation
			if(buildingInfo.GetCompInfo<BuildingBotCreationDataInfo>(EntityDataComponent.TypeID.Building_Bot_Creation) != null)
			{
				botCreationUI.Init();
			}
		}
		else
		{
			// Reached for a building's Info section and for every non-building; road bridges also
			// get per-segment costs, a max length and any requirements.
			infoPanelUI.Init(Lexicon.GetFullDescription(entityInfo.type, entityInfo.byteTypeId));

			if(entityInfo.type == EntityInfo.Type.ROAD_BRIDGE)
			{
				RoadBridgeInfo roadBridgeInfo = entityInfo as RoadBridgeInfo;
				roadBridgeSegmentCostsUI.Init(roadBridgeInfo.costsPerSegment, roadBridgeInfo.timePerSegment);
				roadBridgeMaxLengthUI.Init(roadBridgeInfo.maxLength);

				if(roadBridgeInfo.requirements.Count > 0)
				{
					requirementsUI.Init(roadBridgeInfo.requirements);
				}
			}
		}
	}

	/// <summary>
	/// Callback registered in InitGame; it re-reads the data in place and is ignored while the
	/// panel is closed.
	/// </summary>
	private void OnBuildingCreated()
	{
		if(!isOpen)
		{
			return;
		}

		RefreshSection();
	}

	/// <summary>
	/// Same as OnBuildingCreated, but for the research event.
	/// </summary>
	private void OnTechResearched()
	{
		if(!isOpen)
		{
			return;
		}

		RefreshSection();
	}

	/// <summary>
	/// Clearing isOpen leaves the toggle handlers and event callbacks inert until the next Open.
	/// </summary>
	public void Close()
	{
		isOpen = false;
		gameObject.SetActive(false);
	}

	#region Button Actions
	public void ToggleAge1(bool isOn)
	{
		if(!isOpen)
		{
			return;
		}

		// Ignores a toggle being switched off and any changes made by Open's reset.
		if(isOn && !isResetting)
		{
			MasterAudio.PlaySoundAndForget(toggleTabSFX);
			ChangeSection(Section.Age, Age.LEVEL_1);
		}
	}

	public void ToggleAge2(bool isOn)
	{
		if(!isOpen)
		{
			return;
		}

		if(isOn && !isResetting)
		{
			// Also closes the construction tutorial overlay and returns the prompt animation
			// started in Open to Normal.
			GameUI.instance.tutorialDialoguePanelUI.constructionDialogueOverlayUI.Close();
			ageTabUIs[1].promptAnm.SetBool("Normal", true);

			MasterAudio.PlaySoundAndForget(toggleTabSFX);
			ChangeSection(Section.Age, Age.LEVEL_2);
		}
	}

	public void ToggleAge3(bool isOn)
	{
		if(!isOpen)
		{
			return;
		}

		if(isOn && !isResetting)
		{
			MasterAudio.PlaySoundAndForget(toggleTabSFX);
			ChangeSection(Section.Age, Age.LEVEL_3);
		}
	}

	public void ToggleAge4(bool isOn)
	{
		if(!isOpen)
		{
			return;
		}

		if(isOn && !isResetting)
		{
			MasterAudio.PlaySoundAndForget(toggleTabSFX);
			ChangeSection(Section.Age, Age.LEVEL_4);
		}
	}

	public void ToggleAge5(bool isOn)
	{
		if(!isOpen)
		{
			return;
		}

		if(isOn && !isResetting)
		{
			MasterAudio.PlaySoundAndForget(toggleTabSFX);
			ChangeSection(Section.Age, Age.LEVEL_5);
		}
	}

	public void ToggleInfo(bool isOn)
	{
		if(!isOpen)
		{
			return;
		}

		if(isOn && !isResetting)
		{
			MasterAudio.PlaySoundAndForget(toggleTabSFX);
			// Uses ChangeSection's default age, LEVEL_1.
			ChangeSection(Section.Info);
		}
	}

	public void ClickClose()
	{
		// Hides nothing itself; it only switches input to SELECT mode.
		InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT);
	}
	#endregion
}
