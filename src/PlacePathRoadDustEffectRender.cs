/// <summary>
/// Dust raised when a path or road tile is placed.
/// </summary>
public class PlacePathRoadDustEffectRender : EffectRender { }
