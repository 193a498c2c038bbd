/// <summary>
/// Fog-of-war setting in which ON is zero and OFF is one.
/// </summary>
public enum GameSettingFogOfWar
{
	ON,
	OFF
}
