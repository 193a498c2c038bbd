using I2.Loc;
using TMPro;
using UnityEngine;
#if !DISABLE_STEAMWORKS
using Steamworks;
#endif
using UnityEngine.UI;

public class CreateVictoryConditionRowUI : AssetPoolItem {
    public enum InfoButtonType {
        Add,
        Confirm
    }

    public TextMeshProUGUI titleLbl;
    public Image titleIconImg;
    public TextMeshProUGUI descLbl;
    public GameObject selectButtonGrp;
    public GameObject disabledAddButtonGrp;
    protected ScenarioVictoryConditionInfo scenarioVictoryConditionInfo;

    public event System.Action<ScenarioVictoryConditionInfo> onAdd;
    public event System.Action<ScenarioVictoryConditionInfo> onConfirm;

    public override void Deactivate() {
        onAdd = null;
        onConfirm = null;
        scenarioVictoryConditionInfo = null;
        base.Deactivate();
    }

    protected void SetAddActive(bool isActive) {
        selectButtonGrp.SetActive(isActive);
        disabledAddButtonGrp.SetActive(!isActive);

        SetTitleActive(isActive);
    }

    protected void SetTitleActive(bool isActive) {
        var col = isActive ? Color.white : disabledCol;
        titleLbl.color = col;
        titleIconImg.color = col;
        descLbl.color = col;
    }

    protected void TurnMainButtonsOff() {
        selectButtonGrp.SetActive(false);
        disabledAddButtonGrp.SetActive(false);
    }

    protected virtual void GenVictoryCondition() {
    }

    private void DoAdd() {
        GenVictoryCondition();
        onAdd?.Invoke(scenarioVictoryConditionInfo);
    }

    private void DoConfirm() {
        onConfirm?.Invoke(scenarioVictoryConditionInfo);
    }

    public void ClickAdd() {
        DoAdd();
    }

    public void ClickConfirm() {
        DoConfirm();
    }

    private readonly Color disabledCol = new Color(0.65f, 0.65f, 0.65f);
}
