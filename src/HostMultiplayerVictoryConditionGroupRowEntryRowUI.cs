/*
 * Pooled display row: Init fills it, and Deactivate drops its handler and data before it goes back
 * to the pool, so a reused row never calls a previous owner's onRemove.
 */
using TMPro;

/// <summary>
/// One victory condition inside a group row: its description, or the text the caller gives.
/// </summary>
public class HostMultiplayerVictoryConditionGroupRowEntryRowUI : AssetPoolItem
{
    public TextMeshProUGUI descriptionLbl;
    public UnityEngine.GameObject editGrp;

    public ScenarioVictoryConditionInfo victoryConditionInfo { get; private set; }

    public event System.Action<HostMultiplayerVictoryConditionGroupRowEntryRowUI> onRemove;

    public void Init(ScenarioVictoryConditionInfo victoryConditionInfo, bool isEditable, string description)
    {
        this.victoryConditionInfo = victoryConditionInfo;

        // A null or empty description falls back to the condition's own text, which is how the
        // group row draws every entry.
        descriptionLbl.text = string.IsNullOrEmpty(description) ? victoryConditionInfo.GetDescription() : description;
        editGrp.SetActive(isEditable);
    }

    public override void Deactivate()
    {
        onRemove = null;
        victoryConditionInfo = null;
        base.Deactivate();
    }

    public void ClickRemove()
    {
        onRemove?.Invoke(this);
    }
}
