/*
 * Wires the open and help buttons while the panel is enabled. Open toggles the transport priority
 * panel through GameUI.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The global panel that shows the energy and power summary.
/// </summary>
public class GlobalProductionSummaryPanel : BaseMonoBehaviour 
{
    public Button helpBtn;
    public Button openBtn;
    public Text nameLbl;
    public GlobalEnergyWidgetUI energyInfo;

    /// <summary>
    /// Listeners are added on enable and removed on disable, so re-enabling the panel does not
    /// stack duplicate handlers.
    /// </summary>
    private void OnEnable()
    {
        openBtn.onClick.AddListener(OnOpen);
        helpBtn.onClick.AddListener(DoHelp);
    }

    private void OnDisable()
    {
        openBtn.onClick.RemoveListener(OnOpen);
        helpBtn.onClick.RemoveListener(DoHelp);
    }

    private void DoHelp()
    {
        string title;
        string body;
        Lexicon.GetHelp(Lexicon.HelpType.ENERGY, out title, out body);
    }

    private void OnOpen()
    {
        // Toggles the Transport/Energy panel
        GameUI.instance.transportPriorityPanel.Toggle();
    }

    public void Refresh()
    {

    }
}
