/// <summary>
/// Unlimited monuments setting, with OFF as zero and ON as one.
/// </summary>
public enum GameSettingUnlimitedMonuments
{
	OFF,
	ON
}
