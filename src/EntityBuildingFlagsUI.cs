/*
 * Shows how many flags a building uses against its maximum, with an add button while more can be
 * placed. Clicking add switches the input manager to FLAG_BUILDING mode and then hands the
 * building to the current input state. The cast therefore relies on that switch having installed
 * an InputFlagBuildingState.
 */
using UnityEngine;
using UnityEngine.UI;

public class EntityBuildingFlagsUI : EntitySubInfoUI
{
    #region FIELDS
    public Color fullSupplyCol;
    public Color needEnergyCol;

    public Text titleLbl;
    public Button editBtn;
    public Text infoLbl;

    private Building building;
    #endregion

    #region Init
    public void Init(Building building)
    {
        this.building = building;
        Open();
    }
    #endregion

    #region Draw
    private void OnAddFlag()
    {
        InputManager.instance.SwitchInputMode(InputManager.InputMode.FLAG_BUILDING);
        (InputManager.instance.currentInputState as InputFlagBuildingState).SetBuilding(building);
    }
    #endregion

    #region Refresh
    public override void Refresh()
    {
        titleLbl.text = "FLAGS";

        var maxFlags = building.GetInfo<BuildingInfo>().zzz_maxFlags;

        // For example, 2 flags with a maximum of 5 gives "2/5 FLAGS USED". A negative maximum
        // drops the "/max" part and gives "2 FLAGS USED".
        infoLbl.text = building.flags.Count.ToString() + ((maxFlags >= 0) ? "/" + maxFlags.ToString() : "") + " FLAGS USED";
        
        // The add button shows only while the count is below the maximum; a negative maximum
        // always shows it.
        editBtn.gameObject.SetActive(maxFlags < 0 || building.flags.Count < maxFlags);
    }
    #endregion

    #region Close
    public override void Close()
    {
        base.Close();
        building = null;
    }
    #endregion

    #region Actions
    public void ClickAdd()
    {
        OnAddFlag();
    }
    #endregion
}
