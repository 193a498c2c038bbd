using DarkTonic.MasterAudio;
using UnityEngine;

/// <summary>
/// Flash over a tile that has just joined a player's territory, tinted with that player's
/// colour. Only the local player hears it.
/// </summary>
public class TerritoryGainTileEffectRender : EffectRender
{
	[SoundGroup]
	public string territoryGainSFX;

	public void Init(Player owner)
	{
		if (mainParticleSystem != null)
		{
			var main = mainParticleSystem.main;
			main.startColor = owner.colourId.ToColour1();
		}
	}

	public void TriggerSound(Player owner)
	{
		if (owner.IsMe() && !string.IsNullOrEmpty(territoryGainSFX))
		{
			MasterAudio.PlaySound3DAtVector3AndForget(territoryGainSFX, transform.position, 1f, CoreManager.instance.GetAudioGameSpeed());
		}
	}
}
