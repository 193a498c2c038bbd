/// <summary>
/// Sleeping effect shown over a resting unit.
/// </summary>
public class UnitSleepingEffectRender : EffectRender { }
