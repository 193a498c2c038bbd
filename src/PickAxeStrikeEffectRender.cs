/// <summary>
/// Pick-axe strike of a resource collector.
/// </summary>
public class PickAxeStrikeEffectRender : EffectMultiRender { }
