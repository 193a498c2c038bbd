/*
 * Drives a watchtower's visuals from entity events. These cover turning the current age's weapon
 * toward its target, hit sparks, damage numbers, smoke stages by hit points, cannon muzzle
 * effects, the range projector and the capture sound. ProcessEvent offers each event to
 * BuildingRender first and handles only the military types the base leaves unhandled. OnCreation
 * syncs the damage stage and aim for non-temporary buildings. Reset stops the smoke and damage
 * sound so a reused instance begins again at stage 0. currentDamageId and damageSoundResult
 * together track which smoke set and sound are live.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class WatchtowerRender : BuildingRender
{
    /// <summary>
    /// The entity typed as Building. It is only read here to find the current target when the tower
    /// is created.
    /// </summary>
    private Building militaryBuilding = null;

    [Header("Custom")]
    public Transform[] weaponBodyTfms = null;
    /// <summary>
    /// Smoke for damage stage 1. damage2Prts holds the smoke for stage 2.
    /// </summary>
    public ParticleSystem[] damage1Prts = null;
    public ParticleSystem[] damage2Prts = null;

    [Header("L3")]
    public Transform cannonEndTfm = null;

    /// <summary>
    /// The damage stage currently shown: -1 during UNDER_DESTRUCTION_1, 0 for full health, 1 below
    /// full and 2 below 30%.
    /// </summary>
    private int currentDamageId = 0;

    [Header("audio")]
    [SoundGroup]
    public string buildingDamageSmokingSFX = "";
    [SoundGroup]
    public string buildingDestroyedSFX = "";
    [SoundGroup]
    public string buildingImpactLayerSFX = "";

    /// <summary>
    /// Handle for the smoking sound started at stage 1, kept so the sound can be stopped later.
    /// </summary>
    private PlaySoundResult damageSoundResult = null;

    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);
        
        militaryBuilding = entity as Building;

        // Temporary buildings skip the initial damage stage and aim.
        if (building.state != Building.State.TEMPORARY)
        {
            this.OnUpdateHitPoints();

            // Aims at once at an existing target instead of waiting for a change-target event.
            var targetBuilding = militaryBuilding.militaryData.GetCurrentTargetEnemyBuilding();
            if (targetBuilding != null)
                this.OnEventChangeTarget(targetBuilding.militaryData.GetTargetFireLocation());
        }
    }

    public override void Reset()
    {
        this.StopDamageSystems();
        if (this.damageSoundResult != null)
            this.damageSoundResult.ActingVariation.Stop();
        this.damageSoundResult = null;
        this.currentDamageId = 0;

        base.Reset();
    }    

    protected void OnEventChangeTarget(FloorVector3 targetPos)
    {
        Debug.LogFormat("OnEventChangeTarget - targetPos: {0}", targetPos);

        // The target's height is matched to the weapon's height so LookAt turns it only around the
        // vertical axis.
        targetPos.y = this.weaponBodyTfms[(int)building.age].position.y;
        this.weaponBodyTfms[(int)building.age].LookAt(targetPos.ToVector3());
    }

    protected override void OnEventTakeHit(FloorVector3 pos, bool isFirst)
    {
        var effect = ResourceSingleton<AssetPoolManager>.Instance.Get<DamageHitRender>();
        effect.Activate();
        pos.y *= 0.1f;
        effect.transform.position = pos.ToVector3();
        effect.AutoPlayAndDestroy();

        if (isFirst)    // temporary fix to not have many same sounds proccing
            MasterAudio.PlaySound3DAtVector3AndForget(this.buildingImpactLayerSFX, this.transform.position);
    }

    protected override void OnEventTakeDamage(int amount)
    {
        // Places the damage number at the first target location. Its coord offset is rotated with
        // the building and added to the base coord. Its height is added to the base layer's
        // average upper height and then scaled by HEIGHT_SCALE.
        var offset = building.militaryData.GetInfo().targetLocations[0];
        var pos = (building.occupierData.mainBaseLayer.coord + FloorIntVector2.Rotate(offset.coord, building.occupierData.rotation)).ToWorldFloorVector3FromCoord().ToVector3();
        pos.y = (building.occupierData.mainBaseLayer.avgUpperHeight + offset.height) * FloorTileLayerRender.HEIGHT_SCALE;

        GameUI.instance.CreateInWorldDamageTakenOverlay(amount, pos);
    }

    private void OnUpdateHitPoints()
    {
        int damageId = 0;
        // For example, a factor of 0.25 gives stage 2, 0.6 gives stage 1, and 1.0 gives stage 0.
        float factor = building.militaryData.GetHitPointsFactor();
        if (building.state == Building.State.UNDER_DESTRUCTION_1)
        {
            damageId = -1;       // no damage when tearing down :)
        }
        else
        {
            if (factor < 0.3f)
                damageId = 2;
            else if (factor < 1.0f)
                damageId = 1;
            else
                damageId = 0;
        }

        // Effects change only when the stage changes, so repeated updates at the same stage
        // neither restart particles nor stack sounds.
        if (damageId != currentDamageId)
        {
            // The outgoing stage's particles are stopped and deregistered before the new stage
            // starts.
            if (currentDamageId == 1)
            {
                foreach (var p in damage1Prts)
                {
                    p.Stop();
                    GameRender.instance.DeregisterParticleEffect(p);
                }
                if (this.damageSoundResult != null)
                    this.damageSoundResult.ActingVariation.Stop();
            }
            else if (currentDamageId == 2)
            {
                foreach (var p in damage2Prts)
                {
                    p.Stop();
                    GameRender.instance.DeregisterParticleEffect(p);
                }
                if (this.damageSoundResult != null)
                    this.damageSoundResult.ActingVariation.Stop();
            }

            if (damageId == 1)
            {
                foreach (var p in damage1Prts)
                {
                    p.Play();
                    GameRender.instance.RegisterParticleEffect(p);
                }

                // Only stage 1 starts the smoking sound. Stage 2 plays its particles without one.
                this.damageSoundResult = MasterAudio.PlaySound3DAtVector3(this.buildingDamageSmokingSFX, this.transform.position);
            }
            else if (damageId == 2)
            {
                foreach (var p in damage2Prts)
                {
                    p.Play();
                    GameRender.instance.RegisterParticleEffect(p);
                }
            }

            currentDamageId = damageId;
        }
    }

    /// <summary>
    /// Stops and deregisters both smoke sets whatever the current stage is. Reset uses it.
    /// </summary>
    private void StopDamageSystems()
    {
        foreach (var p in damage1Prts)
        {
            p.Stop();
            GameRender.instance.DeregisterParticleEffect(p);
        }
        foreach (var p in damage2Prts)
        {
            p.Stop();
            GameRender.instance.DeregisterParticleEffect(p);
        }
    }

    /// <summary>
    /// Other projectile types get no muzzle effect. Both CANNONBALL effects are attached at
    /// cannonEndTfm.
    /// </summary>
    protected virtual void OnEventFireProjectile(ProjectileID projectileTypeId)
    {
        if (projectileTypeId == ProjectileID.CANNONBALL)
        {
            var effect = ResourceSingleton<AssetPoolManager>.Instance.Get<CannonFireEffectRender>();
            effect.Activate(this.cannonEndTfm, true);
            effect.AutoPlayAndDestroy();

            var effect2 = ResourceSingleton<AssetPoolManager>.Instance.Get<CannonFireSmokeEffectRender>();
            effect2.Activate(this.cannonEndTfm, true);
            effect2.AutoPlayAndDestroy();
        }
    }

    /// <summary>
    /// Uses GameRender's single shared range projector, so switching off hides it for every tower.
    /// Switching on sizes it to attackRange and places it over the core layer coord, 20 units above
    /// this transform.
    /// </summary>
    private void OnToggleRangeIndicator(bool isOn)
    {
        GameRender.instance.militaryRangePrj.gameObject.SetActive(isOn);
        if (isOn)
        {
            CameraManager.instance.militaryProjector.orthographicSize = building.militaryData.GetInfo().attackRange;
            var pos = building.militaryData.coreLayer.coord.ToWorldFloorVector3FromCoord();
            pos.y = this.transform.position.y + 20;
            GameRender.instance.militaryRangePrj.transform.position = pos.ToVector3();
        }
    }

    private void OnWatchtowerCaptured()
    {
        MasterAudio.PlaySound3DAtTransformAndForget(this.buildingDestroyedSFX, this.transform);
    }

    /// <summary>
    /// Returns true when either the base or this class handled the event. Unlisted types return
    /// false.
    /// </summary>
    public override bool ProcessEvent(EntityEvent entityEvent)
    {
        if (base.ProcessEvent(entityEvent) == false)
        {
            switch (entityEvent.type)
            {
                case EntityEvent.Type.MilitaryChangeTarget:
                    this.OnEventChangeTarget((entityEvent as BuildingMilitaryChangeTargetEvent).pos);
                    break;
                case EntityEvent.Type.MilitaryFireProjectile:
                    // targetInt carries the ProjectileID as an int.
                    this.OnEventFireProjectile((ProjectileID)entityEvent.targetInt);
                    break;
                case EntityEvent.Type.MilitaryUpdateHitPoints:
                    this.OnUpdateHitPoints();
                    break;
                case EntityEvent.Type.MilitaryToggleRangeIndicator:
                    // A targetInt of 1 turns the projector on, and any other value turns it off.
                    this.OnToggleRangeIndicator(entityEvent.targetInt == 1);
                    break;
                case EntityEvent.Type.MilitaryWatchtowerCaptured:
                    this.OnWatchtowerCaptured();
                    break;
                default:
                    return false;
            }

            return true;
        }
        return true;
    }
}
