/*
 * Renders one pooled row of a building's military interaction log. Init stores the entry, looks up
 * the other building it names and tints the owner swatch, then calls Refresh. Refresh picks the
 * background by entry type and writes a translated message followed by a smaller grey line with
 * the entry's age in game days. Deactivate drops both references before the row returns to the
 * pool.
 */
using I2.Loc;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class EntityBuildingMilitaryLogsRowUI : AssetPoolItem
{
    public Image attackBackgroundImg;

    public Image attackedBackgroundImg;
    public Image iconImg;
    public Image playerColImg;
    public TextMeshProUGUI sourceBuildingLbl;
    public TextMeshProUGUI damageTakenLbl;

    private BuildingMilitaryInteractionLogEntry logEntry;
    private Building building;

    public void Init(BuildingMilitaryInteractionLogEntry logEntry)
    {
        this.logEntry = logEntry;

        building = logEntry.GetBuilding();

        // The swatch is hidden when the entry's building can't be resolved, so an unknown source
        // shows no owner colour.
        playerColImg.gameObject.SetActive(building != null);

        Color col;

        // If the owner's colour id is missing from the dictionary, the swatch keeps whatever
        // colour it already had.
        if (building != null && ResourceSingleton<GlobalAssetManager>.Instance.playerColourPrimaryColDict.TryGetValue(building.ownerData.owner.colourId, out col))
        {
            playerColImg.color = col;
        }

        Refresh();
    }

    public override void Deactivate()
    {
        logEntry = null;

        building = null;

        base.Deactivate();
    }

    public void Refresh()
    {
        attackBackgroundImg.gameObject.SetActive(logEntry.type == BuildingMilitaryInteractionLogEntry.Type.ATTACK);
        attackedBackgroundImg.gameObject.SetActive(logEntry.type == BuildingMilitaryInteractionLogEntry.Type.ATTACKED);

        // Age in ticks since the entry was logged; it is floored to whole game days below, so part
        // of a day counts as the lower number.
        int tickDiff = Game.instance.gameTick - logEntry.tick;

        // Repair entries name no building, while hit entries put the building's name, or the
        // unknown-building text, into the message. There the age line is joined to the name before
        // formatting.
        if (logEntry.type == BuildingMilitaryInteractionLogEntry.Type.REPAIRED)
        {
            sourceBuildingLbl.text = LocalizationManager.GetTranslation("MilitaryLogCompletedRepairs") + $"\n<size=-4><color=#cccccc>{ReusableData.FormatString(LocalizationManager.GetTranslation("DaysAgoAlt"), Mathf.FloorToInt(tickDiff.ToGameDays()))}";
        }
        else
        {
            sourceBuildingLbl.text = ReusableData.FormatString(logEntry.type == BuildingMilitaryInteractionLogEntry.Type.ATTACK ? LocalizationManager.GetTranslation("MilitaryLogHitGiven") : LocalizationManager.GetTranslation("MilitaryLogHitTaken"), (building != null ? building.GetName() : LocalizationManager.GetTranslation("ItemDetails_UnknownBuilding")) + $"\n<size=-4><color=#cccccc>{ReusableData.FormatString(LocalizationManager.GetTranslation("DaysAgoAlt"), Mathf.FloorToInt(tickDiff.ToGameDays()))}");
        }

        damageTakenLbl.text = logEntry.damage.ToString();
    }

    public void ClickGoToSourceBuilding()
    {
        if (building != null)
        {
            // Does nothing when the building could not be resolved.
            CameraManager.instance.CentreOnFloorPosition(GameRender.instance.floorRender.GetGroundLocation(building.occupierData.mainBaseLayer), 0.35f);
        }
    }
}
