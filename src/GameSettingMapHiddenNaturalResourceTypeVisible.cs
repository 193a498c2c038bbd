/// <summary>
/// Setting for showing hidden natural resource types, with OFF as zero.
/// </summary>
public enum GameSettingMapHiddenNaturalResourceTypeVisible
{
	OFF,
	ON
}
