/// <summary>
/// Burst played when a unit is destroyed.
/// </summary>
public class UnitExplodeEffectRender : EffectRender { }
