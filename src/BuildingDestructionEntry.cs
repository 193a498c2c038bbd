using UnityEngine;

/// <summary>
/// One burning mesh of a building age: while active it carries a smoke and a flame effect on its
/// target mesh.
/// </summary>
public class BuildingDestructionEntry
{
    public MeshRenderer targetMeshRnd;

    private DestructionSmokeEffectRender smokeEffect;
    private DestructionFlamesEffectRender flamesEffect;

    /// <summary>
    /// A second call while active does nothing, so the effects are never doubled.
    /// </summary>
    public void Activate()
    {
        if (targetMeshRnd == null || smokeEffect != null)
        {
            return;
        }

        smokeEffect = ResourceSingleton<AssetPoolManager>.Instance.Get<DestructionSmokeEffectRender>();
        smokeEffect.Init(targetMeshRnd);
        smokeEffect.Activate(targetMeshRnd.transform, true);
        smokeEffect.AutoPlaySimulate();

        flamesEffect = ResourceSingleton<AssetPoolManager>.Instance.Get<DestructionFlamesEffectRender>();
        flamesEffect.Init(targetMeshRnd);
        flamesEffect.Activate(targetMeshRnd.transform, true);
        flamesEffect.AutoPlaySimulate();
    }

    public void Deactivate()
    {
        if (smokeEffect != null)
        {
            smokeEffect.Deactivate();
            smokeEffect = null;
        }
        if (flamesEffect != null)
        {
            flamesEffect.Deactivate();
            flamesEffect = null;
        }
    }

    public void Reset()
    {
        Deactivate();
    }
}
