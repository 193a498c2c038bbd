/// <summary>
/// Adds no members to AssetPoolItem; it exists only as a distinct pooled type that can be requested
/// by its own type.
/// </summary>
public class GameScenarioVictoryGroupSepRowUI : AssetPoolItem
{
}
