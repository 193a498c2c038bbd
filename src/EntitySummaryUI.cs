/*
 * Shows a summary section for the selected entity: a text description, destroy and deconstruct
 * buttons, and floor highlights. Init decides which buttons are visible, builds structure overlays
 * for buildings, obtains two territory overlay groups and flags a one-time highlight pass, then
 * opens. Refresh rebuilds the text on each call and runs that highlight pass on its first call
 * after Init. Structure overlays are kept in step with the building through its
 * onStructuresChanged event. Close releases every overlay group, unsubscribes and drops the
 * entity. Destroy and deconstruct clicks must pass a scenario check and a confirmation before user
 * commands are recorded; the confirmation is skipped while the skip-warning hotkey is held.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;

using I2.Loc;

public class EntitySummaryUI : EntitySubInfoUI
{
	public TextMeshProUGUI infoLbl;
	public GameObject deconstructGrp;
	public Button destroyBtn;

	// Passed in references
	private Entity entity;

	private string mainFormat = "";
	private string mainNaturalResourceFormat = "F";

	private System.Text.StringBuilder strBuilder;

	/// <summary>
	/// Structure overlay groups keyed by uid: the building's uid in custom-field mode, otherwise
	/// each structure's own uid.
	/// </summary>
	private Dictionary<int, HighlightOverlayGroup> existingStructureOverlayGroupDict = new Dictionary<int, HighlightOverlayGroup>();
	/// <summary>
	/// Scratch collections for UpdateStructureOverlays: groups not yet matched to a current key,
	/// and the keys whose groups were released.
	/// </summary>
	private HashSet<HighlightOverlayGroup> tempRemainingOverlayHash = new HashSet<HighlightOverlayGroup>();
	private List<int> tempReleasedOverlayKeys = new List<int>();

	/// <summary>
	/// Set by Init so that the next Refresh draws the territory highlights once.
	/// </summary>
	private bool shouldRefreshHighlights;
	private HighlightOverlayGroup main1OverlayGroup;
	private HighlightOverlayGroup main2OverlayGroup;

	private int previousStructureCount;

	public void Init(Entity entity)
	{
		this.entity = entity;

		mainFormat = LocalizationManager.GetTranslation("SummaryUI_Yield");
		mainNaturalResourceFormat = LocalizationManager.GetTranslation("SummaryUI_YieldNatRes");

		// Deconstruct is offered only when it is allowed and not already in progress; destroy is
		// offered only for resources, boats, trains and buildings.
		deconstructGrp.SetActive(entity.CanDeconstruct() && !entity.IsDeconstructing());
		destroyBtn.gameObject.SetActive(entity.type == EntityInfo.Type.RESOURCE || entity.type == EntityInfo.Type.BOAT || entity.type == EntityInfo.Type.TRAIN || entity.type == EntityInfo.Type.BUILDING);

		// Island can't be destroyed
		if (entity.type == EntityInfo.Type.BUILDING)
		{
			// The Colony_Ship building hides both buttons, whatever the checks above decided.
			if(((Building)entity).typeId == BuildingID.Colony_Ship)
			{
				deconstructGrp.SetActive(false);
				destroyBtn.gameObject.SetActive(false);
			}
		}

		// Structures
		if (entity.type == EntityInfo.Type.BUILDING)
		{
			if (((Building)entity).structuresData != null)
			{
				UpdateStructureOverlays(((Building)entity).structuresData);
			}
		}

		// Territory Overlay
		if(main1OverlayGroup == null)
		{ 
			main1OverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
		}
		if (main2OverlayGroup == null)
		{
			main2OverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
		}

		shouldRefreshHighlights = true;

		Open();
	}

	

	public override void Close()
	{
		GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(main1OverlayGroup);
		GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(main2OverlayGroup);
		main1OverlayGroup = null;
		main2OverlayGroup = null;

		ClearStructureOverlays();

		base.Close();

		entity = null;
	}

	protected override void AddListeners()
	{
		base.AddListeners();

		if (entity.type == EntityInfo.Type.BUILDING)
		{
			if (((Building)entity).structuresData != null)
			{
				((Building)entity).structuresData.onStructuresChanged += StructuresDataOnonStructuresChanged;
			}
		}
	}

	protected override void RemoveListeners()
	{
		base.RemoveListeners();

		if (entity != null && entity.type == EntityInfo.Type.BUILDING)
		{
			if (((Building)entity).structuresData != null)
			{
				((Building)entity).structuresData.onStructuresChanged -= StructuresDataOnonStructuresChanged;
			}
		}
	}

	private void StructuresDataOnonStructuresChanged()
	{
		// This handler is only subscribed for buildings that have structure data, so the cast
		// holds here.
		UpdateStructureOverlays(((Building)entity).structuresData);
	}


	public override void Refresh()
	{
		// A new builder on each call, so text never carries over from the previous refresh.
		strBuilder = new System.Text.StringBuilder();

		switch (entity.type)
		{
			case EntityInfo.Type.BUILDING:
				Building building = (Building)entity;
				strBuilder.Append(Lexicon.GetDescription(building.typeId));
				
				infoLbl.text = strBuilder.ToString().ParseGameText();
				break;
			case EntityInfo.Type.NATURAL_RESOURCE:
				NaturalResource naturalResource = (NaturalResource)entity;
				ItemID itemFromNatural = Game.instance.codex.GetItemByNaturalResourceId(naturalResource.typeId);
				NaturalResourceGroup group = Game.instance.naturalResourceGroupDict[naturalResource.groupId];

				// The localized natural resource format takes the resource name, the group's
				// amount visible to the local player, and the item the resource yields.
				strBuilder.AppendFormat(ReusableData.FormatString(mainNaturalResourceFormat,
					CustomEnumExt.ToName(naturalResource.typeId),
					group.GetVisibleAmount(Player.me),
					CustomEnumExt.ToName(itemFromNatural)));

				strBuilder.AppendLine();
				strBuilder.AppendLine();

				strBuilder.AppendFormat(Lexicon.GetDescription(naturalResource.typeId));
				if (ResourceSingleton<DevTools>.Instance.isOn)
				{
					strBuilder.AppendLine();
					strBuilder.AppendLine();
					strBuilder.Append(ReusableData.FormatString("Group: {0}", naturalResource.groupId));
				}

				infoLbl.text = strBuilder.ToString().ParseGameText();
				break;
			case EntityInfo.Type.UNIT:
				Unit unit = (Unit)entity;
				// Age is the current tick minus the unit's birth tick, formatted as wordy game
				// time.
				strBuilder.AppendFormat(LocalizationManager.GetTranslation("BotPrintedAge"), unit.GetName(), (Game.instance.gameTick - unit.lifetimeStatsData.birthTick).FormatGameTimeRoundedWordy());

				infoLbl.text = strBuilder.ToString().ParseGameText();
				break;
			case EntityInfo.Type.FLORA:
				Flora flora = (Flora)entity;

				infoLbl.text = flora.GetDescription().ParseGameText();
				break;
			case EntityInfo.Type.RESOURCE:
				Item item = (Item)entity;
				// The description is parsed here, before the dev line is appended, so the final
				// text is not parsed again.
				strBuilder.AppendFormat(Lexicon.GetFullDescription(item.typeId).ParseGameText());
				if (ResourceSingleton<DevTools>.Instance.isOn)
				{
					strBuilder.AppendLine();
					strBuilder.AppendLine();
					strBuilder.Append(ReusableData.FormatString("Here since: {0}", (Game.instance.gameTick- item.lastCurrentStorageSetTick).FormatGameTimeShort()));
				}

				infoLbl.text = strBuilder.ToString();
				break;
			// Flags leave the label unchanged.
			case EntityInfo.Type.FLAG:
				break;
		}

		if(shouldRefreshHighlights)
		{ 
			RefreshHighlights();
			shouldRefreshHighlights = false;
		}
	}

	private void RefreshHighlights()
	{
		// Territory is off, so don't show anything
		if(!Game.instance.isTerritoryEnabled)
		{
			// Returns before clearing, so the groups are left as they are.
			return;
		}

		main1OverlayGroup.Clear();
		main2OverlayGroup.Clear();
		if (entity.type == EntityInfo.Type.BUILDING)
		{
			Building building = (Building)entity;

			if (building.IsMilitaryBuilding())
			{
				if (building.IsUnderConstruction())
				{
					// While the building is under construction, its prospective range is previewed
					// by scanning a square of side 2*range+1 around the core tile and marking
					// tiles not yet owned by this building's owner.
					int range = building.militaryData.GetInfo().ownershipRange;
					for (int x = -range; x <= range; x++)
					{
						for (int y = -range; y <= range; y++)
						{
							FloorIntVector2 coord = building.militaryData.coreLayer.coord + new FloorIntVector2(x, y);

							FloorTile t = Game.instance.floorData.GetFloorTile(coord);
							if (t != null)
							{
								if(t.owner != building.ownerData.owner)
								{
									float distance = FloorIntVector2.Distance(building.militaryData.coreLayer.coord, coord);
									if (building.occupierData.IsAdditionalLayer(coord))
									{
										// The additional layers become full, so distance doesn't matter
										distance = 0f;
									}
				
									// Falls from 1 at the core to 0 at the range edge. With range
									// 4, a distance of 2 gives 1 - 0.25 = 0.75 and the tile is
									// marked; a distance of 4 gives 0 and it is not. Additional
									// layers use distance 0, so their amount is 1.
									float amount = 1f - ((distance / range) * (distance / range));
		
									if (amount > 0f)
									{
										main1OverlayGroup.Add(t.GetTopSolidLayer(), TerrainOverlayTypeId.MilitaryRangeSoloOwner);
									}
								}
							}
						}
					}
				}
				else
				{
					Player localOwner = building.ownerData.owner;

					// Once the building is built, only tiles it counts as owned and whose owner is
					// still this player are shown. Sole ownership goes to the first group, and
					// shared ownership goes to the second with the joint overlay type.
					foreach (FloorIntVector2 coord in building.ownedTilesCoordHash)
					{
						FloorTile t = Game.instance.floorData.GetFloorTile(coord);
						if (t != null)
						{
							if(t.owner == localOwner)
							{
								bool single = t.IsOnlyOwner(building);
								FloorTileLayer topCoreLayer = t.GetTopCoreLayer();

								if (single)
								{
									main1OverlayGroup.Add(topCoreLayer, TerrainOverlayTypeId.MilitaryRangeSoloOwner);
								}
								else
								{
									main2OverlayGroup.Add(topCoreLayer, TerrainOverlayTypeId.MilitaryRangeJointOwner);
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Flags and any other type record nothing.
	/// </summary>
	private void DoDestroy()
	{
		switch (entity.type)
		{
			case EntityInfo.Type.BOAT:
				Game.instance.RecordUserCommand(new DestroyBoatUserCommand((Boat)entity), Player.me);
				break;
			case EntityInfo.Type.TRAIN:
				Game.instance.RecordUserCommand(new DestroyTrainUserCommand((Train)entity), Player.me);
				break;
			case EntityInfo.Type.BUILDING:
				Game.instance.RecordUserCommand(new DestroyBuildingUserCommand((Building)entity), Player.me);
				break;
			case EntityInfo.Type.RESOURCE:
				Game.instance.RecordUserCommand(new DestroyItemUserCommand((Item)entity), Player.me);
				break;
			case EntityInfo.Type.FLAG:
				break;
		}
	}

	private void DoDeconstruct()
	{
		Building building = (Building)entity;
		// When GetExportBuildings returns any building, a warning is shown whose two callbacks
		// both start deconstruction; only the first also records a command clearing the export
		// rules.
		HashSet<Building> buildings = building.GetExportBuildings();
		if(buildings != null && buildings.Count > 0)
		{
			GameUI.instance.alertPanelUI.Init(ReusableData.FormatString(LocalizationManager.GetTranslation("Dismantle_ExportRulesWarning"), entity.GetName()), () => DoDeconstruct2(true), () => DoDeconstruct2(false));
		}
		else
		{
			DoDeconstruct2(false);
		}
	}

	private void DoDeconstruct2(bool shouldClearExportRules)
	{
		if(shouldClearExportRules)
		{
			Game.instance.RecordUserCommand(new ClearBuildingExportRulesUserCommand((Building)entity), Player.me);
		}

		Game.instance.RecordUserCommand(new StartBuildingDeconstructionUserCommand((Building)entity), Player.me);
		// If the info panel is still open, it is switched to the deconstruction section for this
		// entity.
		if (GameUI.instance.entityInfoPanel2UI.gameObject.activeSelf)
		{
			GameUI.instance.entityInfoPanel2UI.Activate(entity, EntityInfo2PanelUI.Section.BUILDING_DECONSTRUCTION);
		}
	}

	private bool ValidateDeconstruct()
	{
		// Both validators block the action in SCENARIO_A and show the matching alert.
		if (Game.instance.scenarioData != null && Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_A)
		{
			GameUI.instance.alertPanelUI.Init(LocalizationManager.GetTranslation("DismantlingDisabledTutorial"), null);
			return false;
		}

		return true;
	}

	private bool ValidateDestroy()
	{
		if (Game.instance.scenarioData != null && Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_A)
		{
			GameUI.instance.alertPanelUI.Init(LocalizationManager.GetTranslation("DestructionDisabledTutorial"), null);
			return false;
		}

		return true;
	}


	private void UpdateStructureOverlays(BuildingStructuresData structuresData)
	{
		// Mark-and-sweep: every existing group starts as unmatched, groups still in use are
		// removed from the set, and whatever remains is released afterwards.
		tempRemainingOverlayHash.Clear();
		foreach (HighlightOverlayGroup overlay in existingStructureOverlayGroupDict.Values)
		{
			tempRemainingOverlayHash.Add(overlay);
		}

		// Treat the building as completely structure-based when its first allowance is a custom field
		bool isCustomField = true;
		// With no allowances, the building is treated as custom-field.
		if (structuresData.GetInfo().structureAllowances.Count > 0)
		{
			isCustomField = structuresData.GetInfo().structureAllowances[0].structureTypeId.ToInfo().category == Structure.Category.Custom_Field;
		}

		if (isCustomField)
		{
			// In that mode the single group is keyed by the building's uid. A reused group is
			// cleared, then filled again from the current structures.
			HighlightOverlayGroup overlayGroup;
			// They are ghosts...so we only need one overlay group for all structures
			if (!existingStructureOverlayGroupDict.TryGetValue(entity.uid, out overlayGroup))
			{
				overlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
				existingStructureOverlayGroupDict.Add(entity.uid, overlayGroup);
			}
			else
			{
				tempRemainingOverlayHash.Remove(overlayGroup);
				overlayGroup.Clear();
			}

			// Every structure's additional base layers go into this one group.
			foreach (Structure level1Data in structuresData.structures)
			{
				foreach (FloorTileLayer layer in level1Data.occupierData.additionalBaseLayers)
				{
					overlayGroup.Add(layer, TerrainOverlayTypeId.StructureExisting);
				}
			}
		}
		else
		{
			// Individual structures get their own overlay group
			foreach (Structure structure in structuresData.structures)
			{
				HighlightOverlayGroup overlayGroup;

				// Existing structures keep their group untouched, since it was filled when first
				// created; only new structures get a group filled from their layers.
				if (!existingStructureOverlayGroupDict.TryGetValue(structure.uid, out overlayGroup))
				{
					HighlightOverlayGroup newGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);

					foreach (FloorTileLayer layer in structure.occupierData.additionalBaseLayers)
					{
						newGroup.Add(layer, TerrainOverlayTypeId.StructureExisting);
					}

					existingStructureOverlayGroupDict.Add(structure.uid, newGroup);
				}
				else
				{
					tempRemainingOverlayHash.Remove(overlayGroup);
				}
			}
		}

		// Clear any remaining
		foreach (HighlightOverlayGroup overlayGroup in tempRemainingOverlayHash)
		{
			GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(overlayGroup);
		}

		// Keys are collected first because the dictionary cannot be modified while it is being
		// enumerated.
		if (tempRemainingOverlayHash.Count > 0)
		{
			tempReleasedOverlayKeys.Clear();
			foreach (KeyValuePair<int, HighlightOverlayGroup> kvp in existingStructureOverlayGroupDict)
			{
				if (tempRemainingOverlayHash.Contains(kvp.Value))
				{
					tempReleasedOverlayKeys.Add(kvp.Key);
				}
			}
			foreach (int key in tempReleasedOverlayKeys)
			{
				existingStructureOverlayGroupDict.Remove(key);
			}
			tempReleasedOverlayKeys.Clear();
		}

		tempRemainingOverlayHash.Clear();
	}

	private void ClearStructureOverlays()
	{
		// Called from Close: every group goes back to the render manager and the dictionary is
		// emptied, so a later Init starts fresh.
		foreach(HighlightOverlayGroup overlayGroup in existingStructureOverlayGroupDict.Values)
		{
			GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(overlayGroup);
		}

		existingStructureOverlayGroupDict.Clear();
	}


	public void ClickDeconstruct()
	{
		if(!ValidateDeconstruct())
		{
			return;
		}

		// Holding the RemoveSkipWarning hotkey skips the confirmation; otherwise DoDeconstruct is
		// passed to the alert as its callback.
		if (!Input.GetKey(HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning]))
		{
			GameUI.instance.alertPanelUI.Init(ReusableData.FormatString(LocalizationManager.GetTranslation("Dismantle_Warning"), entity.GetName(), HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning].ToName()), DoDeconstruct);
		}
		else
		{
			DoDeconstruct();
		}
	}

	public void ClickShowDeconstructionHelp()
	{
		GameUI.instance.entityInfoPanel2UI.OpenHelpPanel(Lexicon.HelpType.EntityInfoPanel_BuildingDeconstruction);
	}

	public void ClickDestroy()
	{
		if (!ValidateDestroy())
		{
			return;
		}

		if (!Input.GetKey(HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning]))
		{
			// Resources get a warning without the entity name, while other types get a
			// confirmation naming it; both messages mention the skip hotkey.
			GameUI.instance.alertPanelUI.Init((entity.type == EntityInfo.Type.RESOURCE) ? ReusableData.FormatString(LocalizationManager.GetTranslation("DestroyResourceWarning"), HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning].ToName()) : ReusableData.FormatString(LocalizationManager.GetTranslation("DestroyConfirm"), entity.GetName(), HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning].ToName()), DoDestroy);
		}
		else
		{
			DoDestroy();
		}
	}
}
