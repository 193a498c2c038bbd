/*
 * Effect that binds its particles to the nearest building mesh when activated.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class BuildingBlessingEffectRender : EffectRender
{
    public override void Activate()
    {
        base.Activate();

        // The emitter shape is pointed at the first MeshRenderer found under the parent transform.
        // If none is found, the shape is left as it was.
        var meshRnd = this.transform.parent.GetComponentInChildren<MeshRenderer>();
        if (meshRnd != null)
        {
            var shapeModule = mainParticleSystem.shape;
            shapeModule.meshRenderer = meshRnd;
        }
    }
}
