/*
 * Fir tree render that shows a Christmas group only when the global xmas setting is on, the tree
 * is boosted and the tree is fully grown. It re-checks on creation, on state change and on boost
 * updates. Fading swaps the trunk material in slot 0 and the pine material in slot 1 of a single
 * renderer.
 */
using UnityEngine;

public class FirTreeRender : TreeRender
{
    public MeshRenderer mainMeshRenderer;
    public GameObject xmasGrp;

    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);

        RefreshXmas((entity as Tree).HasBoost(), (entity as Tree).state == Flora.State.GROWN);
    }

    public override void SetFade(bool isOn)
    {
        // sharedMaterials returns a copy of the array, so the slots are edited and then assigned
        // back. The renderer needs at least two material slots.
        Material[] mats = mainMeshRenderer.sharedMaterials;
        mats[0] = isOn ? ResourceSingleton<GlobalAssetManager>.Instance.trunkFadeMat : ResourceSingleton<GlobalAssetManager>.Instance.trunkNormalMat;
        mats[1] = isOn ? ResourceSingleton<GlobalAssetManager>.Instance.pineFadeMat : ResourceSingleton<GlobalAssetManager>.Instance.pineNormalMat;
        mainMeshRenderer.sharedMaterials = mats;
    }

    public override void Reset()
    {
        // Hidden before base reset so the group stays off until RefreshXmas next runs.
        xmasGrp.SetActive(false);

        base.Reset();
    }

    /* Boost */
    protected override void OnEventStateChange()
    {
        base.OnEventStateChange();
        RefreshXmas((entity as Tree).HasBoost(), (entity as Tree).state == Flora.State.GROWN);
    }

    protected override void OnBoostUpdated(bool isBoosted)
    {
        base.OnBoostUpdated(isBoosted);
        RefreshXmas(isBoosted, (entity as Tree).state == Flora.State.GROWN);
    }

    private void RefreshXmas(bool isBoosted, bool isFullyGrown)
    {
        // The non-short-circuit & evaluates all three flags; the result is the same as &&, true
        // only when all three hold.
        xmasGrp.SetActive(ResourceSingleton<ProjectRomeSettings>.Instance.isXmas & isBoosted & isFullyGrown);
    }
}
