/*
 * Runs smoke particles and a looping sound while the building's worker unit is processing. The
 * worker-processing hooks start and stop these effects. InstantRefresh restarts them if the worker
 * is already in the processing state. Reset and destruction stop them before the base class runs.
 */
using UnityEngine;

using DarkTonic.MasterAudio;

public class BakeryRender : BuildingRender
{
	[Header( "Bakery" )]
	public ParticleSystem[] smokePrts;

	[Header( "Audio" )]
	[SoundGroup]
	public string bakeryLoopSFX;

    protected override void InstantRefresh( )
    {
        base.InstantRefresh( );

        Unit unit = ( entity as Building ).GetWorkerUnit( );

        // GetWorkerUnit may return null, which is treated as no processing.
        if ( unit != null && unit.state == Unit.State.WORKER_PROCESSING )
        {
            StartWorkerProcessingEffects( );
        }
    }

    public override void Reset( )
    {
        StopWorkerProcessingEffects( );
        base.Reset( );
    }

    protected override void OnStartWorkerProcessing( )
    {
        base.OnStartWorkerProcessing( );
        StartWorkerProcessingEffects( );
    }

    protected override void OnStopWorkerProcessing( )
    {
        base.OnStopWorkerProcessing( );
        StopWorkerProcessingEffects( );
    }

    public override void OnStartDestruction( bool isUnderConstruction, bool isStarting )
    {
        StopWorkerProcessingEffects( );
        base.OnStartDestruction( isUnderConstruction, isStarting );
    }

    private void StartWorkerProcessingEffects( )
    {
        foreach ( ParticleSystem prt in smokePrts )
        {
            // Each particle system is registered with GameRender before it plays, and is
            // deregistered only after it stops.
            GameRender.instance.RegisterParticleEffect( prt );
            prt.Play();
        }

        MasterAudio.PlaySound3DAtTransformAndForget( bakeryLoopSFX, customAudioTfm );
    }

    private void StopWorkerProcessingEffects( )
    {
        foreach ( ParticleSystem prt in smokePrts )
        {
            prt.Stop( );
            GameRender.instance.DeregisterParticleEffect( prt );
        }

        // The loop is stopped by sound group on the same customAudioTfm it was started on.
        MasterAudio.StopSoundGroupOfTransform( customAudioTfm, bakeryLoopSFX );
    }
}
