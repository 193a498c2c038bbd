/*
 * Gives the boats panel its help hook, which opens the shared top-left help panel at helpHolderTfm
 * with the boats help type.
 */
using UnityEngine;

/// <summary>
/// Top-left boats panel.
/// </summary>
public class BoatsPanelUI : CorePanelUI
{
    [Header("Help")]
    public Transform helpHolderTfm;

    protected override void OpenHelp()
    {
        GameUI.instance.OpenTopLeftHelpPanel(helpHolderTfm, Lexicon.HelpType.BoatsPanel);
    }

    protected override void CloseHelp()
    {
        GameUI.instance.CloseTopLeftHelpPanel();
    }
}
