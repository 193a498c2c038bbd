/*
 * Shows a fully destroyed building. Activate enables the object and pulls one pooled smoulder
 * effect per target mesh renderer. Deactivate deactivates them all and hides the object. There is
 * no sound, and effects start with AutoPlay rather than AutoPlaySimulate.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingRenderDestructionCompleteComp : MonoBehaviour
{
    public int customAmount = -1;
    public List<MeshRenderer> targetMeshRnds;

    private List<EffectRender> effectRenders = new List<EffectRender>();

    public virtual void Activate()
    {
        gameObject.SetActive(true);

        foreach (var targetMeshRnd in targetMeshRnds)
        {
            DestructionSmoulderEffectRender destructionSmoulderEffect = ResourceSingleton<AssetPoolManager>.Instance.Get<DestructionSmoulderEffectRender>();
            destructionSmoulderEffect.Init(targetMeshRnd, customAmount);
            destructionSmoulderEffect.Activate(transform, true);
            destructionSmoulderEffect.AutoPlay();
            effectRenders.Add(destructionSmoulderEffect);
        }
    }

    public virtual void Deactivate()
    {
        foreach (var effectRender in effectRenders)
        {
            effectRender.Deactivate();
        }
        // Cleared so a repeated Deactivate or Reset does not touch the same effects again.
        effectRenders.Clear();

        gameObject.SetActive(false);
    }

    public virtual void Reset()
    {
        Deactivate();
    }
}
