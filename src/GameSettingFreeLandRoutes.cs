/// <summary>
/// Free land routes setting, with OFF as zero and ON as one.
/// </summary>
public enum GameSettingFreeLandRoutes
{
	OFF,
	ON
}
