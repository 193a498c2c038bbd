/// <summary>
/// Unrestricted elevated rail setting, with OFF as zero and ON as one.
/// </summary>
public enum GameSettingUnrestrictedElevatedRail
{
	OFF,
	ON
}
