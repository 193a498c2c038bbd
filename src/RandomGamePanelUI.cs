/*
 * Lets the player choose random-map generation options and writes each choice into the
 * MapGenerationSettings passed to Init. Init must run before anything else: it stores the
 * settings, rebuilds the generation spec from the last selected mods, fills in a seed when it is
 * zero, fixes two amount types, and syncs every row and the victory toggles. Each Click method
 * forwards to a Do method that steps one value through its range, then to a Refresh method that
 * redraws that row and disables the arrow at either end. Seed changes also go to the scenario
 * creation settings and PlayerPrefs, and victory toggles and confirmation save the user.
 */
using System;
using System.Collections.Generic;
using MiroRix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RandomGamePanelUI : BaseMonoBehaviour
{
	/// <summary>
	/// Raised by ClickConfirm only after the user data has been saved; the confirm button is
	/// visible only in sandbox mode.
	/// </summary>
	public event Action onConfirm;

	[Header("Size")]
	public Button decSizeBtn;
	public Button incSizeBtn;
	public TextMeshProUGUI sizeLbl;

	[Header("Seed")]
	public Button genSeedBtn;
	public TMP_InputField seedIpt;

	[Header("Biome")]
	public Button decBiomeBtn;
	public Button incBiomeBtn;
	public TextMeshProUGUI biomeLbl;

	[Header("Water")]
	public Button decWaterBtn;
	public Button incWaterBtn;
	public TextMeshProUGUI waterLbl;

	[Header("Trees")]
	public Button decTreesBtn;
	public Button incTreesBtn;
	public TextMeshProUGUI treesLbl;

	[Header("Natural Resources")]
	public Button decNaturalResourcesBtn;
	public Button incNaturalResourcesBtn;
	public TextMeshProUGUI naturalResourcesLbl;

	[Header("Fish")]
	public Button decFishBtn;
	public Button incFishBtn;
	public TextMeshProUGUI fishLbl;

	[Header("Victory Conditions")]
	public GameObject victoryConditionsGrp;
	public Toggle monumentVictoryOnTgl;
	public Toggle monumentVictoryOffTgl;
	public TextMeshProUGUI marketVictoryLbl;
	public Toggle marketVictoryOnTgl;
	public Toggle marketVictoryOffTgl;

	[Header("Mods")]
	public GameObject activeModsGrp;
	public TextMeshProUGUI activeModCountLbl;

	[Header("Buttons")]
	public Button playBtn;
	public Button confirmBtn;

	private int minSize = 40;
	private int maxSize = 300;
	/// <summary>
	/// Size steps in arrow order: the position in this list, not the enum value, decides the next
	/// size, while the label still indexes MapGenerationSettings.sizes by the enum value.
	/// </summary>
	private List<MapGenerationSettings.SizeType> orderedSizes = new List<MapGenerationSettings.SizeType>() {
		MapGenerationSettings.SizeType.Tiny,
		MapGenerationSettings.SizeType.Small,
		MapGenerationSettings.SizeType.Normal,
		MapGenerationSettings.SizeType.Large,
		MapGenerationSettings.SizeType.Huge
	};

	/// <summary>
	/// Cash target used both in new market victory conditions and in the market victory label, so
	/// changing it updates both.
	/// </summary>
	private int targetMarketVictoryAmount = 10000;
	/// <summary>
	/// While true, the four victory toggle handlers return at once. Init sets it around its own
	/// isOn writes, since in Unity assigning isOn raises onValueChanged, which would otherwise add
	/// or remove conditions and save the user if the handlers listen there.
	/// </summary>
	private bool isSettingToggles;

	/// <summary>
	/// Filled by RefreshModContent; its biomeIds list is the only source for the biome arrows and
	/// label, so it must be set before any biome refresh.
	/// </summary>
	private MapGenerationSpec mapGenerationSpec;
	private MapGenerationSettings mapGenerationSettings;

	#region Initialization Functions

	public void Init(MapGenerationSettings mapGenerationSettings, bool isSandbox)
	{
		this.mapGenerationSettings = mapGenerationSettings;

		// Mods are applied before the first full refresh because RefreshBiome reads
		// mapGenerationSpec, which RefreshModContent assigns.
		RefreshMods();
		RefreshModContent();

		// A zero seed counts as unset and is replaced with a random one, which is also written to
		// PlayerPrefs.
		if (mapGenerationSettings.seed == 0)
			DoGenSeed();

		// These two amounts have no controls on this panel, so every Init resets them to the same
		// values.
		mapGenerationSettings.runestoneAmountType = MapGenerationSettings.RunestoneAmountType.None;
		mapGenerationSettings.coastalRocksAmountType = MapGenerationSettings.CoastalRocksAmountType.Little;

		RefreshAll();

		playBtn.gameObject.SetActive(!isSandbox);
		confirmBtn.gameObject.SetActive(isSandbox);

		isSettingToggles = true;

		// The group is hidden in sandbox mode, but the filtering below still runs there.
		victoryConditionsGrp.SetActive(!isSandbox);
		marketVictoryLbl.text = I2.Loc.LocalizationManager.GetTranslation("ScenVict_5_Desc").Replace("<amount>", targetMarketVictoryAmount.ToString());

		// Keeps only building and cash-balance conditions, the two kinds these toggles control;
		// every other condition type is removed from the settings.
		mapGenerationSettings.victoryConditions.RemoveAll(ScenarioVictoryConditionInfo =>
			ScenarioVictoryConditionInfo.typeId != ScenarioVictoryID.Cash_Money_Balance &&
			ScenarioVictoryConditionInfo.typeId != ScenarioVictoryID.Construct_Building);

		bool isMonumentVictoryOn = mapGenerationSettings.victoryConditions.Exists(ScenarioVictoryConditionInfo => ScenarioVictoryConditionInfo.typeId == ScenarioVictoryID.Construct_Building);
		bool isMarketVictoryOn = mapGenerationSettings.victoryConditions.Exists(ScenarioVictoryConditionInfo => ScenarioVictoryConditionInfo.typeId == ScenarioVictoryID.Cash_Money_Balance);

		monumentVictoryOnTgl.isOn = isMonumentVictoryOn;
		monumentVictoryOffTgl.isOn = !isMonumentVictoryOn;
		marketVictoryOnTgl.isOn = isMarketVictoryOn;
		marketVictoryOffTgl.isOn = !isMarketVictoryOn;

		isSettingToggles = false;
	}

	void RefreshModContent()
	{
		// Resets to the default spec before the selected mods process their content; whatever spec
		// CoreManager holds afterwards is read back below as this panel's spec.
		CoreManager.instance.activeMapGenerationSpec = CoreManager.instance.defaultMapGenerationSpec;

		List<string> modIds = ProjectRomeUser.me.GetLastSelectedModIds();
		for (int i = 0; i < modIds.Count; ++i)
		{
			ModEntry mod = ResourceSingleton<ModManager>.Instance.GetMod(modIds[i]);
			if (mod != null)
				mod.ProcessMapGenerationContent();
		}

		mapGenerationSpec = CoreManager.instance.activeMapGenerationSpec;

		RefreshAll();
	}

	void RefreshAll()
	{
		RefreshSize();
		RefreshSeed();
		RefreshWater();
		RefreshTrees();
		RefreshNaturalResources();
		RefreshFish();
		RefreshBiome();
	}

	#endregion

	#region Settings

	void DoDecSize()
	{
		// A size missing from orderedSizes counts as position 0, so decreasing does nothing and
		// increasing moves to Small.
		int sel = 0;
		for(int i = 0; i < orderedSizes.Count; i++)
		{
			if (orderedSizes[i] == mapGenerationSettings.sizeType)
			{
				sel = i;
				break;
			}
		}

		if (sel > 0)
		{
			--sel;
			mapGenerationSettings.sizeType = orderedSizes[sel];
			RefreshSize();
		}
	}

	void DoIncSize()
	{
		int sel = 0;
		for (int i = 0; i < orderedSizes.Count; i++)
		{
			if (orderedSizes[i] == mapGenerationSettings.sizeType)
			{
				sel = i;
				break;
			}
		}

		if (sel < EnumUtil.GetValueList<MapGenerationSettings.SizeType>().Count - 1)
		{
			++sel;
			mapGenerationSettings.sizeType = orderedSizes[sel];
			RefreshSize();
		}
	}

	void RefreshSize()
	{
		int sel = 0;
		for (int i = 0; i < orderedSizes.Count; i++)
		{
			if (orderedSizes[i] == mapGenerationSettings.sizeType)
			{
				sel = i;
				break;
			}
		}
		incSizeBtn.interactable = sel < EnumUtil.GetValueList<MapGenerationSettings.SizeType>().Count - 1;
		decSizeBtn.interactable = sel > 0;
		// The key is RandomMap_Size plus the numeric enum value, and the translated text is
		// formatted with that size's entry from MapGenerationSettings.sizes.
		sizeLbl.text = I2.Loc.LocalizationManager.GetTranslation("RandomMap_Size" + ((int)mapGenerationSettings.sizeType)).FormatString(MapGenerationSettings.sizes[(int)mapGenerationSettings.sizeType].ToString());
	}

	void DoDecWater()
	{
		// Water, tree, natural resource and fish rows step the numeric enum value directly, so
		// these enums must run from 0 to their value count minus one with no gaps.
		int sel = (int)mapGenerationSettings.waterAmountType;
		if(sel > 0)
		{
			--sel;
			mapGenerationSettings.waterAmountType = (MapGenerationSettings.WaterAmountType)sel;
			RefreshWater();
		}
	}

	void DoIncWater()
	{
		int sel = (int)mapGenerationSettings.waterAmountType;
		if (sel < EnumUtil.GetValueList<MapGenerationSettings.WaterAmountType>().Count - 1)
		{
			++sel;
			mapGenerationSettings.waterAmountType = (MapGenerationSettings.WaterAmountType)sel;
			RefreshWater();
		}
	}

	void RefreshWater()
	{
		int sel = (int)mapGenerationSettings.waterAmountType;
		incWaterBtn.interactable = sel < EnumUtil.GetValueList<MapGenerationSettings.WaterAmountType>().Count - 1;
		decWaterBtn.interactable = sel > 0;
		// The key is RandomMap_Water plus the numeric value; for example, value 2 gives
		// RandomMap_Water2.
		waterLbl.text = I2.Loc.LocalizationManager.GetTranslation("RandomMap_Water" + ((int)mapGenerationSettings.waterAmountType));
	}

	void DoDecTrees()
	{
		int sel = (int)mapGenerationSettings.treeAmountType;
		if (sel > 0)
		{
			--sel;
			mapGenerationSettings.treeAmountType = (MapGenerationSettings.TreeAmountType)sel;
			RefreshTrees();
		}
	}

	void DoIncTrees()
	{
		int sel = (int)mapGenerationSettings.treeAmountType;
		if (sel < EnumUtil.GetValueList<MapGenerationSettings.TreeAmountType>().Count - 1)
		{
			++sel;
			mapGenerationSettings.treeAmountType = (MapGenerationSettings.TreeAmountType)sel;
			RefreshTrees();
		}
	}

	void RefreshTrees()
	{
		int sel = (int)mapGenerationSettings.treeAmountType;
		incTreesBtn.interactable = sel < EnumUtil.GetValueList<MapGenerationSettings.TreeAmountType>().Count - 1;
		decTreesBtn.interactable = sel > 0;
		treesLbl.text = I2.Loc.LocalizationManager.GetTranslation("RandomMap_Trees" + ((int)mapGenerationSettings.treeAmountType));
	}

	void DoDecNaturalResources()
	{
		int sel = (int)mapGenerationSettings.naturalResourceAmountType;
		if (sel > 0)
		{
			--sel;
			mapGenerationSettings.naturalResourceAmountType = (MapGenerationSettings.NaturalResourceAmountType)sel;
			RefreshNaturalResources();
		}
	}

	void DoIncNaturalResources()
	{
		int sel = (int)mapGenerationSettings.naturalResourceAmountType;
		if (sel < EnumUtil.GetValueList<MapGenerationSettings.NaturalResourceAmountType>().Count - 1)
		{
			++sel;
			mapGenerationSettings.naturalResourceAmountType = (MapGenerationSettings.NaturalResourceAmountType)sel;
			RefreshNaturalResources();
		}
	}

	void RefreshNaturalResources()
	{
		int sel = (int)mapGenerationSettings.naturalResourceAmountType;
		incNaturalResourcesBtn.interactable = sel < EnumUtil.GetValueList<MapGenerationSettings.NaturalResourceAmountType>().Count - 1;
		decNaturalResourcesBtn.interactable = sel > 0;
		naturalResourcesLbl.text = I2.Loc.LocalizationManager.GetTranslation("RandomMap_NaturalResources" + ((int)mapGenerationSettings.naturalResourceAmountType));
	}

	void DoDecFish()
	{
		int sel = (int)mapGenerationSettings.fishAmountType;
		if (sel > 0)
		{
			--sel;
			mapGenerationSettings.fishAmountType = (MapGenerationSettings.FishAmountType)sel;
			RefreshFish();
		}
	}

	void DoIncFish()
	{
		int sel = (int)mapGenerationSettings.fishAmountType;
		if (sel < EnumUtil.GetValueList<MapGenerationSettings.FishAmountType>().Count - 1)
		{
			++sel;
			mapGenerationSettings.fishAmountType = (MapGenerationSettings.FishAmountType)sel;
			RefreshFish();
		}
	}

	void RefreshFish()
	{
		int sel = (int)mapGenerationSettings.fishAmountType;
		incFishBtn.interactable = sel < EnumUtil.GetValueList<MapGenerationSettings.FishAmountType>().Count - 1;
		decFishBtn.interactable = sel > 0;
		fishLbl.text = I2.Loc.LocalizationManager.GetTranslation("RandomMap_Fish" + ((int)mapGenerationSettings.fishAmountType));
	}

	void DoDecBiome()
	{
		// FindIndex returns -1 when the current biome is not in the spec. In that case decreasing
		// does nothing, while DoIncBiome moves to index 0, the first listed biome.
		int cur = mapGenerationSpec.biomeIds.FindIndex(_biomeId => _biomeId == mapGenerationSettings.biomeType);
		if (cur > 0)
		{
			--cur;
			mapGenerationSettings.biomeType = mapGenerationSpec.biomeIds[cur];
			RefreshBiome();
		}
	}

	void DoIncBiome()
	{
		int cur = mapGenerationSpec.biomeIds.FindIndex(_biomeId => _biomeId == mapGenerationSettings.biomeType);
		if (cur < mapGenerationSpec.biomeIds.Count - 1)
		{
			++cur;
			mapGenerationSettings.biomeType = mapGenerationSpec.biomeIds[cur];
			RefreshBiome();
		}
	}

	void RefreshBiome()
	{
		int cur = mapGenerationSpec.biomeIds.FindIndex(_biomeId => _biomeId == mapGenerationSettings.biomeType);
		incBiomeBtn.interactable = cur < mapGenerationSpec.biomeIds.Count - 1;
		decBiomeBtn.interactable = cur > 0;
		// When no translation exists, the label shows the key with a leading '!', so a missing
		// biome string appears as visible text instead of a blank.
		biomeLbl.text = I2.Loc.LocalizationManager.TryGetTranslation("Biome_" + ((int)mapGenerationSettings.biomeType), out string translation) ? translation : "!Biome_" + ((int)mapGenerationSettings.biomeType);
	}

	void RefreshMods()
	{
		// Shows the number of last selected mods in parentheses; for example, three mods give (3).
		activeModCountLbl.text = "({0})".FormatString(ProjectRomeUser.me.GetLastSelectedModIds().Count.ToString());
	}

	#endregion

	#region Seed

	void OnUpdateSeed(string val)
	{
		// Text that does not parse as an int, such as empty, letters or out of range, leaves the
		// seed unchanged, and RefreshSeed then writes the stored seed back into the field, undoing
		// the edit.
		int valInt = 0;
		if (int.TryParse(val, out valInt))
		{
			// The seed is kept in three places: these settings, the scenario creation settings,
			// and PlayerPrefs under RNDGEN_SEED.
			mapGenerationSettings.seed = CoreManager.instance.scenarioCreationSettings.seed = valInt;
			PlayerPrefs.SetInt("RNDGEN_SEED", mapGenerationSettings.seed);
			PlayerPrefs.Save();
		}


		RefreshSeed();
	}

	void DoGenSeed()
	{
		// The int overload excludes its upper bound, so the seed is 0 to int.MaxValue minus one; a
		// 0 here would be replaced again by the next Init.
		mapGenerationSettings.seed = CoreManager.instance.scenarioCreationSettings.seed = UnityEngine.Random.Range(0, int.MaxValue);
		PlayerPrefs.SetInt("RNDGEN_SEED", mapGenerationSettings.seed);
		PlayerPrefs.Save();
		RefreshSeed();
	}

	void RefreshSeed()
	{
		seedIpt.text = mapGenerationSettings.seed.ToString();
	}

	#endregion

	#region Clicks

	public void ClickIncSize()
	{
		DoIncSize();
	}

	public void ClickDecSize()
	{
		DoDecSize();
	}

	public void OnEndEdit(string val)
	{
		OnUpdateSeed(val);
	}

	public void ClickGenRandomSeed()
	{
		DoGenSeed();
	}

	public void ClickIncWater()
	{
		DoIncWater();
	}

	public void ClickDecWater()
	{
		DoDecWater();
	}

	public void ClickIncTrees()
	{
		DoIncTrees();
	}

	public void ClickDecTrees()
	{
		DoDecTrees();
	}

	public void ClickIncNaturalResources()
	{
		DoIncNaturalResources();
	}

	public void ClickDecNaturalResources()
	{
		DoDecNaturalResources();
	}

	public void ClickIncFish()
	{
		DoIncFish();
	}

	public void ClickDecFish()
	{
		DoDecFish();
	}

	public void ClickIncBiome()
	{
		DoIncBiome();
	}

	public void ClickDecBiome()
	{
		DoDecBiome();
	}

	public void ClickToggleMonumentVictoryOn()
	{
		if (isSettingToggles)
			return;

		// Each call appends one condition requiring a single Monument_Large, then saves the user.
		mapGenerationSettings.victoryConditions.Add(new ScenarioVictoryConstructBuildingsInfo()
		{
			typeId = ScenarioVictoryID.Construct_Building, 
			buildingTypeId = BuildingID.Monument_Large, 
			amount = 1
		});

		ProjectRomeUser.me.Save();
	}

	public void ClickToggleMonumentVictoryOff()
	{
		if (isSettingToggles)
			return;

		// Removes every building condition, not only the monument one added above.
		mapGenerationSettings.victoryConditions.RemoveAll(ScenarioVictoryConditionInfo => 
			ScenarioVictoryConditionInfo.typeId == ScenarioVictoryID.Construct_Building);

		ProjectRomeUser.me.Save();
	}

	public void ClickToggleMarketVictoryOn()
	{
		if (isSettingToggles)
			return;

		// Uses targetMarketVictoryAmount, which is 10000 unless that field is changed.
		mapGenerationSettings.victoryConditions.Add(new ScenarioVictoryCashMoneyBalanceInfo()
		{
			typeId = ScenarioVictoryID.Cash_Money_Balance,
			targetAmount = targetMarketVictoryAmount
		});

		ProjectRomeUser.me.Save();
	}

	public void ClickToggleMarketVictoryOff()
	{
		if (isSettingToggles)
			return;

		mapGenerationSettings.victoryConditions.RemoveAll(ScenarioVictoryConditionInfo =>
			ScenarioVictoryConditionInfo.typeId == ScenarioVictoryID.Cash_Money_Balance);

		ProjectRomeUser.me.Save();
	}

	public void ClickChooseMods()
	{
		// Closing the mod browser recounts mods and rebuilds the spec, which also redraws every
		// row, since the biome list can change with the mod set.
		WindowManager.instance.OpenWindowOverlay<ModBrowserWindow>(
			new ModBrowserWindow.ModBrowserWindowParams() { sourceType = ModBrowserWindow.SourceType.RandomMap, pageMode = ModBrowserWindow.PageMode.ChooseActive,
			closeFunc = () => 
			{ 
			RefreshMods();
			RefreshModContent();
			}
		});
	}

	public void ClickConfirm()
	{
		// Saves the user before raising onConfirm; with no listener, the event call is skipped.
		ProjectRomeUser.me.Save();
		onConfirm?.Invoke();
	}

	#endregion
}
