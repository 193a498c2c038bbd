using UnityEngine;

/// <summary>
/// Variation of the FlatRenderObject which uses a random colour between two values
/// </summary>
public class RandomColFlatRenderObject: FlatRenderObject
{
    /// <summary>
    /// The other end of the colour range; the inherited col is the first end.
    /// </summary>
    public Color32 col2;


    public override void Awake()
    {
        var newCol = new Color32();
        // One random value drives all three channels, so the result lies on the straight line
        // between the two colours; alpha is left at 0.
        var zb = Random.value;
        newCol.r = (byte)(col.r + (col2.r - col.r) * zb);
        newCol.g = (byte)(col.g + (col2.g - col.g) * zb);
        newCol.b = (byte)(col.b + (col2.b - col.b) * zb);
        // The colour is set before base.Awake runs, so the base setup sees it.
        setCol = newCol;
        base.Awake();
    }
}
