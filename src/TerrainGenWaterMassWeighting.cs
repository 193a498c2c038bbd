/// <summary>
/// Wraps a water mass with an integer weight that GetWeighting exposes through IWeightingEntry.
/// </summary>
public class TerrainGenWaterMassWeighting : IWeightingEntry
{
    public TerrainGenWaterMass waterMass;
    public int weighting;

    public int GetWeighting()
    {
        return weighting;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("TerrainGenWaterMassWeighting - id: {0}, weighting: {1}", waterMass.id, weighting);
    }
}
