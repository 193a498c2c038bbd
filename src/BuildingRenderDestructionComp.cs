/*
 * Shows a building burning. Activate enables the object, pulls a smoke and a flame effect from the
 * asset pool for each target mesh renderer, and starts the burning sound on this transform.
 * Deactivate deactivates every recorded effect, fades that sound over 1.5 seconds and hides the
 * object.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

public class BuildingRenderDestructionComp : MonoBehaviour
{
    /// <summary>
    /// Passed unchanged to each effect's Init.
    /// </summary>
    public int customAmount = -1;
    public List<MeshRenderer> targetMeshRnds;

    private string buildingBurningSFX = "building_damage_burning";

    private List<EffectRender> effectRenders = new List<EffectRender>();

    public virtual void Activate(bool isStarting)
    {
        gameObject.SetActive(true);

        foreach (var targetMeshRnd in targetMeshRnds)
        {
            DestructionSmokeEffectRender destructionSmokeEffect = ResourceSingleton<AssetPoolManager>.Instance.Get<DestructionSmokeEffectRender>();
            destructionSmokeEffect.Init(targetMeshRnd, customAmount);
            destructionSmokeEffect.Activate(transform, true);
            destructionSmokeEffect.AutoPlaySimulate();
            // Effects are recorded so Deactivate can release them. Calling Activate twice without
            // Deactivate adds a second set per mesh.
            effectRenders.Add(destructionSmokeEffect);

            DestructionFlamesEffectRender destructionFlamesEffect = ResourceSingleton<AssetPoolManager>.Instance.Get<DestructionFlamesEffectRender>();
            destructionFlamesEffect.Init(targetMeshRnd, customAmount);
            destructionFlamesEffect.Activate(transform, true);
            destructionFlamesEffect.AutoPlaySimulate();
            effectRenders.Add(destructionFlamesEffect);
        }

        MasterAudio.PlaySound3DAtTransformAndForget(buildingBurningSFX, transform);
    }

    public virtual void Deactivate()
    {
        foreach (var effectRender in effectRenders)
        {
            effectRender.Deactivate();
        }
        // Cleared so a later Deactivate does not touch the same effects again.
        effectRenders.Clear();

        MasterAudio.FadeOutSoundGroupOfTransform(transform, buildingBurningSFX, 1.5f);
        gameObject.SetActive(false);
    }

    public virtual void Reset()
    {
        Deactivate();
    }
}
