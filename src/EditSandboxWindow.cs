/*
 * Edits sandbox game rules through paired on/off toggles, staging every choice in a private
 * SandboxGameSettings copy and changing live game state only on save. ProcessOpen seeds that copy
 * from current Game and Player values through the Change methods, then RefreshAll pushes it onto
 * the toggles. Toggle callbacks route back into the same Change methods, and isSettingToggles
 * mutes them while Refresh methods write isOn. ClickSave runs SaveSettings, which applies each
 * staged value, rewrites building count limits for every player and closes the window. The staged
 * market choice decides whether the space port toggles can be used.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EditSandboxWindow : ProjectRomeWindow {

	[Header("Fog Of War")]
	public Toggle fogOfWarOnTgl;
	public TextMeshProUGUI fogOfWarOnLbl;
	public Toggle fogOfWarOffTgl;
	public TextMeshProUGUI fogOfWarOffLbl;
	/// <summary>
	/// Shown when the staged choice would turn fog of war off while it is currently on; see
	/// ChangeFogOfWar.
	/// </summary>
	public GameObject fogOfWarRevertWarningGrp;
	[Header("Market")]
	public Toggle marketOnTgl;
	public Toggle marketOffTgl;
	[Header("Tech Research")]
	public Toggle techResearchNoneTgl;
	public TextMeshProUGUI techResearchNoneLbl;
	public Toggle techResearchAllTgl;
	public TextMeshProUGUI techResearchAllLbl;
	/// <summary>
	/// Shown while the staged choice is ALL but the local player has not yet researched all tech,
	/// since saving then researches everything.
	/// </summary>
	public GameObject techResearchRevertWarningGrp;
	[Header("Free Construction")]
	public Toggle freeConstructionOnTgl;
	public Toggle freeConstructionOffTgl;
	[Header("Free Land Routes")]
	public Toggle freeLandRoutesOnTgl;
	public Toggle freeLandRoutesOffTgl;
	[Header("Unlimited Space Ports")]
	public TextMeshProUGUI unlimitedSpacePortsLbl;
	public TextMeshProUGUI unlimitedSpacePortsToggleOnLbl;
	public TextMeshProUGUI unlimitedSpacePortsToggleOffLbl;
	public Toggle unlimitedSpacePortsOnTgl;
	public Toggle unlimitedSpacePortsOffTgl;
	[Header("Unlimited Monuments")]
	public Toggle unlimitedMonumentsOnTgl;
	public Toggle unlimitedMonumentsOffTgl;
	[Header("Unrestricted Elevated Rail")]
	public Toggle unrestrictedElevatedRailOnTgl;
	public Toggle unrestrictedElevatedRailOffTgl;
	[Header("Free Resource Creation")]
	public Toggle freeResourceCreationOnTgl;
	public Toggle freeResourceCreationOffTgl;

	/// <summary>
	/// Label tint for the space port section when the market is staged OFF; the other sections grey
	/// their labels with Color.grey instead.
	/// </summary>
	public Color disabledLabelCol;
	
	/// <summary>
	/// Staged copy of every setting, written by the Change methods and read by the Refresh methods
	/// and SaveSettings; ProcessOpen seeds it from live values each time the window opens.
	/// </summary>
	private SandboxGameSettings sandboxGameSettings = new SandboxGameSettings();

	/// <summary>
	/// True while a Refresh method writes Toggle.isOn; every Click handler returns early while it
	/// is set, so programmatic toggle changes do not re-enter the Change methods.
	/// </summary>
	private bool isSettingToggles;

	/// <summary>
	/// Closes without applying anything, so staged choices are discarded.
	/// </summary>
	private void DoBack() {
		CloseSelf();
	}

	protected override void OnRightClick() {
		DoBack();
	}

	/// <summary>
	/// Every staged value is seeded before RefreshAll draws the toggles. ChangeMarket already
	/// redraws the space port toggles before the space port value is seeded here, and the final
	/// RefreshAll redraws them again with the seeded value.
	/// </summary>
	protected override IEnumerator ProcessOpen(MiroRix.UI.WindowParams parameters) {
		ChangeFogOfWar(Game.instance.environmentVariables.IsFogWar() ? GameSettingFogOfWar.ON : GameSettingFogOfWar.OFF);
		// Tech is staged as ALL only when the local player already has every tech, otherwise as
		// NONE.
		ChangeTechResearch(Player.me.HasResearchedAllTech() ? GameSettingTechResearch.ALL : GameSettingTechResearch.NONE);
		ChangeMarket(Game.instance.isMarketEnabled ? GameSettingMarket.ON : GameSettingMarket.OFF);
		ChangeFreeConstruction(Game.instance.isFreeConstruction ? GameSettingFreeConstruction.ON : GameSettingFreeConstruction.OFF);
		ChangeFreeLandRoutes(Game.instance.isFreeLandRoutes ? GameSettingFreeLandRoutes.ON : GameSettingFreeLandRoutes.OFF);
		ChangeUnlimitedSpacePorts(Game.instance.isSpacePortsUnlimited ? GameSettingUnlimitedSpacePorts.ON : GameSettingUnlimitedSpacePorts.OFF);
		ChangeUnlimitedMonuments(Game.instance.isMonumentUnlimited ? GameSettingUnlimitedMonuments.ON : GameSettingUnlimitedMonuments.OFF);
		ChangeUnrestrictedElevatedRail(Game.instance.isElevatedRailUnrestricted ? GameSettingUnrestrictedElevatedRail.ON : GameSettingUnrestrictedElevatedRail.OFF);
		ChangeFreeResourceCreation(Game.instance.isFreeResourceCreation ? GameSettingFreeResourceCreation.ON : GameSettingFreeResourceCreation.OFF);
		RefreshAll();
		return base.ProcessOpen(parameters);
	}

	public override void FinaliseDestroy() {
		// Flushes PlayerPrefs to disk as the window is torn down.
		PlayerPrefs.Save();
		base.FinaliseDestroy();
	}

	/// <summary>
	/// Applies the staged copy to the live game. A staged NONE for tech does nothing, so research
	/// that is already done is never undone here.
	/// </summary>
	private void SaveSettings() {
		if (sandboxGameSettings.techResearchSetting == GameSettingTechResearch.ALL) {
			Player.me.ResearchAllTechs();
		}
		Game.instance.environmentVariables.SetFogOfWar(sandboxGameSettings.fogOfWarSetting == GameSettingFogOfWar.ON);
		// Refreshes fog right after the flag changes so the map matches the new setting.
		Game.instance.RefreshAllFogOfWar();
		Game.instance.ChangeMarketEnabled(sandboxGameSettings.marketSetting == GameSettingMarket.ON);
		Game.instance.isFreeConstruction = sandboxGameSettings.freeConstructionSetting == GameSettingFreeConstruction.ON;
		Game.instance.isFreeLandRoutes = sandboxGameSettings.freeLandRoutesSetting == GameSettingFreeLandRoutes.ON;
		Game.instance.isSpacePortsUnlimited = sandboxGameSettings.unlimitedSpacePortsSetting == GameSettingUnlimitedSpacePorts.ON;
		// Unlimited removes the Space_Port and Space_Port_Large entries from each player's limit
		// dictionary; limited writes each building's maxAmount from its info back in, overwriting
		// any value already there.
		foreach (Player player in Game.instance.playerManager.players) {
			if (Game.instance.isSpacePortsUnlimited) {
				player.buildingCountLimitDict.Remove(BuildingID.Space_Port);
				player.buildingCountLimitDict.Remove(BuildingID.Space_Port_Large);
			} else {
				player.buildingCountLimitDict[BuildingID.Space_Port] = BuildingID.Space_Port.ToInfo().maxAmount;
				player.buildingCountLimitDict[BuildingID.Space_Port_Large] = BuildingID.Space_Port_Large.ToInfo().maxAmount;
			}
		}
		// Same pattern as the space ports, applied to the three monument sizes.
		Game.instance.isMonumentUnlimited = sandboxGameSettings.unlimitedMonumentsSetting == GameSettingUnlimitedMonuments.ON;
		foreach (Player player in Game.instance.playerManager.players) {
			if (Game.instance.isMonumentUnlimited) {
				player.buildingCountLimitDict.Remove(BuildingID.Monument_Large);
				player.buildingCountLimitDict.Remove(BuildingID.Monument_Medium);
				player.buildingCountLimitDict.Remove(BuildingID.Monument_Small);
			} else {
				player.buildingCountLimitDict[BuildingID.Monument_Large] = BuildingID.Monument_Large.ToInfo().maxAmount;
				player.buildingCountLimitDict[BuildingID.Monument_Medium] = BuildingID.Monument_Medium.ToInfo().maxAmount;
				player.buildingCountLimitDict[BuildingID.Monument_Small] = BuildingID.Monument_Small.ToInfo().maxAmount;
			}
		}
		Game.instance.isElevatedRailUnrestricted = sandboxGameSettings.unrestrictedElevatedRail == GameSettingUnrestrictedElevatedRail.ON;
		Game.instance.isFreeResourceCreation = sandboxGameSettings.freeResourceCreation == GameSettingFreeResourceCreation.ON;
		// Closes only after every setting has been applied.
		CloseSelf();
	}

	private void RefreshAll() {
		RefreshTechResearch();
		RefreshFogOfWar();
		RefreshMarket();
		RefreshFreeConstruction();
		RefreshFreeLandRoutes();
		RefreshUnlimitedSpacePorts();
		RefreshUnlimitedMonuments();
		RefreshUnrestrictedElevatedRail();
		RefreshFreeResourceCreation();
	}

	/// <summary>
	/// The warning compares the staged choice with live state: staging ALL while the player still
	/// lacks some tech shows it; staging NONE, or already having all tech, hides it.
	/// </summary>
	private void ChangeTechResearch(GameSettingTechResearch gameSettingTechResearch) {
		sandboxGameSettings.techResearchSetting = gameSettingTechResearch;
		techResearchRevertWarningGrp.SetActive(!Player.me.HasResearchedAllTech() && sandboxGameSettings.techResearchSetting == GameSettingTechResearch.ALL);
	}

	private void RefreshTechResearch() {
		isSettingToggles = true;
		bool researchMode = Player.me.HasResearchedAllTech();

		// Disable switch once all tech has been researched.
		techResearchNoneTgl.interactable = !researchMode;
		techResearchAllTgl.interactable = !researchMode;

		// Both labels go grey together once everything is researched, matching the disabled
		// toggles.
		techResearchNoneLbl.color = techResearchAllLbl.color = researchMode ? Color.grey : Color.white;

		// The pair is written as an exclusive choice from the single staged value.
		techResearchNoneTgl.isOn = sandboxGameSettings.techResearchSetting == GameSettingTechResearch.NONE;
		techResearchAllTgl.isOn = sandboxGameSettings.techResearchSetting == GameSettingTechResearch.ALL;
		isSettingToggles = false;
	}

	private void ChangeFogOfWar(GameSettingFogOfWar newFogOfWarSetting) {
		sandboxGameSettings.fogOfWarSetting = newFogOfWarSetting;
		// Shown only when fog is live now and the staged choice is OFF.
		fogOfWarRevertWarningGrp.SetActive(Game.instance.environmentVariables.IsFogWar() && sandboxGameSettings.fogOfWarSetting == GameSettingFogOfWar.OFF);
	}

	private void RefreshFogOfWar() {
		isSettingToggles = true;
		// The toggles stay usable only if territory is enabled and fog is currently live; once fog
		// is off in the game, this window cannot turn it back on.
		bool fogOfWarModAvailable = Game.instance.isTerritoryEnabled && Game.instance.environmentVariables.IsFogWar();

		// Disable switch if fog of war mod is not active.
		fogOfWarOnTgl.interactable = fogOfWarModAvailable;
		fogOfWarOffTgl.interactable = fogOfWarModAvailable;
		fogOfWarOnLbl.color = fogOfWarOffLbl.color = !fogOfWarModAvailable ? Color.grey : Color.white;

		fogOfWarOnTgl.isOn = sandboxGameSettings.fogOfWarSetting == GameSettingFogOfWar.ON;
		fogOfWarOffTgl.isOn = sandboxGameSettings.fogOfWarSetting == GameSettingFogOfWar.OFF;
		isSettingToggles = false;
	}
	/// <summary>
	/// Changing the market also updates the space port section, which is usable only while the
	/// market is staged ON.
	/// </summary>
	private void ChangeMarket(GameSettingMarket newMarketSetting) {
		sandboxGameSettings.marketSetting = newMarketSetting;
		RefreshUnlimitedSpacePortsAvailable();
	}

	private void RefreshMarket() {
		isSettingToggles = true;
		marketOnTgl.isOn = sandboxGameSettings.marketSetting == GameSettingMarket.ON;
		marketOffTgl.isOn = sandboxGameSettings.marketSetting == GameSettingMarket.OFF;
		isSettingToggles = false;
		RefreshUnlimitedSpacePortsAvailable();
	}

	/// <summary>
	/// With the market staged OFF, both space port toggles are disabled and switched off; those
	/// isOn writes reach the Click handlers with false and are ignored, so the staged space port
	/// value survives. With the market ON, the toggles are redrawn from that value.
	/// </summary>
	private void RefreshUnlimitedSpacePortsAvailable() {
		unlimitedSpacePortsOnTgl.interactable = unlimitedSpacePortsOffTgl.interactable = sandboxGameSettings.marketSetting == GameSettingMarket.ON;
		unlimitedSpacePortsLbl.color = unlimitedSpacePortsToggleOnLbl.color = unlimitedSpacePortsToggleOffLbl.color = sandboxGameSettings.marketSetting == GameSettingMarket.ON ? Color.white : disabledLabelCol;
		if (sandboxGameSettings.marketSetting == GameSettingMarket.OFF) {
			unlimitedSpacePortsOnTgl.isOn = false;
			unlimitedSpacePortsOffTgl.isOn = false;
			return;
		}
		RefreshUnlimitedSpacePorts();
	}

	private void ChangeFreeConstruction(GameSettingFreeConstruction newFreeConstructionSetting) {
		sandboxGameSettings.freeConstructionSetting = newFreeConstructionSetting;
	}

	private void RefreshFreeConstruction() {
		isSettingToggles = true;
		freeConstructionOnTgl.isOn = sandboxGameSettings.freeConstructionSetting == GameSettingFreeConstruction.ON;
		freeConstructionOffTgl.isOn = sandboxGameSettings.freeConstructionSetting == GameSettingFreeConstruction.OFF;
		isSettingToggles = false;
	}

	private void ChangeFreeLandRoutes(GameSettingFreeLandRoutes newFreeLandRoutesSetting) {
		sandboxGameSettings.freeLandRoutesSetting = newFreeLandRoutesSetting;
	}

	private void RefreshFreeLandRoutes() {
		isSettingToggles = true;
		freeLandRoutesOnTgl.isOn = sandboxGameSettings.freeLandRoutesSetting == GameSettingFreeLandRoutes.ON;
		freeLandRoutesOffTgl.isOn = sandboxGameSettings.freeLandRoutesSetting == GameSettingFreeLandRoutes.OFF;
		isSettingToggles = false;
	}

	private void ChangeUnlimitedSpacePorts(GameSettingUnlimitedSpacePorts newUnlimitedSpacePortsSetting) {
		sandboxGameSettings.unlimitedSpacePortsSetting = newUnlimitedSpacePortsSetting;
	}

	private void RefreshUnlimitedSpacePorts() {
		// Skipped while the market is staged OFF so both toggles stay switched off.
		if (sandboxGameSettings.marketSetting == GameSettingMarket.OFF) return;
		isSettingToggles = true;
		unlimitedSpacePortsOnTgl.isOn = sandboxGameSettings.unlimitedSpacePortsSetting == GameSettingUnlimitedSpacePorts.ON;
		unlimitedSpacePortsOffTgl.isOn = sandboxGameSettings.unlimitedSpacePortsSetting == GameSettingUnlimitedSpacePorts.OFF;
		isSettingToggles = false;
	}

	private void ChangeUnlimitedMonuments(GameSettingUnlimitedMonuments newUnlimitedMonumentsSetting) {
		sandboxGameSettings.unlimitedMonumentsSetting = newUnlimitedMonumentsSetting;
	}

	private void RefreshUnlimitedMonuments() {
		isSettingToggles = true;
		unlimitedMonumentsOnTgl.isOn = sandboxGameSettings.unlimitedMonumentsSetting == GameSettingUnlimitedMonuments.ON;
		unlimitedMonumentsOffTgl.isOn = sandboxGameSettings.unlimitedMonumentsSetting == GameSettingUnlimitedMonuments.OFF;
		isSettingToggles = false;
	}

	private void ChangeUnrestrictedElevatedRail(GameSettingUnrestrictedElevatedRail newUnrestrictedElevatedRailSetting) {
		sandboxGameSettings.unrestrictedElevatedRail = newUnrestrictedElevatedRailSetting;
	}

	private void RefreshUnrestrictedElevatedRail() {
		isSettingToggles = true;
		unrestrictedElevatedRailOnTgl.isOn = sandboxGameSettings.unrestrictedElevatedRail == GameSettingUnrestrictedElevatedRail.ON;
		unrestrictedElevatedRailOffTgl.isOn = sandboxGameSettings.unrestrictedElevatedRail == GameSettingUnrestrictedElevatedRail.OFF;
		isSettingToggles = false;
	}

	private void ChangeFreeResourceCreation(GameSettingFreeResourceCreation newFreeResourceCreationSetting) {
		sandboxGameSettings.freeResourceCreation = newFreeResourceCreationSetting;
	}

	private void RefreshFreeResourceCreation() {
		isSettingToggles = true;
		freeResourceCreationOnTgl.isOn = sandboxGameSettings.freeResourceCreation == GameSettingFreeResourceCreation.ON;
		freeResourceCreationOffTgl.isOn = sandboxGameSettings.freeResourceCreation == GameSettingFreeResourceCreation.OFF;
		isSettingToggles = false;
	}

	public void ClickClose() {
		DoBack();
	}
	/// <summary>
	/// Each Click handler is a toggle callback that ignores calls during a Refresh and calls with
	/// isOn false, so in each pair only the toggle becoming selected changes the staged value.
	/// </summary>
	public void ClickTechResearchNone(bool isOn) {
		if (isSettingToggles) return;
		if (isOn) ChangeTechResearch(GameSettingTechResearch.NONE);
	}
	public void ClickTechResearchAll(bool isOn) {
		if (isSettingToggles) return;
		if (isOn) ChangeTechResearch(GameSettingTechResearch.ALL);
	}
	public void ClickFogOfWarOn(bool isOn) {
		if (isSettingToggles) return;
		if (isOn) ChangeFogOfWar(GameSettingFogOfWar.ON);
	}
	public void ClickFogOfWarOff(bool isOn) {
		if (isSettingToggles) return;
		if (isOn) ChangeFogOfWar(GameSettingFogOfWar.OFF);
	}
	/// <summary>
	/// Market clicks go through ChangeMarket, so the space port section is enabled or disabled at
	/// once.
	/// </summary>
	public void ClickMarketOn(bool isOn) {
		if (isSettingToggles) return;
		if (isOn) ChangeMarket(GameSettingMarket.ON);
	}
	public void ClickMarketOff(bool isOn) {
		if (isSettingToggles) return;
		if (isOn) ChangeMarket(GameSettingMarket.OFF);
	}
	public void ClickFreeConstructionOn(bool isOn) {
		if (isSettingToggles) return;
		if (isOn) ChangeFreeConstruction(GameSettingFreeConstruction.ON);
	}
	public void ClickFreeConstructionOff(bool isOn) {
		if (isSettingToggles) return;
		if (isOn) ChangeFreeConstruction(GameSettingFreeConstruction.OFF);
	}
	public void ClickFreeLandRoutesOn(bool isOn) {
		if (isSettingToggles) return;
		if (isOn) ChangeFreeLandRoutes(GameSettingFreeLandRoutes.ON);
	}
	public void ClickFreeLandRoutesOff(bool isOn) {
		if (isSettingToggles) return;
		if (isOn) ChangeFreeLandRoutes(GameSettingFreeLandRoutes.OFF);
	}
	/// <summary>
	/// These only change the staged value; whether the space port toggles are usable is decided by
	/// the market toggles.
	/// </summary>
	public void ClickUnlimitedSpacePortsOn(bool isOn) {
		if (isSettingToggles) return;
		if (isOn) ChangeUnlimitedSpacePorts(GameSettingUnlimitedSpacePorts.ON);
	}
	public void ClickUnlimitedSpacePortsOff(bool isOn) {
		if (isSettingToggles) return;
		if (isOn) ChangeUnlimitedSpacePorts(GameSettingUnlimitedSpacePorts.OFF);
	}
	public void ClickUnlimitedMonumentsOn(bool isOn) {
		if (isSettingToggles) return;
		if (isOn) ChangeUnlimitedMonuments(GameSettingUnlimitedMonuments.ON);
	}
	public void ClickUnlimitedMonumentsOff(bool isOn) {
		if (isSettingToggles) return;
		if (isOn) ChangeUnlimitedMonuments(GameSettingUnlimitedMonuments.OFF);
	}
	public void ClickUnrestrictedElevatedRailOn(bool isOn) {
		if (isSettingToggles) return;
		if (isOn) ChangeUnrestrictedElevatedRail(GameSettingUnrestrictedElevatedRail.ON);
	}
	public void ClickUnrestrictedElevatedRailOff(bool isOn) {
		if (isSettingToggles) return;
		if (isOn) ChangeUnrestrictedElevatedRail(GameSettingUnrestrictedElevatedRail.OFF);
	}
	public void ClickFreeResourceCreationOn(bool isOn) {
		if (isSettingToggles) return;
		if (isOn) ChangeFreeResourceCreation(GameSettingFreeResourceCreation.ON);
	}
	public void ClickFreeResourceCreationOff(bool isOn) {
		if (isSettingToggles) return;
		if (isOn) ChangeFreeResourceCreation(GameSettingFreeResourceCreation.OFF);
	}
	
	/// <summary>
	/// The only path in this window that writes staged settings to the game.
	/// </summary>
	public void ClickSave() {
		SaveSettings();
	}
}
