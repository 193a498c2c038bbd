/// <summary>
/// Empty EffectRender subclass, so all of its behaviour comes from EffectRender.
/// </summary>
public class AxeStrikeEffectRender : EffectRender { }
