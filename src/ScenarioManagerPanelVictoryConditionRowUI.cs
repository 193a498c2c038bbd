using System.Collections.Generic;
using TMPro;

/// <summary>
/// One victory condition of a scenario's details: the text the caller gives, or the condition's
/// own description (with the scenario's custom entity names).
/// </summary>
public class ScenarioManagerPanelVictoryConditionRowUI : AssetPoolItem
{
    public TextMeshProUGUI descriptionLbl;

    public ScenarioVictoryConditionInfo victoryConditionInfo { get; private set; }

    public void Init(ScenarioVictoryConditionInfo victoryConditionInfo, string description = null, Dictionary<string, string> customEntityUIdToNameDict = null)
    {
        this.victoryConditionInfo = victoryConditionInfo;

        descriptionLbl.text = string.IsNullOrEmpty(description)
            ? victoryConditionInfo.GetDescription(fallbackCustomEntityNameDict: customEntityUIdToNameDict)
            : description;
    }

    public override void Deactivate()
    {
        victoryConditionInfo = null;
        base.Deactivate();
    }
}
