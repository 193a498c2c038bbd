using TMPro;
using UnityEngine;

/// <summary>
/// One mod a scenario needs: its title when the mod is installed, else its id with the missing
/// mark shown.
/// </summary>
public class ScenarioManagerPanelModDependencyRowUI : AssetPoolItem
{
    public TextMeshProUGUI nameLbl;
    public GameObject missingGrp;

    public string modId { get; private set; }

    public void Init(string modId)
    {
        this.modId = modId;

        ModEntry mod = ResourceSingleton<ModManager>.Instance.GetMod(modId);
        bool isInstalled = mod != null;

        nameLbl.text = isInstalled && mod.metaData != null && !string.IsNullOrEmpty(mod.metaData.title) ? mod.metaData.title : modId;
        if (missingGrp != null) missingGrp.SetActive(!isInstalled);
    }

    public override void Deactivate()
    {
        modId = null;
        base.Deactivate();
    }
}
