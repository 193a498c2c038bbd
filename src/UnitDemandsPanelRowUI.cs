/*
 * Shows one unit demand with its description and the demanding player's colour. The go button
 * selects the demand's sourcing entity with the _AUTO section.
 */
using MiroRix.UI;
using UnityEngine;
using UnityEngine.UI;

public class UnitDemandsPanelRowUI : AssetPoolItem {
    public RawImage colourInd;
    public Button goBtn;
    public Text mainLbl;

    private UnitDemand unitDemand;

    public void Init(UnitDemand unitDemand) {
        this.unitDemand = unitDemand;
        Refresh();
    }

    public override void Deactivate() {
        unitDemand = null;
        base.Deactivate();
    }

    /// <summary>
    /// The click listener exists only while the row is enabled, so a disabled pooled row holds no
    /// listener.
    /// </summary>
    private void OnEnable() {
        goBtn.onClick.AddListener(GoToBuilding);
    }

    private void OnDisable() {
        goBtn.onClick.RemoveListener(GoToBuilding);
    }

    private void GoToBuilding() {
        GameUI.instance.SelectEntity(unitDemand.sourcingEntity, EntityInfo2PanelUI.Section._AUTO);
    }

    public void Refresh() {
        mainLbl.text = unitDemand.GetDescription();
        Color col;
        if (ResourceSingleton<GlobalAssetManager>.Instance.playerColourPrimaryColDict.TryGetValue(unitDemand.player.colourId, out col)) {
            colourInd.color = col;
        }
    }
}
