/*
 * On creation, shows the pumpkin model group when the global pumpkin-harvest setting is on and the
 * default group when it is off, never both.
 */
using UnityEngine;

public class PumpkinSeasonSubBuildingRender : SubBuildingRender
{
    public GameObject defaultGrp;
    public GameObject pumpkinGrp;

    public override void OnCreation(Entity entity)
    {
        defaultGrp.SetActive(!ResourceSingleton<ProjectRomeSettings>.Instance.isPumpkinHarvest);
        pumpkinGrp.SetActive(ResourceSingleton<ProjectRomeSettings>.Instance.isPumpkinHarvest);
    }
}
