/*
 * Lets the player set up a new scenario before it is created: terrain type, size, flat start
 * height, seed, biome, water, natural resource, tree and fish amounts, and the active mods. Most
 * choices are stored straight into CoreManager.instance.scenarioCreationSettings. Each Do method
 * changes one setting and then calls its matching Refresh method, which sets the label text and
 * enables the increase and decrease buttons from the stored value. The public Click methods are
 * the UI entry points and only forward to the Do methods. ProcessOpen must run first, because it
 * builds the mod-adjusted map generation spec that the biome methods read before RefreshAll draws
 * every value.
 */
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MiroRix.UI;
using I2.Loc;
public class NewScenarioWindow : ProjectRomeWindow {
	/// <summary>
	/// Shown only while the terrain type is Flat or Random respectively; RefreshTerrainType
	/// switches them.
	/// </summary>
	public UnityEngine.GameObject flatGrp;
	public UnityEngine.GameObject randomGrp;
	/// <summary>
	/// Synced to the stored terrain type in ProcessOpen; changes then come back through
	/// ClickToggleFlat and ClickToggleRandom.
	/// </summary>
	public UnityEngine.UI.Toggle terrainFlatTgl;
	public UnityEngine.UI.Toggle terrainRandomTgl;
	[UnityEngine.HeaderAttribute("Size")]
	public UnityEngine.UI.Button decSizeBtn;
	public UnityEngine.UI.Button incSizeBtn;
	public TMPro.TextMeshProUGUI sizeLbl;
	[UnityEngine.HeaderAttribute("Seed")]
	public TMPro.TMP_InputField seedIpt;
	[UnityEngine.HeaderAttribute("Random - Biome")]
	public UnityEngine.UI.Button decBiomeBtn;
	public UnityEngine.UI.Button incBiomeBtn;
	public TMPro.TextMeshProUGUI biomeLbl;
	[UnityEngine.HeaderAttribute("Random - Water")]
	public UnityEngine.UI.Button decWaterBtn;
	public UnityEngine.UI.Button incWaterBtn;
	public TMPro.TextMeshProUGUI waterLbl;
	[UnityEngine.HeaderAttribute("Random - Natural Resources")]
	public UnityEngine.UI.Button decNaturalResourcesBtn;
	public UnityEngine.UI.Button incNaturalResourcesBtn;
	public TMPro.TextMeshProUGUI naturalResourcesLbl;
	[UnityEngine.HeaderAttribute("Random - Fish")]
	public UnityEngine.UI.Button decFishBtn;
	public UnityEngine.UI.Button incFishBtn;
	public TMPro.TextMeshProUGUI fishLbl;
	[UnityEngine.HeaderAttribute("Random - Tree")]
	public UnityEngine.UI.Button decTreesBtn;
	public UnityEngine.UI.Button incTreesBtn;
	public TMPro.TextMeshProUGUI treesLbl;
	[UnityEngine.HeaderAttribute("Active Mods")]
	public TMPro.TextMeshProUGUI activeModCountLbl;
	[UnityEngine.HeaderAttribute("Flat Height")]
	public UnityEngine.UI.Button decHeightBtn;
	public UnityEngine.UI.Button incHeightBtn;
	public TMPro.TextMeshProUGUI heightLbl;
	public TMPro.TMP_InputField heightIpt;
	int seed = 1816113465;
	/// <summary>
	/// Upper size bound. It is enforced only by disabling the increase button in RefreshSize, not
	/// by clamping in DoIncSize.
	/// </summary>
	int maxSize = 300;
	int minSize = 20;
	/// <summary>
	/// Index into startHeights, not a height value; the default 2 selects LowLand with height 100.
	/// </summary>
	int currentStartHeightId = 2;
	/// <summary>
	/// Ordered from lowest to highest, so stepping the index up or down moves one entry up or down.
	/// The height step methods clamp the index to 0 through Count - 1, which is 0 to 4 here.
	/// </summary>
	List<StartHeight> startHeights = new List<StartHeight>() { new StartHeight() { startHeightId = StartHeightID.DeepSea, height = 40 }, new StartHeight() { startHeightId = StartHeightID.ShallowSea, height = 70 }, new StartHeight() { startHeightId = StartHeightID.LowLand, height = 100 }, new StartHeight() { startHeightId = StartHeightID.Highland, height = 140 }, new StartHeight() { startHeightId = StartHeightID.Mountain, height = 200 } };
	/// <summary>
	/// Set by RefreshModContent from CoreManager.instance.activeMapGenerationSpec after the
	/// selected mods are processed. The biome methods read its biomeIds, so it must be set before
	/// any of them run.
	/// </summary>
	MapGenerationSpec mapGenerationSpec;
	/// <summary>
	/// Returns to the map editor menu rather than closing in place; both the close button and
	/// right-click end up here.
	/// </summary>
	void DoClose() {
		WindowManager.instance.OpenWindow<MapEditorMenuWindow>();
	}
	void DoDecSize() {
		// Steps by 20 and clamps at 20, so 40 goes to 20 and 20 stays 20.
		CoreManager.instance.scenarioCreationSettings.terrainSize -= 20;
		if ( CoreManager.instance.scenarioCreationSettings.terrainSize < 20 )
			CoreManager.instance.scenarioCreationSettings.terrainSize = 20;
		RefreshSize();
	}
	void DoIncSize() {
		// There is no clamp here. For example, 280 becomes 300, and RefreshSize then disables the
		// increase button because 300 is not below maxSize.
		CoreManager.instance.scenarioCreationSettings.terrainSize += 20;
		RefreshSize();
	}
	/// <summary>
	/// Button state is derived from the stored size: increase is enabled while the size is below
	/// maxSize, and decrease while it is above zero.
	/// </summary>
	void RefreshSize() {
		incSizeBtn.interactable = CoreManager.instance.scenarioCreationSettings.terrainSize < maxSize;
		decSizeBtn.interactable = CoreManager.instance.scenarioCreationSettings.terrainSize > 0;
		sizeLbl.text = CoreManager.instance.scenarioCreationSettings.terrainSize.ToString();
	}
	void  DoDecHeight() {
		// Clamping after the step keeps the index inside startHeights, so repeated presses at the
		// lowest entry leave DeepSea selected.
		currentStartHeightId--;
		if ( currentStartHeightId < 0 )
			currentStartHeightId = 0;
		// Stores the height value, not the id, in the shared settings; the window remembers which
		// entry is selected only through currentStartHeightId.
		CoreManager.instance.scenarioCreationSettings.terrainStartHeight = startHeights[currentStartHeightId].height;
		RefreshHeight();
	}
	void  DoIncHeight() {
		currentStartHeightId++;
		if ( currentStartHeightId >= startHeights.Count )
			currentStartHeightId = startHeights.Count - 1;
		CoreManager.instance.scenarioCreationSettings.terrainStartHeight = startHeights[currentStartHeightId].height;
		RefreshHeight();
	}
	void RefreshHeight() {
		incHeightBtn.interactable = currentStartHeightId < startHeights.Count - 1;
		decHeightBtn.interactable = currentStartHeightId > 0;
		// The label shows the localized name of the height id from Lexicon, not the numeric
		// height.
		heightLbl.text = Lexicon.GetName(startHeights[currentStartHeightId].startHeightId);
	}
	void DoDecBiome() {
		// Finds where the current biome sits in the spec's list. FindIndex returns -1 when the
		// biome is absent, and the biomeId > 0 check then treats that as nothing to step back to.
		int biomeId = mapGenerationSpec.biomeIds.FindIndex(delegate (BiomeId _biomeId) { return _biomeId == CoreManager.instance.scenarioCreationSettings.biomeId; });
		if ( biomeId > 0 ) {
			biomeId--;
			CoreManager.instance.scenarioCreationSettings.biomeId = mapGenerationSpec.biomeIds[biomeId];
			RefreshBiome();
		}
	}
	void DoIncBiome() {
		int biomeId = mapGenerationSpec.biomeIds.FindIndex(delegate (BiomeId _biomeId) { return _biomeId == CoreManager.instance.scenarioCreationSettings.biomeId; });
		// When the current biome is missing, the index is -1, so as long as the list is not empty
		// this steps to index 0, the first biome in the list.
		if ( biomeId < mapGenerationSpec.biomeIds.Count - 1 ) {
			biomeId++;
			CoreManager.instance.scenarioCreationSettings.biomeId = mapGenerationSpec.biomeIds[biomeId];
			RefreshBiome();
		}
	}
	/// <summary>
	/// The buttons are enabled from the biome's position in the spec's biome list, the same
	/// position the biome steps use.
	/// </summary>
	void RefreshBiome() {
		int biomeId = mapGenerationSpec.biomeIds.FindIndex(delegate (BiomeId _biomeId) { return _biomeId == CoreManager.instance.scenarioCreationSettings.biomeId; });
		incBiomeBtn.interactable = biomeId < mapGenerationSpec.biomeIds.Count - 1;
		decBiomeBtn.interactable = biomeId > 0;
		// Uses the Biome_{n} key with the enum's integer value. If no translation exists, the
		// label shows the same key prefixed with an exclamation mark, for example !Biome_3.
		biomeLbl.text = LocalizationManager.TryGetTranslation(ReusableData.FormatString("Biome_{0}", (int) CoreManager.instance.scenarioCreationSettings.biomeId), out var biomeName) ? biomeName : ReusableData.FormatString("!Biome_{0}", (int) CoreManager.instance.scenarioCreationSettings.biomeId);
	}
	void DoDecWater() {
		// The water amount is stepped as a plain integer and cast back, so this relies on the enum
		// values running from 0 to count - 1.
		int _waterLevel = (int) CoreManager.instance.scenarioCreationSettings.waterAmountType;
		if ( _waterLevel > 0 ) {
			_waterLevel--;
			CoreManager.instance.scenarioCreationSettings.waterAmountType = (MapGenerationSettings.WaterAmountType) _waterLevel;
			RefreshWater();
		}
	}
	void DoIncWater() {
		int _waterLevel = (int) CoreManager.instance.scenarioCreationSettings.waterAmountType;
		// The upper bound is the number of values EnumUtil.GetValueList returns, minus one; with
		// four values the highest level is 3.
		if ( _waterLevel < EnumUtil.GetValueList<MapGenerationSettings.WaterAmountType>().Count - 1 ) {
			_waterLevel++;
			CoreManager.instance.scenarioCreationSettings.waterAmountType = (MapGenerationSettings.WaterAmountType) _waterLevel;
			RefreshWater();
		}
	}
	void RefreshWater() {
		int _waterLevel = (int) CoreManager.instance.scenarioCreationSettings.waterAmountType;
		incWaterBtn.interactable = _waterLevel < EnumUtil.GetValueList<MapGenerationSettings.WaterAmountType>().Count - 1;
		decWaterBtn.interactable = _waterLevel > 0;
		// The translation key is RandomMap_Water followed by the integer level, such as
		// RandomMap_Water2.
		waterLbl.text = LocalizationManager.GetTranslation(ReusableData.FormatString("RandomMap_Water{0}", (int) CoreManager.instance.scenarioCreationSettings.waterAmountType));
	}
	/// <summary>
	/// Natural resources, trees and fish below follow the same step, clamp and refresh pattern as
	/// water, each with its own enum and translation key prefix.
	/// </summary>
	void DoDecNaturalResources() {
		int _naturalResourceLevel = (int) CoreManager.instance.scenarioCreationSettings.naturalResourceAmountType;
		if ( _naturalResourceLevel > 0 ) {
			_naturalResourceLevel--;
			CoreManager.instance.scenarioCreationSettings.naturalResourceAmountType = (MapGenerationSettings.NaturalResourceAmountType) _naturalResourceLevel;
			RefreshNaturalResources();
		}
	}
	void DoIncNaturalResources() {
		int _naturalResourceLevel = (int) CoreManager.instance.scenarioCreationSettings.naturalResourceAmountType;
		if ( _naturalResourceLevel < EnumUtil.GetValueList<MapGenerationSettings.NaturalResourceAmountType>().Count - 1 ) {
			_naturalResourceLevel++;
			CoreManager.instance.scenarioCreationSettings.naturalResourceAmountType = (MapGenerationSettings.NaturalResourceAmountType) _naturalResourceLevel;
			RefreshNaturalResources();
		}
	}
	void RefreshNaturalResources() {
		int _naturalResourceLevel = (int) CoreManager.instance.scenarioCreationSettings.naturalResourceAmountType;
		incNaturalResourcesBtn.interactable = _naturalResourceLevel < EnumUtil.GetValueList<MapGenerationSettings.NaturalResourceAmountType>().Count - 1;
		decNaturalResourcesBtn.interactable = _naturalResourceLevel > 0;
		naturalResourcesLbl.text = LocalizationManager.GetTranslation(ReusableData.FormatString("RandomMap_NaturalResources{0}", (int) CoreManager.instance.scenarioCreationSettings.naturalResourceAmountType));
	}
	void DoDecTrees() {
		int _treeLevel = (int) CoreManager.instance.scenarioCreationSettings.treeAmountType;
		if ( _treeLevel > 0 ) {
			_treeLevel--;
			CoreManager.instance.scenarioCreationSettings.treeAmountType = (MapGenerationSettings.TreeAmountType) _treeLevel;
			RefreshTrees();
		}
	}
	void DoIncTrees() {
		int _treeLevel = (int) CoreManager.instance.scenarioCreationSettings.treeAmountType;
		if ( _treeLevel < EnumUtil.GetValueList<MapGenerationSettings.TreeAmountType>().Count - 1 ) {
			_treeLevel++;
			CoreManager.instance.scenarioCreationSettings.treeAmountType = (MapGenerationSettings.TreeAmountType) _treeLevel;
			RefreshTrees();
		}
	}
	void RefreshTrees() {
		int _treeLevel = (int) CoreManager.instance.scenarioCreationSettings.treeAmountType;
		incTreesBtn.interactable = _treeLevel < EnumUtil.GetValueList<MapGenerationSettings.TreeAmountType>().Count - 1;
		decTreesBtn.interactable = _treeLevel > 0;
		treesLbl.text = LocalizationManager.GetTranslation(ReusableData.FormatString("RandomMap_Trees{0}", (int) CoreManager.instance.scenarioCreationSettings.treeAmountType));
	}
	void DoDecFish() {
		// The setting is named fishType but holds a FishAmountType level.
		int _fishLevel = (int) CoreManager.instance.scenarioCreationSettings.fishType;
		if ( _fishLevel > 0 ) {
			_fishLevel--;
			CoreManager.instance.scenarioCreationSettings.fishType = (MapGenerationSettings.FishAmountType) _fishLevel;
			RefreshFish();
		}
	}
	void DoIncFish() {
		int _fishLevel = (int) CoreManager.instance.scenarioCreationSettings.fishType;
		if ( _fishLevel < EnumUtil.GetValueList<MapGenerationSettings.FishAmountType>().Count - 1 ) {
			_fishLevel++;
			CoreManager.instance.scenarioCreationSettings.fishType = (MapGenerationSettings.FishAmountType) _fishLevel;
			RefreshFish();
		}
	}
	void RefreshFish() {
		int _fishLevel = (int) CoreManager.instance.scenarioCreationSettings.fishType;
		incFishBtn.interactable = _fishLevel < EnumUtil.GetValueList<MapGenerationSettings.FishAmountType>().Count - 1;
		decFishBtn.interactable = _fishLevel > 0;
		fishLbl.text = LocalizationManager.GetTranslation(ReusableData.FormatString("RandomMap_Fish{0}", (int) CoreManager.instance.scenarioCreationSettings.fishType));
	}
	void RefreshMods() {
		// Shows only the number of mods last chosen for new maps, in parentheses, such as (3).
		activeModCountLbl.text = ReusableData.FormatString("({0})", ProjectRomeUser.me.GetLastSelectedCreateMapModIds().Count.ToString());
	}
    /// <summary>
    /// The create button goes through here straight on to ConfirmDoCreateRandomMap with no prompt
    /// in between.
    /// </summary>
    void DoCreateRandomMap() {
        ConfirmDoCreateRandomMap();
    }
	void ConfirmDoCreateRandomMap() {
		// Builds GameSettings with a new seed from Random.Range, the stored terrain size, a fixed
		// latitude of 40 with a spread of 50, HQ auto-placement off, and the height of the
		// selected startHeights entry.
		CoreManager.instance.CreateNewScenario(new GameSettings {seed = Random.Range(0, int.MaxValue), terrainSize = CoreManager.instance.scenarioCreationSettings.terrainSize, latitude = 40f, latitudeSpread = 50f, hasAutoPlaceHQ = false, terrainStartHeight = startHeights[currentStartHeightId].height});
	}
	void OnUpdateSeed(string val) {
		// Text that does not parse as an int changes nothing, and RefreshSeed then writes the
		// stored seed back into the field, replacing the typed text.
		int _value = 0;
		if ( int.TryParse(val, out _value) ) {
			// Keeps the scenario settings and the user's map generation settings on the same seed,
			// and saves it under RNDGEN_SEED in PlayerPrefs.
			CoreManager.instance.scenarioCreationSettings.seed = ProjectRomeUser.me.mapGenerationSettings.seed = _value;
			PlayerPrefs.SetInt("RNDGEN_SEED", CoreManager.instance.scenarioCreationSettings.seed);
			PlayerPrefs.Save();
		}
		RefreshSeed();
	}
	void DoGenSeed() {
		if ( CoreManager.instance.scenarioCreationSettings.seed == 0 ) {
			// First time, we load from PlayerPrefs
			CoreManager.instance.scenarioCreationSettings.seed = ProjectRomeUser.me.mapGenerationSettings.seed = PlayerPrefs.GetInt("RNDGEN_SEED");
		} else {
			// Next time, we create a new seed
			CoreManager.instance.scenarioCreationSettings.seed = ProjectRomeUser.me.mapGenerationSettings.seed = Random.Range(0, int.MaxValue);
		}
		// Whichever branch ran, the result is saved. If the key was never saved, GetInt returns 0,
		// so the seed stays 0 and the next call generates a new one.
		PlayerPrefs.SetInt("RNDGEN_SEED", CoreManager.instance.scenarioCreationSettings.seed);
		PlayerPrefs.Save();
		RefreshSeed();
	}
	void RefreshSeed() {
		seedIpt.text = CoreManager.instance.scenarioCreationSettings.seed.ToString();
	}
	void SetTerrainType(ScenarioCreationSettings.TerrainType terrainType) {
		CoreManager.instance.scenarioCreationSettings.terrainType = terrainType;
		RefreshTerrainType();
	}
	void RefreshTerrainType() {
		// Exactly one group is visible for Flat or Random; any other terrain type value hides
		// both.
		flatGrp.SetActive(CoreManager.instance.scenarioCreationSettings.terrainType == ScenarioCreationSettings.TerrainType.Flat);
		randomGrp.SetActive(CoreManager.instance.scenarioCreationSettings.terrainType == ScenarioCreationSettings.TerrainType.Random);
	}
	void RefreshModContent() {
        // Starts from the default spec each time, then lets each selected mod that ModManager
        // still finds process its map generation content; ids with no matching mod are skipped.
        CoreManager.instance.activeMapGenerationSpec = CoreManager.instance.defaultMapGenerationSpec;
        foreach (string modId in ProjectRomeUser.me.GetLastSelectedCreateMapModIds()) {
            ModEntry mod = ResourceSingleton<ModManager>.Instance.GetMod(modId);
            if ( mod != null )
                mod.ProcessMapGenerationContent();
        }
        mapGenerationSpec = CoreManager.instance.activeMapGenerationSpec;
        // Refreshing afterwards makes the biome controls reflect the spec that was just built.
        RefreshAll();
	}
	/// <summary>
	/// Size, terrain type and the mod count are not refreshed here; ProcessOpen and the mod browser
	/// callback handle them separately.
	/// </summary>
	void RefreshAll() {
		RefreshSeed();
		RefreshHeight();
		RefreshBiome();
		RefreshWater();
		RefreshNaturalResources();
		RefreshTrees();
		RefreshFish();
	}
	protected override IEnumerator ProcessOpen (WindowParams parameters) {
		// Runs before RefreshModContent and RefreshMods read the selected mod ids.
		ProjectRomeUser.me.VerifyLastSelectedCreateMapMods();
		terrainFlatTgl.isOn = CoreManager.instance.scenarioCreationSettings.terrainType == ScenarioCreationSettings.TerrainType.Flat;
		terrainRandomTgl.isOn = CoreManager.instance.scenarioCreationSettings.terrainType == ScenarioCreationSettings.TerrainType.Random;
		RefreshTerrainType();
		// Writes the height of the currently selected entry into the settings on each open,
		// keeping it in step with the label that RefreshHeight draws.
		CoreManager.instance.scenarioCreationSettings.terrainStartHeight = startHeights[currentStartHeightId].height;
		RefreshSize();
		// Must come before the biome refresh, because RefreshBiome reads the mapGenerationSpec
		// that this sets.
		RefreshModContent();
		// A zero seed counts as not chosen yet, so DoGenSeed loads the one saved in PlayerPrefs.
		if ( CoreManager.instance.scenarioCreationSettings.seed == 0 )
			DoGenSeed();
		RefreshAll();
		RefreshMods();
		return base.ProcessOpen(parameters);
	}
	protected override void OnRightClick() {
		DoClose();
	}
	public void ClickClose() {
		DoClose();
	}
	public void ClickToggleFlat(bool isOn) {
		// Ignoring the off event means the setting changes only for the toggle that turned on.
		if ( !isOn ) return;
		SetTerrainType(ScenarioCreationSettings.TerrainType.Flat);
	}
	public void ClickToggleRandom(bool isOn) {
		if ( !isOn ) return;
		SetTerrainType(ScenarioCreationSettings.TerrainType.Random);
	}
	public void ClickIncSize() {
		DoIncSize();
	}
	public void ClickDecSize() {
		DoDecSize();
	}
	/// <summary>
	/// Receives the seed field's final text when editing ends.
	/// </summary>
	public void OnEndEdit(string val) {
		OnUpdateSeed(val);
	}
	public void ClickNewSeed() {
		DoGenSeed();
	}
	public void ClickIncHeight() {
		DoIncHeight();
	}
	public void ClickDecHeight() {
		DoDecHeight();
	}
	public void ClickIncWater() {
		DoIncWater();
	}
	public void ClickDecWater() {
		DoDecWater();
	}
	public void ClickIncNaturalResources() {
		DoIncNaturalResources();
	}
	public void ClickDecNaturalResources() {
		DoDecNaturalResources();
	}
	public void ClickIncTrees() {
		DoIncTrees();
	}
	public void ClickDecTrees() {
		DoDecTrees();
	}
	public void ClickIncFish() {
		DoIncFish();
	}
	public void ClickDecFish() {
		DoDecFish();
	}
	public void ClickChooseMods() {
		// Opens the mod browser as an overlay for choosing active mods for a new scenario. Its
		// close callback rebuilds the spec and the mod count so the window reflects the new
		// choice.
		WindowManager.instance.OpenWindowOverlay<ModBrowserWindow>(new ModBrowserWindow.ModBrowserWindowParams {sourceType = ModBrowserWindow.SourceType.NewScenario, pageMode = ModBrowserWindow.PageMode.ChooseActive, closeFunc = delegate {RefreshModContent(); RefreshMods(); }});
	}
	public void ClickIncBiome() {
		DoIncBiome();
	}
	public void ClickDecBiome() {
		DoDecBiome();
	}
	public void ClickCreateScenario() {
		DoCreateRandomMap();
	}
}
