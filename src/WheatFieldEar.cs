/*
 * Pooled wheat ear that plays its part in the field's destruction: starting activates its
 * destruction components, and completing hides the body and swaps those components for the
 * completion ones. Deactivate undoes both before the ear returns to the pool, so a reused ear
 * starts whole with no destruction effects running.
 */
using UnityEngine;

public class WheatFieldEar : AssetPoolItem
{
    public GameObject mainBody;
    
    [Header("Destruction")]
    public BuildingRenderDestructionComp[] destructionCmps;
    public BuildingRenderDestructionCompleteComp[] destructionCompleteCmps;

    public override void Deactivate()
    {
        foreach (var destructionCmp in destructionCmps)
        {
            destructionCmp.Deactivate();
        }

        foreach (var destructionCompleteCmp in destructionCompleteCmps)
        {
            destructionCompleteCmp.Deactivate();
        }

        // Showing the body undoes a completed destruction before reuse.
        ShowMainBodies();

        base.Deactivate();
    }

    private void ShowMainBodies()
    {
        mainBody.gameObject.SetActive(true);
    }

    private void HideMainBodies()
    {
        mainBody.gameObject.SetActive(false);
    }

    public void OnStartDestruction(bool isStarting)
    {
        foreach (var destructionCmp in destructionCmps)
        {
            destructionCmp.Activate(isStarting);
        }
    }

    public void OnCompleteDestruction()
    {
        HideMainBodies();

        foreach (var destructionCmp in destructionCmps)
        {
            destructionCmp.Deactivate();
        }

        foreach (var destructionCompleteCmp in destructionCompleteCmps)
        {
            destructionCompleteCmp.Activate();
        }
    }
}
