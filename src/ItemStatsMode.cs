/// <summary>
/// Item statistics windows, with RESEARCH_PROJECT (4) before LAST_YEAR (5) and _NONE at 6.
/// </summary>
public enum ItemStatsMode
{
    NOW,
    LAST_DAY,
    LAST_WEEK,
    LAST_MONTH,
    RESEARCH_PROJECT,
    LAST_YEAR,
    _NONE
}
