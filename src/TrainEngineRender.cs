/*
 * Renders a train engine: player colour on its meshes, a smoke particle system, an engine loop
 * sound with dock and undock one-shots, and an optional in-world overlay. Train events reaching
 * ProcessEvent start or stop the smoke and loop sound. CustomUpdate bends the loop's pitch and
 * volume to the current speed. OnCreation registers the render with GameRender for updates and
 * particles, and Reset undoes this, stopping the sound and returning any pooled overlay. The
 * overlay is taken from the asset pool on first expand and returned on contract unless it is
 * force-expanded.
 */
using UnityEngine;
using Newtonsoft.Json;
using DarkTonic.MasterAudio;
using System.Collections.Generic;

public class TrainEngineRender : TrainEntityRender
{
	public Transform unitTransformHolder;
	public Transform[] fuelTransformHolders;
	public ParticleSystem smokePrt;
	public List<UnitMeshRendererMaterialRef> colouredMeshRendererRefs;
	public Transform firstPersonCamTfm;
	[Header("audio")]
	[SoundGroup]
	public string trainUndockSFX;
	[SoundGroup]
	public string trainDockSFX;
	[SoundGroup]
	public string trainLoopSFX;
	[SoundGroup]
	public string trainHissSFX;

	private Train.State prevState;
	/// <summary>
	/// Last speed applied to the loop sound; the value -1 forces the next update to reapply pitch
	/// and volume.
	/// </summary>
	private float prevTrainSpeed;
	public float pitchVarRange = 20f;
	public float volumeVarRange = 33f;
	/// <summary>
	/// Handle to the playing engine loop, used to adjust its pitch and volume; Reset sets it to
	/// null.
	/// </summary>
	private PlaySoundResult currentEnginePSR;
	/// <summary>
	/// Stays 0 until OnUpdateGameSpeed runs with a nonzero speed; a later call with speed 0 keeps
	/// the last value.
	/// </summary>
	private float gameSpeedMultiplier;

	private InWorldTrainOverlayHolderUI overlayHolder;

	public override void OnCreation(Entity entity)
	{
		base.OnCreation(entity);

		// Smoke simulates at the current game speed from the start.
		var emissionModule = smokePrt.main;
		emissionModule.simulationSpeed = CoreManager.instance.GetGameSpeed();

		// An engine that is undocked but has a current stop set starts its smoke and loop sound at
		// once.
		if(!(entity as TrainEngine).parentTrain.IsDocked())
        {
			if((entity as TrainEngine).parentTrain.currentVehicleStop != null)
            {
				OnStartMovingEffects();
			}
		}

		GameRender.instance.RegisterAnimatingEntityRender(this);
		GameRender.instance.RegisterParticleEffect(smokePrt);

		UpdateColour();
	}

	public override void Reset ()
	{
		if (overlayHolder != null)
		{
			// Returns the overlay to the pool before the render itself is reset.
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem(overlayHolder);
		}
		overlayHolder = null;

		// Stops the loop attached to this transform and drops the handle, so CustomUpdate no
		// longer writes to it.
		MasterAudio.StopSoundGroupOfTransform(transform, trainLoopSFX);
		currentEnginePSR = null;
		OnStopMovingEffects();
		GameRender.instance.DeregisterParticleEffect(smokePrt);
		GameRender.instance.DeregisterAnimatingEntityRender(this);
		base.Reset();
	}

	protected override void OnChangeColour()
	{
		UpdateColour();
	}

	private void UpdateColour()
	{
		propertyBlock.Clear();

		Color playerColour = Color.white;
		ResourceSingleton<GlobalAssetManager>.Instance.playerColourPrimaryColDict.TryGetValue(entity.ownerData.owner.colourId, out playerColour);

		propertyBlock.SetColor("_Color", playerColour);
		// Each ref's material index limits the colour to that one material slot of its renderer.
		for (int i = 0; i < colouredMeshRendererRefs.Count; i++)
		{
			colouredMeshRendererRefs[i].meshRenderer.SetPropertyBlock(propertyBlock, colouredMeshRendererRefs[i].materialIndex);
		}
	}

	public override void OnUpdateGameSpeed(int gameSpeed)
	{
		if(gameSpeed != 0)
        {
			gameSpeedMultiplier = CoreManager.instance.GetAudioGameSpeed();
		}
		// Speed is never -1 in practice, so this forces the next CustomUpdate to apply the new
		// multiplier.
		prevTrainSpeed = -1f;
	}

	private void CreateInWorldOverlayUI()
	{
		overlayHolder = ResourceSingleton<AssetPoolManager>.Instance.Get<InWorldTrainOverlayHolderUI>();
		overlayHolder.Init(((TrainEngine)entity).parentTrain, this);
		overlayHolder.Activate(GameUI.instance.inWorldOverlayHolder, true);
		overlayHolder.Redraw(InWorldTrainOverlayHolderUI.RefreshTypes._ALL);
	}

	public void ExpandOverlayHolder()
	{
		// The overlay is created only when first needed, so an engine with no open overlay holds
		// no pooled UI.
		if (overlayHolder == null)
		{
			CreateInWorldOverlayUI();
		}

		overlayHolder.Expand();
	}

	public void ContractOverlayHolder()
	{
		// A force-expanded overlay stays up; only a normal one goes back to the pool.
		if (overlayHolder != null && overlayHolder.isForceExpand == false)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem(overlayHolder);
			overlayHolder = null;
		}
	}

	public void ToggleForceExpandOverlayHolder(bool isForceOn)
	{
		if (overlayHolder == null)
		{
			CreateInWorldOverlayUI();
		}

		overlayHolder.ToggleForceExpand(isForceOn);
	}
	
	private void OnStartMovingEffects()
    {
		smokePrt.Play();
		// The loop follows this transform, which lets Reset and StopMoving stop or fade it by
		// transform.
		currentEnginePSR = MasterAudio.PlaySound3DFollowTransform(trainLoopSFX, transform);
	}

	private void OnStopMovingEffects()
    {
		// Only the particles stop here; callers handle the loop sound, with StopMoving fading it
		// and Reset stopping it.
		smokePrt.Stop();
	}

	private void Undock()
    {
		MasterAudio.PlaySound3DAtVector3AndForget(trainUndockSFX, transform.position);
	}

	private void Dock()
    {
		MasterAudio.PlaySound3DAtVector3AndForget(trainDockSFX, transform.position);
		MasterAudio.PlaySound3DAtVector3AndForget(trainHissSFX, transform.position);
	}

	private void StartMoving()
    {
		OnStartMovingEffects();
	}

	private void StopMoving()
    {
		// Fades the loop out with a fade time of 1 rather than cutting it off.
		MasterAudio.FadeOutSoundGroupOfTransform(transform, trainLoopSFX, 1);
		OnStopMovingEffects();
	}

	public void AddUnit(Unit unit)
    {

    }

	public void AddFuel(Item item, int slot)
    {
		
    }

	public override bool ProcessEvent(EntityEvent entityEvent)
	{
		// The base handles a stop too (a last position update), so a stop still reaches the switch.
		if (!base.ProcessEvent(entityEvent) || entityEvent.type == EntityEvent.Type.TrainStopMoving)
		{
			// TrainDock plays both arrival sounds and also runs StopMoving; TrainUndock plays only
			// its one-shot, and movement effects wait for TrainStartMoving.
			switch ((entityEvent).type)
			{
				case EntityEvent.Type.TrainDock:
					Dock();
					StopMoving();
					return true;
				case EntityEvent.Type.TrainUndock:
					Undock();
					return true;
				case EntityEvent.Type.TrainStopMoving:
					StopMoving();
					return true;
				case EntityEvent.Type.TrainStartMoving:
					StartMoving();
					return true;
			}
		}
		return false;
	}

	public override bool CustomUpdate()
	{
		if (base.CustomUpdate())
		{
			float newSpeed = ((TrainEngine)entity).trainLocomotorData.GetSpeed();
			// Audio is written only when the speed changes, avoiding writes on every update.
			if (!Mathf.Approximately(newSpeed, prevTrainSpeed))
			{
				if(currentEnginePSR != null)
                {
					// Example with pitchVarRange 20, volumeVarRange 33 and multiplier 1: speed
					// 0.05 gives pitch 1.5 and volume 1.65, while speed 0 gives pitch 0.5 and
					// volume 0.
					currentEnginePSR.ActingVariation.VarAudio.pitch = (newSpeed * pitchVarRange + 0.5f) * gameSpeedMultiplier;
					currentEnginePSR.ActingVariation.VarAudio.volume = newSpeed * volumeVarRange * gameSpeedMultiplier;
				}
				prevTrainSpeed = newSpeed;
			}
			return true;
		}
		return false;
	}
}
