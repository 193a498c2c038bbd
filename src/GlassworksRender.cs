/*
 * Plays smoke particles and a start sound while the glassworks worker is processing. It stops
 * them, with an end sound, when processing stops or the render is reset. InstantRefresh restarts
 * the effects when a refresh finds the worker already processing.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class GlassworksRender : BuildingRender {
	// Public Fields

	[Header("Glassworks")]
	public ParticleSystem[] smokePrts;

	[Header("Audio")]
	[SoundGroup]
	public string glassworksStartSFX;

	[SoundGroup]
	public string glassworksEndSFX;

	// BaseMethods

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

	// Private Methods

	private void StartWorkerProcessingEffects() {
		// Each system is registered with GameRender before it plays and deregistered after it
		// stops, so the registration follows the playing state.
		foreach (ParticleSystem particleSystem in smokePrts) {
			GameRender.instance.RegisterParticleEffect(particleSystem);
			particleSystem.Play();
		}

		MasterAudio.PlaySound3DAtTransformAndForget(glassworksStartSFX, customAudioTfm);
	}

	private void StopWorkerProcessingEffects() {
		foreach (ParticleSystem particleSystem in smokePrts) {
			particleSystem.Stop();
			GameRender.instance.DeregisterParticleEffect(particleSystem);
		}
		// TEMPORARY buildings get no end sound; other buildings pass the audio game speed along
		// with the sound.
		if (building.state != Building.State.TEMPORARY) {
			MasterAudio.PlaySound3DAtTransformAndForget(glassworksEndSFX, customAudioTfm, 1f, CoreManager.instance.GetAudioGameSpeed());
		}
	}
}
