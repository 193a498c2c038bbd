/// <summary>
/// Effect that plays at its own pace, whatever the game speed (it is not registered with
/// GameRender).
/// </summary>
public class NonGameEffectRender : EffectRender
{
	protected override bool IsGameSpeedEffect()
	{
		return false;
	}
}
