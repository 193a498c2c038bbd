/*
 * Base for the pooled vegetable pieces a vegetable field places on its tiles; VegetableFieldRender
 * forwards destruction start and completion to every piece through this type.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class VegetableFieldVeg : AssetPoolItem
{
    public GameObject mainBody;
    
    [Header("Destruction")]
    public BuildingRenderDestructionComp[] destructionCmps;
    public BuildingRenderDestructionCompleteComp[] destructionCompleteCmps;

    public override void Deactivate()
    {
        base.Deactivate();
    }

    private void ShowMainBodies()
    {
    }

    private void HideMainBodies()
    {
    }

    public void OnStartDestruction(bool isStarting)
    {
    }

    public void OnCompleteDestruction()
    {
    }
}
