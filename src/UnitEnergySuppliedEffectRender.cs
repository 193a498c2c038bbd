/// <summary>
/// Sparkle played when a unit is supplied with energy.
/// </summary>
public class UnitEnergySuppliedEffectRender : EffectRender { }
