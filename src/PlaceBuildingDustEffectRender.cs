/// <summary>
/// Dust raised when a building is placed.
/// </summary>
public class PlaceBuildingDustEffectRender : EffectRender { }
