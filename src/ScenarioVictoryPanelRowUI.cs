/*
 * Edits one scenario victory condition as a pooled row. Refresh hides every type-specific group,
 * fills the shared tick-limit and energy-multiplier fields, and then shows and fills the single
 * group that matches the condition's type, rebuilding that group's dropdown options. Each dropdown
 * has a parallel list, so a selected index maps back to the value it stands for. The change
 * handlers write that value into the condition, cast to its subtype. Init must run before Refresh
 * or any handler, because all of them read the bound condition.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class ScenarioVictoryPanelRowUI : AssetPoolItem {
    public TextMeshProUGUI nameLbl;
    [Header("General")]
    public Toggle tickLimitTgl;
    public TMP_InputField tickLimitIpt;
    public Toggle energyGenerationMultiplierTgl;
    public TMP_InputField energyGenerationMultiplierIpt;
    [Header("Domination")]
    public GameObject dominationGrp;
    public TextMeshProUGUI dominationDescriptionLbl;
    public TMP_InputField dominationCountIpt;
    [Header("Cash Money")]
    public GameObject cashMoneyGrp;
    public TextMeshProUGUI cashMoneyDescriptionLbl;
    public TMP_InputField cashMoneyAmountIpt;
    [Header("Construct Building")]
    public GameObject constructBuildingGrp;
    public TextMeshProUGUI constructBuildingDescriptionLbl;
    public Dropdown constructBuildingAmountDrp;
    public Dropdown constructBuildingTypeDrp;

    [Header("Happy Residences")]
    public GameObject happyResidencesGrp;
    public TextMeshProUGUI happyResidencesDescriptionLbl;
    public Dropdown happyResidencesAmountDrp;
    public Dropdown happyResidencesAgeDrp;

    [Header("Researched Tech")]
    public GameObject researchedTechGrp;
    public TextMeshProUGUI researchedTechDescriptionLbl;
    public Dropdown researchedTechTypeDrp;

    [Header("Trader Reputation")]
    public GameObject traderReputationGrp;
    public TextMeshProUGUI traderReputationDescriptionLbl;
    public Dropdown traderReputationDrp;
    public event System.Action<ScenarioVictoryConditionInfo> onRemove;

    private ScenarioVictoryConditionInfo victoryConditionInfo;

    private bool isDebugOpen = false;

    /// <summary>
    /// Index i of a dropdown corresponds to entry i of its list here. A list must be rebuilt in the
    /// same Refresh that rebuilds its options, or a selection maps to the wrong value.
    /// </summary>
    List<BuildingInfo> constructBuildingTypes = new List<BuildingInfo>();
    List<int> constructBuildingAmounts = new List<int>();
    List<Age> happyResidencesAges = new List<Age>();
    List<int> happyResidencesAmounts = new List<int>();
    List<TechInfo> techTypes = new List<TechInfo>();
    List<TraderReputation> traderReputations = new List<TraderReputation>();

    public void Init(ScenarioVictoryConditionInfo victoryConditionInfo) {
        this.victoryConditionInfo = victoryConditionInfo;
        Refresh();
    }

    /// <summary>
    /// Drops the subscribers and the bound condition, and empties the building-type and tech lists
    /// before the row returns to the pool.
    /// </summary>
    public override void Deactivate() {
        onRemove = null;
        victoryConditionInfo = null;
        constructBuildingTypes.Clear();
        techTypes.Clear();
        base.Deactivate();
    }

    private void DevTools_onToggled(bool isOn) {
        Refresh();
    }

    public void Refresh() {
        // Every type group starts hidden, so a row that is reused for another condition type
        // leaves no earlier group showing.
        dominationGrp.SetActive(false);
        cashMoneyGrp.SetActive(false);
        constructBuildingGrp.SetActive(false);
        happyResidencesGrp.SetActive(false);
        researchedTechGrp.SetActive(false);
        traderReputationGrp.SetActive(false);
        nameLbl.text = Lexicon.GetName(victoryConditionInfo.typeId);
        tickLimitIpt.text = victoryConditionInfo.timeLimitTicks.ToString();
        // Only a limit above zero counts as on. Zero, or the -1 written when the toggle is turned
        // off, shows the toggle off with the field hidden, although the field text still holds the
        // stored number.
        tickLimitTgl.isOn = victoryConditionInfo.timeLimitTicks > 0;
        tickLimitIpt.gameObject.SetActive(victoryConditionInfo.timeLimitTicks > 0);
        energyGenerationMultiplierIpt.text = victoryConditionInfo.energyGenerationMultipler.ToString();
        energyGenerationMultiplierTgl.isOn = victoryConditionInfo.energyGenerationMultipler > 0;
        energyGenerationMultiplierIpt.gameObject.SetActive(victoryConditionInfo.energyGenerationMultipler > 0);
        switch (victoryConditionInfo.typeId) {
            // Domination shows only its description. A type with no case here leaves every type
            // group hidden.
            case ScenarioVictoryID.Domination:
                dominationGrp.SetActive(true);
                dominationDescriptionLbl.text = Lexicon.GetDescription(victoryConditionInfo.typeId);
                break;
            case ScenarioVictoryID.Cash_Money_Balance:
                cashMoneyGrp.SetActive(true);
                cashMoneyDescriptionLbl.text = Lexicon.GetDescription(victoryConditionInfo.typeId);
                // Each case relies on the condition being the subclass for its type id; otherwise
                // the as cast yields null.
                cashMoneyAmountIpt.text = (victoryConditionInfo as ScenarioVictoryCashMoneyBalanceInfo).targetAmount.ToCashMoneyDisplay();
                break;
            case ScenarioVictoryID.Construct_Building:
                constructBuildingGrp.SetActive(true);
                constructBuildingDescriptionLbl.text = Lexicon.GetDescription(victoryConditionInfo.typeId);
                constructBuildingTypes = Game.instance.codex.GetAlphabeticalBuildings();
                constructBuildingAmounts.Clear();
                constructBuildingTypeDrp.ClearOptions();
                constructBuildingAmountDrp.ClearOptions();
                // The loop offers amounts 0 through 20, which is 21 options, so each option's
                // index equals its amount. A stored amount outside that range leaves the dropdown
                // selection as it was.
                for (int i = 0; i <= 20; ++i) {
                    constructBuildingAmounts.Add(i);
                    constructBuildingAmountDrp.options.Add(new Dropdown.OptionData(i.ToString()));
                    if ((victoryConditionInfo as ScenarioVictoryConstructBuildingsInfo).amount == i) {
                        constructBuildingAmountDrp.value = i;
                    }
                }
                // The options follow the codex's alphabetical order, and the entry whose type id
                // matches the stored building becomes selected. If no entry matches, the selection
                // stays as it was.
                for (int i = 0; i < constructBuildingTypes.Count; ++i) {
                    constructBuildingTypeDrp.options.Add(new Dropdown.OptionData(constructBuildingTypes[i].GetName()));
                    if (constructBuildingTypes[i].typeId == (victoryConditionInfo as ScenarioVictoryConstructBuildingsInfo).buildingTypeId) {
                        constructBuildingTypeDrp.value = i;
                    }
                }
                break;
            case ScenarioVictoryID.Researched_Tech:
                researchedTechGrp.SetActive(true);
                researchedTechDescriptionLbl.text = Lexicon.GetDescription(victoryConditionInfo.typeId);
                // Tech options follow the codex order, and the stored tech id selects its entry in
                // the same way.
                techTypes = Game.instance.codex.GetTechs();
                researchedTechTypeDrp.ClearOptions();
                for (int i = 0; i < techTypes.Count; ++i) {
                    researchedTechTypeDrp.options.Add(new Dropdown.OptionData(techTypes[i].GetName()));
                    if (techTypes[i].typeId == (victoryConditionInfo as ScenarioVictoryResearchedTechInfo).techId) {
                        researchedTechTypeDrp.value = i;
                    }
                }
                break;
            case ScenarioVictoryID.Trader_Reputation:
                traderReputationGrp.SetActive(true);
                traderReputationDescriptionLbl.text = Lexicon.GetDescription(victoryConditionInfo.typeId);
                traderReputations = EnumUtil.GetValueList<TraderReputation>();
                // _NONE is removed before the options are filled, so it is never offered and the
                // list and option indices stay aligned.
                traderReputations.Remove(TraderReputation._NONE);
                traderReputationDrp.ClearOptions();
                for (int i = 0; i < traderReputations.Count; ++i) {
                    traderReputationDrp.options.Add(new Dropdown.OptionData(traderReputations[i].ToName()));
                    if (traderReputations[i] == (victoryConditionInfo as ScenarioVictoryTraderReputationInfo).traderReputation) {
                        traderReputationDrp.value = i;
                    }
                }
                break;
        }
    }

    public void ClickRemove() {
        // The owner decides what removal does; with no subscriber, the click does nothing.
        if (onRemove != null) {
            onRemove(victoryConditionInfo);
        }
    }

    public void OnTickLimitToggleChanged(bool isOn) {
        // Non-numeric field text keeps the stored value and leaves the field shown for editing;
        // turning off stores -1 as "no limit".
        int ticks;
        if (!isOn) {
            victoryConditionInfo.timeLimitTicks = -1;
        } else if (int.TryParse(tickLimitIpt.text, out ticks)) {
            victoryConditionInfo.timeLimitTicks = ticks;
        }
        tickLimitIpt.gameObject.SetActive(isOn);
    }

    public void OnEnergyGenerationMultiplierToggleChanged(bool isOn) {
        // The same pattern as the tick limit: parse the field when on, keeping the stored value
        // when it does not parse, and store -1 when off.
        float multiplier;
        if (!isOn) {
            victoryConditionInfo.energyGenerationMultipler = -1;
        } else if (float.TryParse(energyGenerationMultiplierIpt.text, out multiplier)) {
            victoryConditionInfo.energyGenerationMultipler = multiplier;
        }
        energyGenerationMultiplierIpt.gameObject.SetActive(isOn);
    }

    /// <summary>
    /// The dropdown index maps through the building list filled in Refresh to a building type id.
    /// </summary>
    public void OnConstructBuildingTypeChanged(int index) {
        (victoryConditionInfo as ScenarioVictoryConstructBuildingsInfo).buildingTypeId = constructBuildingTypes[index].typeId;
    }

    /// <summary>
    /// Because the amounts run from 0 to 20 in order, index 5 stores an amount of 5.
    /// </summary>
    public void OnConstructBuildingAmountChanged(int index) {
        (victoryConditionInfo as ScenarioVictoryConstructBuildingsInfo).amount = constructBuildingAmounts[index];
    }

    /// <summary>
    /// Text that does not parse as an integer, such as an empty field, keeps the stored limit. A
    /// typed 0 or negative number is stored as it is, and the next Refresh then shows the toggle
    /// off.
    /// </summary>
    public void OnEndEditTickLimit(string val) {
        int value = 0;
        if (int.TryParse(val, out value)) {
            victoryConditionInfo.timeLimitTicks = value;
        }
    }

    /// <summary>
    /// The text is parsed with the current culture's number format. A failed parse keeps the stored
    /// multiplier.
    /// </summary>
    public void OnEndEditEnergyGenerationMultiplier(string val) {
        float value = 0;
        if(float.TryParse(val, out value)) {
            victoryConditionInfo.energyGenerationMultipler = value;
        }
    }

    /// <summary>
    /// A failed parse keeps the previous target. Refresh shows the value through
    /// ToCashMoneyDisplay, so the field text may then differ from what was typed.
    /// </summary>
    public void OnEndEditCashMoneyAmount(string val) {
        float value = 0;
        if (float.TryParse(val, out value)) {
            (victoryConditionInfo as ScenarioVictoryCashMoneyBalanceInfo).targetAmount = value;
        }
    }

    /// <summary>
    /// The index maps through techTypes as filled by the last Refresh.
    /// </summary>
    public void OnResearchedTechTypeChanged(int index) {
        (victoryConditionInfo as ScenarioVictoryResearchedTechInfo).techId = techTypes[index].typeId;
    }

    /// <summary>
    /// The index maps through traderReputations, which leaves out _NONE.
    /// </summary>
    public void OnTraderReputationTypeChanged(int index) {
        (victoryConditionInfo as ScenarioVictoryTraderReputationInfo).traderReputation = traderReputations[index];
    }
}
