/// <summary>
/// Market setting in which ON is zero and OFF is one.
/// </summary>
public enum GameSettingMarket
{
	ON,
	OFF
}
