/// <summary>
/// Pick-axe strike of a resource collector on clay.
/// </summary>
public class PickAxeStrikeClayEffectRender : EffectMultiRender { }
