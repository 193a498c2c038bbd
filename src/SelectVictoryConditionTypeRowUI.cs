/*
 * Pooled row that shows a victory condition's icon, name and description. On Click it hands the
 * condition's id to the onSelect listeners, and Deactivate clears them for reuse.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SelectVictoryConditionTypeRowUI : AssetPoolItem
{
    public Image iconImg;
    public TextMeshProUGUI nameLbl;
    public TextMeshProUGUI infoLbl;
    public GameObject selectGrp;
    public GameObject disabledGrp;

    ScenarioVictoryID scenarioVictoryID;


    public event System.Action<ScenarioVictoryID> onSelect;


    public void Init(ScenarioVictoryID scenarioVictoryID, bool isEnabled)
    {
        this.scenarioVictoryID = scenarioVictoryID;

        iconImg.sprite = IconManager.instance.GetSpriteIcon(scenarioVictoryID);
        nameLbl.text = Lexicon.GetName(scenarioVictoryID);
        infoLbl.text = Lexicon.GetCreateDescription(scenarioVictoryID, false);

        // isEnabled switches between the select group and the disabled group; the row keeps no
        // enabled state of its own.
        selectGrp.SetActive(isEnabled);
        disabledGrp.SetActive(!isEnabled);
    }

    public override void Deactivate()
    {
        onSelect = null;
        base.Deactivate();
    }

    void DoSelect()
    {
        if (onSelect != null) onSelect(scenarioVictoryID);
    }

    public void Click()
    {
        DoSelect();
    }
}
