/// <summary>
/// Snow thrown up when a forester plants a tree on snow.
/// </summary>
public class ForesterPlantTreeSnowEffectRender : EffectRender { }
