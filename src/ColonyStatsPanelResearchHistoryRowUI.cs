/*
 * A pooled row for one research entry: the tech's icon and name, when the research completed, and
 * how long it took, all as short game-time text. Init stores the entry, gives both tooltip
 * triggers their tick values and fills the labels. Deactivate drops the entry, the highlight and
 * the click subscribers before the row returns to the pool.
 */
using System;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ColonyStatsPanelResearchHistoryRowUI : AssetPoolItem
{
    public GameObject selectedGrp;
    public Image iconImg;
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI tookLbl;
    public TextMeshProUGUI timeLbl;

    public UITooltip2UITriggerShowTicks completionTickTrigger;
    public UITooltip2UITriggerShowTicks tookTicksTrigger;

    public PlayerResearchStatsEntry playerResearchStatsEntry { get; private set; }
    public event Action<ColonyStatsPanelResearchHistoryRowUI> onClick;

    public void Init(PlayerResearchStatsEntry playerResearchStatsEntry)
    {
        this.playerResearchStatsEntry = playerResearchStatsEntry;

        completionTickTrigger.ticks = playerResearchStatsEntry.completeResearchTick;
        // The duration is the completion tick minus the start tick, so a start of 1000 and a
        // completion of 4000 gives 3000. The took label formats the same difference.
        tookTicksTrigger.ticks = playerResearchStatsEntry.completeResearchTick - playerResearchStatsEntry.startResearchTick;

        Refresh();
    }

    public override void Deactivate()
    {
        playerResearchStatsEntry = null;
        selectedGrp.SetActive(false);
        onClick = null;

        base.Deactivate();
    }

    private void Refresh()
    {
        iconImg.sprite = IconManager.instance.GetSpriteIcon(playerResearchStatsEntry.techId);
        titleLbl.text = playerResearchStatsEntry.techId.ToName();

        timeLbl.text = playerResearchStatsEntry.completeResearchTick.FormatGameTimeShort();
        tookLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("TookTime"),
            (playerResearchStatsEntry.completeResearchTick - playerResearchStatsEntry.startResearchTick).FormatGameTimeShort());
    }

    public void Click()
    {
        if (onClick != null)
            onClick(this);
    }
}
