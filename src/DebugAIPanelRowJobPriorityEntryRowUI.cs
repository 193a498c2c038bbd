using UnityEngine;
using TMPro;

/// <summary>
/// Intended to be used with JobProcessLog. Represents a <see cref="AI2JobProcessLogJobPriority"/> data.
/// </summary>
public class DebugAIPanelRowJobPriorityEntryRowUI : AssetPoolItem {
    public TextMeshProUGUI typeLbl;
    public TextMeshProUGUI totalPriorityLbl;
    public TextMeshProUGUI currentPriorityLbl;

    /// <summary>
    /// Shows the job type and both priority values as plain text. No formatting is applied.
    /// </summary>
    public void Init(AI2JobProcessLogJobPriority jobPriority) {
        typeLbl.text = jobPriority.jobType.ToString();
        totalPriorityLbl.text = jobPriority.totalPriority.ToString();
        currentPriorityLbl.text = jobPriority.currentPriority.ToString();
    }
}
