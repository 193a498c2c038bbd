/*
 * Pooled list row for one display resolution: it shows the resolution as, e.g., '1920x1080 @60Hz'
 * and hands the stored Resolution to onClick subscribers when clicked.
 */
using UnityEngine;
using TMPro;

public class ResolutionRowUI : AssetPoolItem {

    public TMP_Text mainLbl;

    public event System.Action<Resolution> onClick;

    public Resolution resolution { get; private set; }

    public void Init(Resolution resolution) {
        this.resolution = resolution;

        Refresh();
    }

    public void Refresh() {
        mainLbl.text = ReusableData.FormatString("{0}x{1} @{2}Hz", resolution.width, resolution.height, resolution.refreshRate);
    }

    public override void Deactivate() {
        onClick = null;
        
        base.Deactivate();
    }

    public void Click() {
        if (onClick != null) {
            onClick(resolution);
        }
    }
}
