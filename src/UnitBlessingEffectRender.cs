/// <summary>
/// Glow around a unit whose workplace is blessed.
/// </summary>
public class UnitBlessingEffectRender : EffectRender { }
