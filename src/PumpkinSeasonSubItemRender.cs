/*
 * On creation, shows the pumpkin group or the default group from the global pumpkin-harvest
 * setting, so exactly one of them is active.
 */
using UnityEngine;

public class PumpkinSeasonSubItemRender : SubItemRender
{
    public GameObject defaultGrp;
    public GameObject pumpkinGrp;

    public override void OnCreation(Entity entity)
    {
        defaultGrp.SetActive(!ResourceSingleton<ProjectRomeSettings>.Instance.isPumpkinHarvest);
        pumpkinGrp.SetActive(ResourceSingleton<ProjectRomeSettings>.Instance.isPumpkinHarvest);
    }
}
