/*
 * Renders a floating watchtower's military behaviour: the weapon body turns toward targets, hits
 * and damage spawn pooled effects and in-world numbers, hit-point changes swap damage particles
 * and a smoking sound, and cannon shots spawn fire effects. The base ProcessEvent gets the first
 * chance at every event, and only events it leaves unhandled reach the military cases here.
 * currentDamageId records the damage level now shown, so effects change only when that level
 * changes.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class FloatingWatchtowerRender : BuildingRender
{
    //Child
    [Header("Custom")]
    public Transform[] weaponBodyTfms;
    public ParticleSystem[] damage1Prts;
    public ParticleSystem[] damage2Prts;
    
    [Header("L3")]
    public Transform cannonEndTfm;
    
    //State
    int currentDamageId;

    [Header("audio")] 
    [SoundGroup] public string buildingDamageSmokingSFX;
    [SoundGroup] public string buildingDestroyedSFX;
    [SoundGroup] public string buildingImpactLayerSFX;
    private PlaySoundResult damageSoundResult;
    
    Building militaryBuilding;

    
    #region BOILERPLATE

    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);

        militaryBuilding = entity as Building;
        
        // TEMPORARY buildings skip the damage state and the initial aim. Other buildings
        // immediately show their current damage level and face any current target.
        if (building.state != Building.State.TEMPORARY)
        {
            OnUpdateHitPoints();
            
            var target = militaryBuilding.militaryData.GetCurrentTargetEnemyBuilding();
            if (target != null)
                OnEventChangeTarget(target.militaryData.GetTargetFireLocation());
        }
    }

    public override void Reset()
    {
        StopDamageSystems();

        // The smoking sound was started with a kept result handle, unlike the forget calls
        // elsewhere, so it is stopped by hand here.
        if (damageSoundResult != null) {
            damageSoundResult.ActingVariation.Stop();
        }
        damageSoundResult = null;
        // Set back to 0 so the next OnUpdateHitPoints compares against a state with no effects
        // shown.
        currentDamageId = 0;
        
        base.Reset();
    }
    
    #endregion BOILERPLATE
    
    
    #region EVENT
    
    protected void OnEventChangeTarget(FloorVector3 targetPos)
    {
        // There is one weapon body per age, chosen by the age's integer value. Flattening the
        // target to the body's own height makes LookAt turn the body only around the vertical
        // axis, with no tilt.
        targetPos.y = weaponBodyTfms[(int)building.age].position.y;
        weaponBodyTfms[(int)building.age].LookAt(targetPos.ToVector3());
    }

    protected override void OnEventTakeHit(FloorVector3 pos, bool isFirst)
    {
        var damageHitRender = ResourceSingleton<AssetPoolManager>.Instance.Get<DamageHitRender>();
        damageHitRender.Activate();
        pos.y *= 0.1f; //?: magic number - workaround to get bullets to approx collide with tower regardless of upper/lower hit-box
        // The effect is placed after scaling, so a hit reported at y 40 appears at y 4.
        damageHitRender.transform.position = pos.ToVector3();
        damageHitRender.AutoPlayAndDestroy();
        
        // Only hits flagged isFirst play the impact layer sound.
        if (isFirst) {
            MasterAudio.PlaySound3DAtVector3AndForget(buildingImpactLayerSFX, transform.position);
        }
    }

    protected override void OnEventTakeDamage(int amount)
    {
        // The damage number appears at the first target location. Its coord is rotated with the
        // building and added to the main base coord, and its height is added to the base layer's
        // average upper height before the same 0.1 scaling, so 30 plus 10 gives 4.
        var bodyFireLocation = building.militaryData.GetInfo().targetLocations[0];
        
        var floatAmountPos = (building.occupierData.mainBaseLayer.coord + FloorIntVector2.Rotate(bodyFireLocation.coord, building.occupierData.rotation)).ToWorldFloorVector3FromCoord().ToVector3();
        floatAmountPos.y = (building.occupierData.mainBaseLayer.avgUpperHeight + bodyFireLocation.height) * 0.1f; //?: magic number - workaround to get bullets to approx collide with tower regardless of upper/lower hit-box;
        
        GameUI.instance.CreateInWorldDamageTakenOverlay(amount, floatAmountPos);
    }
    
    public void OnUpdateHitPoints()
    {
        // Levels are -1 while UNDER_DESTRUCTION_1, 2 below 30% hit points, 1 below full and 0 at
        // full. For example, a factor of 0.6 gives 1 and 0.25 gives 2. Levels -1 and 0 show no
        // damage effects.
        var damageId = 0;
        var hitPointsFactor = building.militaryData.GetHitPointsFactor();

        if (building.state == Building.State.UNDER_DESTRUCTION_1)
            damageId = -1;
        else if (hitPointsFactor < 0.3f)
            damageId = 2;
        else if (hitPointsFactor < 1)
            damageId = 1;
        else
            damageId = 0;
        
        // On a change, the old level's particles are stopped and deregistered before the new
        // level's particles start, so at most one set runs. The smoking sound starts only for
        // level 1, so moving from 1 to 2 stops it without starting another.
        if (damageId != currentDamageId)
        {
            //remove
            if (currentDamageId == 1)
            {
                foreach (var effect in damage1Prts)
                {
                    effect.Stop();
                    GameRender.instance.DeregisterParticleEffect(effect);
                }

                if (damageSoundResult != null) {
                    damageSoundResult.ActingVariation.Stop();
                }
            }
            else if (currentDamageId == 2)
            {
                foreach (var effect in damage2Prts)
                {
                    effect.Stop();
                    GameRender.instance.DeregisterParticleEffect(effect);
                }
                
                if (damageSoundResult != null) {
                    damageSoundResult.ActingVariation.Stop();
                }
            }
            
            //add
            if (damageId == 1)
            {
                foreach (var effect in damage1Prts)
                {
                    effect.Play();
                    GameRender.instance.RegisterParticleEffect(effect);
                }
                
                damageSoundResult = MasterAudio.PlaySound3DAtVector3(buildingDamageSmokingSFX, transform.position);
            }
            else if (damageId == 2)
            {
                foreach (var effect in damage2Prts)
                {
                    effect.Play();
                    GameRender.instance.RegisterParticleEffect(effect);
                }
            }

            currentDamageId = damageId;
        }
    }

    private void StopDamageSystems()
    {
        foreach (var effect in damage1Prts)
        {
            effect.Stop();
            GameRender.instance.DeregisterParticleEffect(effect);
        }
        
        foreach (var effect in damage2Prts)
        {
            effect.Stop();
            GameRender.instance.DeregisterParticleEffect(effect);
        }
    }

    protected virtual void OnEventFireProjectile(ProjectileID projectileTypeId)
    {
        // Only cannonball shots get fire and smoke effects, both attached to cannonEndTfm; other
        // projectile types show nothing here.
        if (projectileTypeId == ProjectileID.CANNONBALL)
        {
            var cannonFireEffectRender = ResourceSingleton<AssetPoolManager>.Instance.Get<CannonFireEffectRender>();
            cannonFireEffectRender.Activate(cannonEndTfm, true);
            cannonFireEffectRender.AutoPlayAndDestroy();
            
            var cannonFireSmokeEffectRender = ResourceSingleton<AssetPoolManager>.Instance.Get<CannonFireSmokeEffectRender>();
            cannonFireSmokeEffectRender.Activate(cannonEndTfm, true);
            cannonFireSmokeEffectRender.AutoPlayAndDestroy();
        }
    }

    private void OnToggleRangeIndicator(bool isOn)
    {
        GameRender.instance.militaryRangePrj.gameObject.SetActive(isOn);

        if (isOn)
        {
            // The projector size equals the attack range. The projector sits 20 units above this
            // tower's height, over the core layer's coord.
            CameraManager.instance.militaryProjector.orthographicSize = building.militaryData.GetInfo().attackRange;
            var floorPos = building.militaryData.coreLayer.coord.ToWorldFloorVector3FromCoord();
            floorPos.y = transform.position.y + 20f;
            GameRender.instance.militaryRangePrj.transform.position = floorPos.ToVector3();
        }
    }
    
    private void OnWatchtowerCaptured()
    {
        MasterAudio.PlaySound3DAtTransformAndForget(buildingDestroyedSFX, transform);
    }

    #endregion EVENT


    #region EVENT PROCESSING

    public override bool ProcessEvent(EntityEvent entityEvent)
    {
        // Returns true whenever this class or the base handled the event and false otherwise, so
        // callers can tell unhandled events apart.
        if (base.ProcessEvent(entityEvent))
            return true;
        
        switch (entityEvent.type)
        {
            case EntityEvent.Type.MilitaryChangeTarget:
                {
                    var eventData = entityEvent as BuildingMilitaryChangeTargetEvent;
                    OnEventChangeTarget(eventData.pos);
                    return true;
                }
            case EntityEvent.Type.MilitaryFireProjectile:
                OnEventFireProjectile((ProjectileID)entityEvent.targetInt);
                return true;
            case EntityEvent.Type.MilitaryUpdateHitPoints:
                OnUpdateHitPoints();
                return true;
            case EntityEvent.Type.MilitaryToggleRangeIndicator:
                // A targetInt of 1 turns the indicator on; any other value turns it off.
                OnToggleRangeIndicator(entityEvent.targetInt == 1);
                return true;
            case EntityEvent.Type.MilitaryWatchtowerCaptured:
                OnWatchtowerCaptured();
                return true;

            default:
                break;
        }

        return false;
    }

    #endregion EVENT PROCESSING
}
