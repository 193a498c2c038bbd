/*
 * Pooled debug marker that sizes its sphere from an expansion target's weighting. Init sets the
 * scale, clicking logs the target, and Deactivate drops it.
 */
using UnityEngine;

public class AITerritoryExpansionWeightingRender : AssetPoolItem
{
    private AI2MilitaryExpansionTarget weighting = null;
    private Vector3 startSize = Vector3.one * 0.3f;

    public Transform sphere = null;

    public override void Deactivate()
    {
        base.Deactivate();

        this.weighting = null;
    }

    public void Init(AI2MilitaryExpansionTarget weighting)
    {
        this.weighting = weighting;

        // A weighting of 80 adds 1, giving a scale of 1.3. The addition stops at 3 once the
        // weighting reaches 240.
        this.sphere.localScale = this.startSize + (Vector3.one * Mathf.Min((weighting.weighting / 80.0f), 3));
    }

    private void OnMouseDown()
    {
        Debug.Log("___" + this.weighting);
    }
}
