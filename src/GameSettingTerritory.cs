/// <summary>
/// Territory setting, with DEFAULT as zero and OFF as one.
/// </summary>
public enum GameSettingTerritory
{
	DEFAULT,
	OFF
}
