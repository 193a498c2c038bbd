/// <summary>
/// Pairs a water content type with an amount.
/// </summary>
public class TerrainGenWaterContentSpec
{
    public WaterContentID waterContentTypeId;
    public int amount;
}
