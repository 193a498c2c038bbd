/*
 * Shows a train driver seated on its train engine. It attaches to the engine render's holder
 * transform on refresh. While the parent train is blocked, it puts a pooled particle effect over
 * the head and shows an angry face. Toggle events start or clear that effect and switch faces when
 * docking. blockedVFX holds the one owned pooled instance; Reset clears it so a reused render does
 * not keep it.
 */
using UnityEngine;

/*****************************
 * Script to render the a Train Driver unit
 ****************************/
public class TrainDriverUnitRender : UnitRender {
    private CarrierUnitBlockedEffectRender blockedVFX = null;

    public override void OnCreation(Entity entity) {
        base.OnCreation(entity);

        TrainEntity parentTrainEntity = (entity as TrainDriverUnit).parentEntity as TrainEntity;
        // Any missing parent entity or train skips the effect; true fast-forwards it because the
        // train was already blocked at creation.
        if (parentTrainEntity != null && parentTrainEntity.parentTrain != null && parentTrainEntity.parentTrain.isBlocked) {
            OnStartBlockedEffect(true);
        }
    }

    public override void Reset() {
        ClearBlockedEffect();
        base.Reset();
    }

    protected override void InstantRefresh() {
        EntityRender matchAlongEntityRender = unit.parentEntity?.GetRender();
        if (matchAlongEntityRender != null) {
            // Zero local position and identity rotation pin the driver to the holder so it moves
            // with the engine.
            transform.SetParent((matchAlongEntityRender as TrainEngineRender).unitTransformHolder);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }
    }

    private void ClearBlockedEffect() {
        if (blockedVFX != null) {
            blockedVFX.mainParticleSystem.Stop();
            // Returns the effect to the pool; nulling the field marks that no effect is active.
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(blockedVFX);
            blockedVFX = null;
            ChangeFace(BotFace.FaceType.DEFAULT);
        }
    }

    private void OnStartBlockedEffect(bool isInstant = false) {
        // The guard keeps repeated blocked events from taking a second pooled instance.
        if (blockedVFX == null) {
            blockedVFX = ResourceSingleton<AssetPoolManager>.Instance.Get<CarrierUnitBlockedEffectRender>();
            blockedVFX.Activate(head, true);
            Vector3 newPos = blockedVFX.transform.localPosition;
            // Sets the effect 0.2 local units above its head anchor.
            newPos.y = 0.2f;
            blockedVFX.transform.localPosition = newPos;

            blockedVFX.mainParticleSystem.Play();

            if (isInstant) { // Simulate VFX fast forward if its an instant-process like a refresh
                // Advances the particles 10 seconds so the effect already looks under way after a
                // refresh.
                blockedVFX.mainParticleSystem.Simulate(10);
            }
            
            ChangeFace(BotFace.FaceType.ANGRY);
        }
    }

    public override bool ProcessEvent(EntityEvent entityEvent) {
        if (base.ProcessEvent(entityEvent)) {
            return false;
        }

        switch (entityEvent.type) {
            case EntityEvent.Type.UnitTrainDriverToggleBlocked:
                // A targetInt of 1 means blocked; any other value clears the effect.
                if (entityEvent.targetInt == 1) {
                    OnStartBlockedEffect();
                }
                else {
                    ClearBlockedEffect();
                }

                return true;
            case EntityEvent.Type.UnitTrainDriverToggleDocked:
                if (entityEvent.targetInt == 1) {
                    ChangeFace(BotFace.FaceType.HAPPY);
                }
                else {
                    ChangeFace(BotFace.FaceType.DEFAULT);
                }

                return true;
            default:
                return false;
        }
    }
}
