/*
 * Flame effect bound to a mesh. Init aims the particle shape at that mesh renderer and can
 * override the emission rate. Deactivate unbinds the mesh before base deactivation.
 */
using UnityEngine;

public class DestructionFlamesEffectRender : EffectRender
{
    public void Init(MeshRenderer meshRnd, int customAmount = -1)
    {
        var shapeModule = mainParticleSystem.shape;
        shapeModule.meshRenderer = meshRnd;

        // The default of -1 keeps the particle system's existing rate over time.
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
