/// <summary>
/// Marker type for the pool: the "or" separator between two victory condition groups.
/// </summary>
public class HostMultiplayerVictoryConditionGroupSepRowUI : AssetPoolItem
{
}
