/// <summary>
/// Free resource creation setting, with OFF as zero and ON as one.
/// </summary>
public enum GameSettingFreeResourceCreation
{
	OFF,
	ON
}
