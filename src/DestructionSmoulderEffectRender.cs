/*
 * Smouldering effect bound to a mesh. Init needs an explicit amount, where -1 keeps the current
 * emission rate. Deactivate unbinds the mesh before base deactivation.
 */
using UnityEngine;

public class DestructionSmoulderEffectRender : EffectRender
{
    public void Init(MeshRenderer meshRnd, int customAmount)
    {
        var shapeModule = mainParticleSystem.shape;
        shapeModule.meshRenderer = meshRnd;

        if (customAmount > -1)
        {
            var emission = mainParticleSystem.emission;
            emission.rateOverTime = customAmount;
        }
    }

    public override void Deactivate()
    {
        var shapeModule = mainParticleSystem.shape;
        shapeModule.meshRenderer = null;

        base.Deactivate();
    }
}
