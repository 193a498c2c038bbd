/// <summary>
/// AI opponent setting: OFF at zero, then CASUAL, NORMAL and HARD.
/// </summary>
public enum GameSettingAI
{
	OFF,
	CASUAL,
	NORMAL,
	HARD
}
