/// <summary>
/// Top-left dev tools panel for the AI players.
/// </summary>
public class DebugAIPanelUI : CorePanelUI
{
}
