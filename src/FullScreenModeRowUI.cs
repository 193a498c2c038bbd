/*
 * A pooled row that shows one FullScreenMode by its lexicon name and raises onClick with that mode
 * when clicked.
 */
using System;
using TMPro;
using UnityEngine;

public class FullScreenModeRowUI : AssetPoolItem
{
    public FullScreenMode   fullScreenMode
    {
        get;
        private set;
    }

    public TMP_Text         mainLbl;

    public event Action<FullScreenMode> onClick;

    public void Init(FullScreenMode fullScreenMode)
    {
        this.fullScreenMode = fullScreenMode;

        Refresh();
    }

    public void Refresh()
    {
        mainLbl.text = Lexicon.GetName(fullScreenMode);
    }

    public override void Deactivate()
    {
        // Cleared before base deactivation so the pooled row keeps no handlers when reused.
        this.onClick = null;
        base.Deactivate();
    }

    public void Click()
    {
        this.onClick?.Invoke(fullScreenMode);
    }
}
