/*
 * Pooled row showing one active mod's title with a workshop or local badge.
 */
using MiroRix.UI;
using UnityEngine;
using TMPro;

public class HostMultiplayerActiveModRowUI : AssetPoolItem
{
    public GameObject workshopGrp;
    public GameObject localGrp;
    public TextMeshProUGUI titleTxt;

    public void Init(ModEntry modEntry, ModEntry.Type origModEntryType)
    {
        // The badge follows origModEntryType, not data read from modEntry. Any type other than
        // Workshop or Local hides both badges.
        workshopGrp.SetActive(origModEntryType == ModEntry.Type.Workshop);
        localGrp.SetActive(origModEntryType == ModEntry.Type.Local);
        titleTxt.text = modEntry.metaData.title;
    }

    public override void Deactivate()
    {
        base.Deactivate();
    }
}
