/*
 * Runs smoke particles plus a looping sound and an activity sound while the worker is processing.
 * It stops them with an end sound when processing stops, the render resets or destruction begins.
 * InstantRefresh restarts the effects if the worker is already processing when the render
 * refreshes.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class MetalsmithRender : BuildingRender {
	// Public Fields

	[Header("Metalsmith")]
	public ParticleSystem[] smokePrts;

	[Header("audio")]
	[SoundGroup]
	public string blacksmithLoopSFX;

	[SoundGroup]
	public string blacksmithActivitySFX;

	[SoundGroup]
	public string blacksmithEndSFX;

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

	private void StartWorkerProcessingEffects() {
		// Particle systems are registered with GameRender before they play and deregistered after
		// they stop.
		foreach (ParticleSystem particleSystem in smokePrts) {
			GameRender.instance.RegisterParticleEffect(particleSystem);
			particleSystem.Play();
		}

		MasterAudio.PlaySound3DAtTransformAndForget(blacksmithLoopSFX, customAudioTfm);
		MasterAudio.PlaySound3DAtTransformAndForget(blacksmithActivitySFX, customAudioTfm);
	}

	private void StopWorkerProcessingEffects() {
		foreach (ParticleSystem particleSystem in smokePrts) {
			particleSystem.Stop();
			GameRender.instance.DeregisterParticleEffect(particleSystem);
		}
		// TEMPORARY buildings get no end sound.
		if (building.state != Building.State.TEMPORARY) {
			MasterAudio.PlaySound3DAtTransformAndForget(blacksmithEndSFX, customAudioTfm, 1f, CoreManager.instance.GetAudioGameSpeed());
		}
		// The loop stops at once, while the activity sound fades out over 0.5 seconds; both are
		// limited to customAudioTfm.
		MasterAudio.StopSoundGroupOfTransform(customAudioTfm, blacksmithLoopSFX);
		MasterAudio.FadeOutSoundGroupOfTransform(customAudioTfm, blacksmithActivitySFX, 0.5f);
	}

	protected override void OnStartWorkerProcessing() {
		base.OnStartWorkerProcessing();
		StartWorkerProcessingEffects();
	}

	protected override void OnStopWorkerProcessing() {
		base.OnStopWorkerProcessing();
		StopWorkerProcessingEffects();
	}

	public override void OnStartDestruction(bool isUnderConstruction, bool isStarting) {
		// Effects stop before the base destruction logic runs.
		StopWorkerProcessingEffects();
		base.OnStartDestruction(isUnderConstruction, isStarting);
	}
}
