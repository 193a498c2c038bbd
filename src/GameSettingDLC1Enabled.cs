/// <summary>
/// DLC1 setting, with OFF as zero and ON as one.
/// </summary>
public enum GameSettingDLC1Enabled
{
	OFF,
	ON
}
