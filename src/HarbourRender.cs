/*
 * Starts gull and creaking sounds on the harbour's transform at each instant refresh, and stops
 * every sound on that transform when the render is reset.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class HarbourRender : BuildingRender {
	// Public Fields

	[Header("Audio")]
	[SoundGroup]
	public string harbourCreakingSFX;

	[SoundGroup]
	public string harbourGullsSFX;

	// Base Methods

	protected override void InstantRefresh() {
		base.InstantRefresh();
		MasterAudio.PlaySound3DAtTransformAndForget(harbourGullsSFX, transform);
		MasterAudio.PlaySound3DAtTransformAndForget(harbourCreakingSFX, transform);
	}

	public override void Reset() {
		MasterAudio.StopAllSoundsOfTransform(transform);
		base.Reset();
	}
}
