/*
 * Supplies market help content to the core panel's help hooks, shown in the top-left help area.
 */
using UnityEngine;

/// <summary>
/// Top-left market panel.
/// </summary>
public class MarketPanel : CorePanelUI
{
    [Header("Help")]
    public Transform helpHolderTfm;

    protected override void OpenHelp()
    {
        GameUI.instance.OpenTopLeftHelpPanel(helpHolderTfm, Lexicon.HelpType.MarketPanel);
    }

    protected override void CloseHelp()
    {
        GameUI.instance.CloseTopLeftHelpPanel();
    }
}
