/// <summary>
/// Unlimited space ports setting, with OFF as zero and ON as one.
/// </summary>
public enum GameSettingUnlimitedSpacePorts
{
	OFF,
	ON
}
