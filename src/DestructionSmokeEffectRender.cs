/*
 * Smoke effect bound to a mesh. Init aims the particle shape at that mesh renderer and can
 * override the emission rate. Deactivate unbinds the mesh before base deactivation runs.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class DestructionSmokeEffectRender : EffectRender
{
    public void Init(MeshRenderer meshRnd, int customAmount = -1)
    {
        var shapeModule = mainParticleSystem.shape;
        shapeModule.meshRenderer = meshRnd;

        // The default of -1 keeps the existing rate, while 0 sets the rate over time to none.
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
