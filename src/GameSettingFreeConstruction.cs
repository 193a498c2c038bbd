/// <summary>
/// Free construction setting, with OFF as zero and ON as one.
/// </summary>
public enum GameSettingFreeConstruction
{
	OFF,
	ON
}
