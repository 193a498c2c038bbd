/// <summary>
/// Soil thrown up when a forester plants a tree.
/// </summary>
public class ForesterPlantTreeEffectRender : EffectRender { }
