/*
 * Shows a preacher whose blessing clip loops from elapsed game ticks while it processes. Starting
 * work sets a blink face, the process clip and a looping sound attached to the head. Completion
 * restores the default face, goes idle and stops that sound group on the head. The sceptre
 * particles are registered with GameRender on creation and deregistered on Reset.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class PreacherUnitRender : UnitRender {

    public AnimationClip processClp;

    public ParticleSystem sceptrePrt;

    [SoundGroup]
    public string blessLoopSFX;

    private int processAnimTickCount;

    public override void OnCreation(Entity entity) {
        processAnimTickCount = Mathf.RoundToInt(processClp.length * 60f);

        // A unit that is already processing at creation gets the process clip and the blink face
        // here, not from OnStartWorkerProcessing.
        if ((entity as Unit).state == Unit.State.WORKER_PROCESSING) {
            curAnimState = anim[processClp.name];
            botFace.ChangeFace(BotFace.FaceType.BLINK);
        }

        GameRender.instance.RegisterParticleEffect(sceptrePrt);
        base.OnCreation(entity);
    }

    public override void Reset() {
        base.Reset();
        GameRender.instance.DeregisterParticleEffect(sceptrePrt);
    }

    protected override void OnStartWorkerProcessing(EntityEvent entityEvent) {
        base.OnStartWorkerProcessing(entityEvent);
        botFace.ChangeFace(BotFace.FaceType.BLINK);
        curAnimState = anim[processClp.name];

        MasterAudio.PlaySound3DAtTransformAndForget(blessLoopSFX, head);
    }

    protected override void OnCompleteWorkerProcessing() {
        base.OnCompleteWorkerProcessing();
        botFace.ChangeFace(BotFace.FaceType.DEFAULT);
        OnSetToIdle(true);

        MasterAudio.StopSoundGroupOfTransform(head, blessLoopSFX);
    }

    public override bool CustomUpdate() {
        if (base.CustomUpdate()) {
            if ((entity.dirtyTypes & EntityDirtyType.ANIMATION) == EntityDirtyType.ANIMATION && unit.state == Unit.State.WORKER_PROCESSING) {
                // With a 120-tick loop, 300 elapsed ticks wrap to 60, which gives normalizedTime
                // 0.5.
                float time = (float)(Game.instance.gameTick - unit.startedProcessingTick) % processAnimTickCount / processAnimTickCount;

                if (curAnimState != null) {
                    curAnimState.enabled = true;
                    curAnimState.weight = 1;
                    curAnimState.normalizedTime = time;

                    anim.Sample();
                    curAnimState.enabled = false;
                }
            }

            return true;
        }

        return false;
    }
}
