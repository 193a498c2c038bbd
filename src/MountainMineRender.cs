/*
 * Drives the look and sound of a mountain mine from its worker's state: cart enter, exit, idle and
 * processing poses, per-age smoke, a looping minecart sound, and one output-resource model per
 * age. OnCreation builds two per-age lookups from resource type to model and hides every model;
 * the MountainMineOutputResourceToggled event later shows or hides the one for the current target
 * resource. Clips are never left playing: each pose is set by enabling a state, fixing its weight
 * and normalized time, sampling once and disabling it again. CustomUpdate re-poses the cart while
 * the animation dirty flag is set, using the production data's into/out progress as the clip time.
 */
using DarkTonic.MasterAudio;
using System;
using System.Collections.Generic;
using UnityEngine;

public class MountainMineRender : BuildingRender
{
    [Header("Mountain Mine")]
    public Animation[] anims;

    /// <summary>
    /// LEVEL_1 clip names; the ternaries below pick the L2 names for every age other than LEVEL_1.
    /// </summary>
    private const string ANIM_L1_PROCESS_INTO = "MountainMine_CartEnter";
    private const string ANIM_L1_PROCESS_OUT = "MountainMine_CartExit";
    private const string ANIM_L1_IDLE = "MountainMine_Idle";
    private const string ANIM_L1_PROCESSING = "MountainMine_Processing";

    private const string ANIM_L2_PROCESS_INTO = "MountainMine_L2_CartEnter";
    private const string ANIM_L2_PROCESS_OUT = "MountainMine_L2_CartExit";
    private const string ANIM_L2_IDLE = "MountainMine_L2_Idle";
    private const string ANIM_L2_PROCESSING = "MountainMine_L2_Processing";
    /// <summary>
    /// Last state chosen for posing; it is reassigned before every sample, so it carries nothing
    /// between calls.
    /// </summary>
    protected AnimationState curAnimState;

    [Header("Audio")]
    [SoundGroup]
    public string minecartLoopSFX;
    /// <summary>
    /// Indexed by (int)building.age; the processing start and instant refresh play only the entry
    /// for the current age.
    /// </summary>
    public ParticleSystem[] smokePrts;

    /// <summary>
    /// resourceGrps1 fills lookup 0 and resourceGrps2 fills lookup 1, so the lists line up with age
    /// indices 0 and 1.
    /// </summary>
    public List<MountainMineRenderResourceGroup> resourceGrps1;
    public List<MountainMineRenderResourceGroup> resourceGrps2;
    /// <summary>
    /// One lookup per age index, keyed through NaturalResourceIDComparer; ages with index 2 or more
    /// have none and ToggleOutputResource ignores them.
    /// </summary>
    private List<Dictionary<NaturalResourceID, GameObject>> resourceGroupDict =
        new List<Dictionary<NaturalResourceID, GameObject>>
        {
            new Dictionary<NaturalResourceID, GameObject>(NaturalResourceIDComparer.instance),
            new Dictionary<NaturalResourceID, GameObject>(NaturalResourceIDComparer.instance)
        };

    private BuildingProductionMountainMineData productionMountainMineData;

    public override void OnCreation(Entity entity)
    {
        // InstantRefresh, CustomUpdate and ToggleOutputResource dereference this, so the building
        // must carry mountain-mine production data.
        productionMountainMineData = (entity as Building).productionData as BuildingProductionMountainMineData;

        foreach (var grp in resourceGrps1)
        {
            // Assigning through the indexer means a resource type listed twice keeps the model of
            // its last entry.
            resourceGroupDict[0][grp.naturalResourceTypeId] = grp.mainGrp;
            // Every resource model starts hidden; only the toggle event shows one.
            grp.mainGrp.gameObject.SetActive(false);
        }

        foreach (var grp in resourceGrps2)
        {
            resourceGroupDict[1][grp.naturalResourceTypeId] = grp.mainGrp;
            grp.mainGrp.gameObject.SetActive(false);
        }

        // The lookups are filled before the base creation runs.
        base.OnCreation(entity);
    }

    public override void Reset()
    {
        base.Reset();

        foreach (var prt in smokePrts)
        {
            prt.Stop();
            GameRender.instance.DeregisterParticleEffect(prt);
        }

        // Fades the minecart loop over 0.5 seconds as the render is reset.
        MasterAudio.FadeOutSoundGroupOfTransform(customAudioTfm, minecartLoopSFX, 0.5f);
    }

    protected override void InstantRefresh()
    {
        base.InstantRefresh();

        var anim = anims[(int)building.age];

        // worker processing
        if (productionMountainMineData.building.workerUnits.Count > 0)
        {
            // Only the first worker decides the pose; other worker states leave the current pose
            // unchanged.
            var workerUnit = productionMountainMineData.building.workerUnits[0];
            if (workerUnit.state == Unit.State.WORKER_PROCESSING)
            {
                // Poses the processing clip at its first frame (normalized time 0).
                curAnimState = anim[building.age == Age.LEVEL_1 ? ANIM_L1_PROCESSING : ANIM_L2_PROCESSING];
                if (curAnimState != null)
                {
                    curAnimState.enabled = true;
                    curAnimState.weight = 1;
                    curAnimState.normalizedTime = 0;
                    // Sample applies the pose at once; disabling the state afterwards stops the
                    // Animation component from advancing it by itself.
                    anim.Sample();
                    curAnimState.enabled = false;
                }

                // Restarts and registers the current age's smoke, so a refresh during processing
                // brings the effect back.
                smokePrts[(int)building.age].Play();
                GameRender.instance.RegisterParticleEffect(smokePrts[(int)building.age]);
            }
            else if (workerUnit.state == Unit.State.IDLE)
            {
                curAnimState = anim[building.age == Age.LEVEL_1 ? ANIM_L1_IDLE : ANIM_L2_IDLE];
                if (curAnimState != null)
                {
                    curAnimState.enabled = true;
                    curAnimState.weight = 1;
                    curAnimState.normalizedTime = 0;
                    anim.Sample();
                    curAnimState.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Handles BuildingToProcessing: starts the minecart loop at volume 1, passing the game's audio
    /// speed, while the cart travels in.
    /// </summary>
    private void OnWorkerToProcessing()
    {
        MasterAudio.PlaySound3DAtTransformAndForget(minecartLoopSFX, customAudioTfm, 1f, CoreManager.instance.GetAudioGameSpeed());
    }

    /// <summary>
    /// Handles BuildingFromProcessing: fades the loop over 0.5 seconds once the cart has left.
    /// </summary>
    private void OnWorkerFromProcessing()
    {
        MasterAudio.FadeOutSoundGroupOfTransform(customAudioTfm, minecartLoopSFX, 0.5f);
    }

    /// <summary>
    /// The loop runs only while the cart moves. It starts on BuildingToProcessing, fades here when
    /// processing begins, starts again when processing stops, and fades on BuildingFromProcessing.
    /// </summary>
    protected override void OnStartWorkerProcessing()
    {
        base.OnStartWorkerProcessing();

        MasterAudio.FadeOutSoundGroupOfTransform(customAudioTfm, minecartLoopSFX, 0.5f);

        smokePrts[(int)building.age].Play();
        GameRender.instance.RegisterParticleEffect(smokePrts[(int)building.age]);
    }

    protected override void OnStopWorkerProcessing()
    {
        base.OnStopWorkerProcessing();

        // Temporary buildings restart no loop sound.
        if (building.state != Building.State.TEMPORARY)
        {
            MasterAudio.PlaySound3DAtTransformAndForget(minecartLoopSFX, customAudioTfm, 1f, CoreManager.instance.GetAudioGameSpeed());
        }

        // Stops and deregisters the smoke for every age, not only the current one.
        foreach (var prt in smokePrts)
        {
            prt.Stop();
            GameRender.instance.DeregisterParticleEffect(prt);
        }

        var anim = anims[(int)building.age];
        // Returns the cart to the first frame of the idle clip for the current age.
        curAnimState = anim[building.age == Age.LEVEL_1 ? ANIM_L1_IDLE : ANIM_L2_IDLE];
        if (curAnimState != null)
        {
            curAnimState.enabled = true;
            curAnimState.weight = 1;
            curAnimState.normalizedTime = 0;
            anim.Sample();
            curAnimState.enabled = false;
        }
    }

    /// <summary>
    /// Shows (isOn true) or hides the model for the production data's target resource at the
    /// current age.
    /// </summary>
    private void ToggleOutputResource(bool isOn)
    {
        // Ages with no lookup, index 2 or higher, do nothing.
        if ((int)building.age >= resourceGroupDict.Count)
            return;

        // A target resource with no configured model is ignored.
        if (!resourceGroupDict[(int)building.age].ContainsKey(productionMountainMineData.targetNaturalResourceTypeId))
            return;

        resourceGroupDict[(int)building.age][productionMountainMineData.targetNaturalResourceTypeId].SetActive(isOn);
    }

    public override bool ProcessEvent(EntityEvent entityEvent)
    {
        // Mine-specific events are handled only when the base did not handle the event.
        if (base.ProcessEvent(entityEvent) == false)
        {
            switch (entityEvent.type)
            {
                case EntityEvent.Type.BuildingToProcessing: OnWorkerToProcessing(); break;
                case EntityEvent.Type.BuildingFromProcessing: OnWorkerFromProcessing(); break;
                // A targetInt of 1 shows the model; any other value hides it.
                case EntityEvent.Type.MountainMineOutputResourceToggled: ToggleOutputResource(entityEvent.targetInt == 1); break;
            }
        }

        // Returns false whether or not an event was handled here.
        return false;
    }

    public override bool CustomUpdate()
    {
        // When the base reports false, this returns false too and no pose is set.
        if (base.CustomUpdate())
        {
            // animation
            if ((entity.dirtyTypes & EntityDirtyType.ANIMATION) == EntityDirtyType.ANIMATION)
            {
                // With no workers, workerUnit stays null and the idle clip is chosen.
                Unit workerUnit = null;
                if (building.workerUnits.Count > 0)
                {
                    workerUnit = building.workerUnits[0];
                }

                var anim = anims[(int)building.age];

                if (workerUnit != null && workerUnit.state == Unit.State.WORKER_TO_PROCESSING)
                {
                    curAnimState = anim[building.age == Age.LEVEL_1 ? ANIM_L1_PROCESS_INTO : ANIM_L2_PROCESS_INTO];
                }
                else if (workerUnit != null && workerUnit.state == Unit.State.WORKER_FROM_PROCESSING)
                {
                    curAnimState = anim[building.age == Age.LEVEL_1 ? ANIM_L1_PROCESS_OUT : ANIM_L2_PROCESS_OUT];
                }
                else
                {
                    curAnimState = anim[building.age == Age.LEVEL_1 ? ANIM_L1_IDLE : ANIM_L2_IDLE];
                }

                // The into/out progress becomes the clip's normalized time; for example 0.5 poses
                // the cart halfway through the enter or exit clip.
                float t = productionMountainMineData.GetIntoOutProgress();

                if (curAnimState != null)
                {
                    curAnimState.enabled = true;
                    curAnimState.weight = 1;
                    curAnimState.normalizedTime = t;
                    anim.Sample();
                    curAnimState.enabled = false;
                }
            }

            // Returning true keeps this render in the update loop.
            return true; // continue update
        }

        return false; // deactivate update
    }
}

/// <summary>
/// Serializable so each pairing of a resource type with its model can be set in the inspector
/// lists.
/// </summary>
[Serializable]
public class MountainMineRenderResourceGroup
{
    public NaturalResourceID naturalResourceTypeId;
    public GameObject mainGrp;
}
