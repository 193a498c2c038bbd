/// <summary>
/// Names the game setting value under which hidden natural resources are shown on the map.
/// </summary>
public static class MapHiddenNaturalResourceTypeVisible
{
	public const GameSettingMapHiddenNaturalResourceTypeVisible VISIBLE = GameSettingMapHiddenNaturalResourceTypeVisible.ON;
}
