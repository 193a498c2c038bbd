/*
 * Side panel that lists the tree types a forestry building can plant and lets the player pick one.
 * Open stores the building and rebuilds the rows from the building's plantable flora specs whose
 * requirements the owner meets. It then refreshes the rows and shows the panel. A row click
 * records a change-tree-type command for the local player and closes the panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class EntityInfoSelectTreeTypeUI : DraggablePanel {
    public Transform rowHolder;

    List<EntityInfoSelectTreeTypeRowUI> floraRows = new List<EntityInfoSelectTreeTypeRowUI>();

    List<FloraID> sortedFlora = new List<FloraID>();

    Building forestry;

    public void Open(Building forestry) {
        this.forestry = forestry;

        DrawTrees();
        Refresh();

        base.gameObject.SetActive(true);
    }

    public override void Close() {
        forestry = null;
        base.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns the pooled rows of this type and forgets them, so a redraw doesn't keep the old
    /// rows.
    /// </summary>
    void ClearRows() {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoSelectTreeTypeRowUI>();
        floraRows.Clear();
    }

    void DrawTrees() {
        ClearRows();
        sortedFlora.Clear();

        // Rows keep the order of the spec list, and specs whose requirements the owner fails are
        // skipped.
        foreach(var plantableFloraSpec in (((BuildingProductionForestryData)forestry.productionData).GetInfo() as BuildingProductionForestryDataInfo).plantableFloraSpecs) {
            if(Requirement.CheckRequirements(forestry.ownerData.owner, plantableFloraSpec.requirements)) {
                sortedFlora.Add(plantableFloraSpec.floraTypeId);
            }
        }

        foreach (var floraTypeId in sortedFlora) {
            var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoSelectTreeTypeRowUI>();
            rowUI.Init(this, forestry, floraTypeId);
            rowUI.Activate(rowHolder);
            floraRows.Add(rowUI);
        }
    }

    void Refresh() {
        var rowCount = floraRows.Count;
        // Walks the rows from last to first: with three rows it refreshes indices 2, 1 and 0.
        while(rowCount-- > 0) {
            floraRows[rowCount].Refresh();
        }
    }

    /// <summary>
    /// The change is recorded as a user command for Player.me and the panel closes at once; the
    /// rows are not refreshed here.
    /// </summary>
    void Confirm(FloraID floraTypeId) {
        Game.instance.RecordUserCommand(new ChangeForestryTreeTypeUserCommand(forestry, floraTypeId), Player.me);

        Close();
    }

    public void OnRowClicked(EntityInfoSelectTreeTypeRowUI rowUI) {
        Confirm(rowUI.floraTypeId);
    }

    public void ClickClose() {
        Close();
    }
}
