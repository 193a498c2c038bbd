/*
 * Draws a moving projectile from its locomotor data, scaling the simulation height by 0.1 for the
 * scene. OnCreation binds the projectile, places it, attaches a pooled trail for arrows and plays
 * fire sounds; CustomUpdate then moves and aims it; Reset ends the trail and plays the impact
 * sound before the base cleanup. Each sound falls back to an AudioManager default when its field
 * is empty.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class ProjectileRender : EntityRender
{
    [Header("Audio")]
    [SoundGroup]
    public string fireSFX;
    [SoundGroup]
    public string fireLayerSFX;
    [SoundGroup]
    public string impactSFX;

    private Projectile projectile;
    private EffectRender effectRender;

    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);

        // The cast is unchecked and later members dereference projectile, so the entity must be a
        // Projectile.
        projectile = entity as Projectile;

        InstantRefresh();

        // Only arrows get a pooled trail activated under this transform; the cannonball case adds
        // nothing.
        switch (projectile.typeId)
        {
            case ProjectileID.ARROW:
                effectRender = ResourceSingleton<AssetPoolManager>.Instance.Get<ArrowTrailRender>();
                effectRender.Activate(transform, true);
                break;
            case ProjectileID.CANNONBALL:

                break;
        }

        // The extra fire-layer sound plays only for a projectile flagged isFirst, in addition to
        // the ordinary fire sound below.
        if(projectile.isFirst)
        {
            if(!string.IsNullOrEmpty(fireLayerSFX))
            {
                MasterAudio.PlaySound3DAtVector3AndForget(fireLayerSFX, transform.position);
            }
            else
            {
                MasterAudio.PlaySound3DAtVector3AndForget(AudioManager.instance.defaultProjectileFireLayerSFX, transform.position);
            }
        }

        if (!string.IsNullOrEmpty(fireSFX))
        {
            MasterAudio.PlaySound3DAtVector3AndForget(fireSFX, transform.position);
        }
        else
        {
            MasterAudio.PlaySound3DAtVector3AndForget(AudioManager.instance.defaultProjectileFireSFX, transform.position);
        }
    }

    public override void Reset()
    {
        if (effectRender != null)
        {
            effectRender.OnComplete();
        }

        if (!string.IsNullOrEmpty(impactSFX))
        {
            MasterAudio.PlaySound3DAtVector3AndForget(impactSFX, transform.position);
        }
        else
        {
            MasterAudio.PlaySound3DAtVector3AndForget(AudioManager.instance.defaultProjectileImpactSFX, transform.position);
        }

        base.Reset();
    }

    public void InstantRefresh()
    {
        // Simulation height is scaled by 0.1 for rendering; for example, pos3 (4, 20, 6) is drawn
        // at (4, 2, 6).
        transform.position = new Vector3(projectile.directLocomotorData.pos3.x, 
            projectile.directLocomotorData.pos3.y * 0.1f, 
            projectile.directLocomotorData.pos3.z);
    }

    public override bool CustomUpdate()
    {
        // The transform is moved only when the base update returns true. It faces along the step
        // from the previous position to the current one, both scaled the same way, so the model
        // points along its direction of travel.
        if(base.CustomUpdate())
        {
            Vector3 unityCurPos = new Vector3(projectile.directLocomotorData.pos3.x,
                projectile.directLocomotorData.pos3.y * 0.1f,
                projectile.directLocomotorData.pos3.z);
            Vector3 unityPrevPos = new Vector3(projectile.directLocomotorData.previousPos3.x,
                projectile.directLocomotorData.previousPos3.y * 0.1f,
                projectile.directLocomotorData.previousPos3.z);
            Vector3 prevToCurDir = unityCurPos - unityPrevPos;

            transform.forward = prevToCurDir;
            transform.position = unityCurPos;

            return true;
        }
        return false;
    }
}
