/*
 * Plays smoke particles and a looping sound while the mint's worker is processing. It stops both
 * and plays an end sound when processing stops or the render is reset. InstantRefresh starts the
 * effects if a refresh finds the worker already processing.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class MintRender : BuildingRender {
	// Public Fields

	[Header("Smoke")]
	public ParticleSystem[] smokePrts;

	[Header("Audio")]
	[SoundGroup]
	public string mintLoopSFX;

	[SoundGroup]
	public string mintEndSFX;

	// Base Methods

	protected override void InstantRefresh() {
		base.InstantRefresh();
		Unit unit = (entity as Building).GetWorkerUnit();
		if (unit != null && unit.state == Unit.State.WORKER_PROCESSING) {
			StartWorkerProcessingEffects();
		}
	}

	public override void Reset() {
		StopWorkerProcessingEffects();
		base.Reset();
	}

	protected override void OnStartWorkerProcessing() {
		base.OnStartWorkerProcessing();
		StartWorkerProcessingEffects();
	}

	protected override void OnStopWorkerProcessing() {
		base.OnStopWorkerProcessing();
		StopWorkerProcessingEffects();
	}

	private void StartWorkerProcessingEffects() {
		// Each system is registered with GameRender before it plays and deregistered after it
		// stops.
		foreach (ParticleSystem particleSystem in smokePrts) {
			GameRender.instance.RegisterParticleEffect(particleSystem);
			particleSystem.Play();
		}

		Debug.LogFormat("[MINT] MintRender.StartWorkerProcessingEffects()");
		MasterAudio.PlaySound3DAtTransformAndForget(mintLoopSFX, customAudioTfm);
	}

	private void StopWorkerProcessingEffects() {
		foreach (ParticleSystem particleSystem in smokePrts) {
			particleSystem.Stop();
			GameRender.instance.DeregisterParticleEffect(particleSystem);
		}

		// Only the loop on customAudioTfm is stopped; the end sound then plays in every building
		// state, TEMPORARY included.
		MasterAudio.StopSoundGroupOfTransform(customAudioTfm, mintLoopSFX);

		MasterAudio.PlaySound3DAtTransformAndForget(mintEndSFX, customAudioTfm, CoreManager.instance.GetAudioGameSpeed());
	}
}
