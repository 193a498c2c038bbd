/// <summary>
/// Top-left panel of a challenge scenario: its medal rows.
/// </summary>
public class ChallengePanelUI : CorePanelUI
{
}
