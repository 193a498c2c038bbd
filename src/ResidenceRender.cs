/*
 * Renders a residence: per-age smoke, a spinning energy object in the connector, a connector lid
 * posed open or closed, pipes and secondary meshes in the owner's colour, and Christmas presents
 * and candy canes. Starting processing closes the lid, shows the energy object and starts smoke;
 * stopping reverses each step. OnCreation and InstantRefresh rebuild the same state from the
 * current worker or production state. The per-age arrays are indexed by (int)building.age.
 * Decoration choice and rotation come from xxHash seeded with the building uid, so they depend on
 * the building rather than being rerolled freely.
 */
using DarkTonic.MasterAudio;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ResidenceRender : BuildingRender
{
    [Header("Residence")]
    public GameObject[] connectorDummyEnergyGrps;
    /// <summary>
    /// One lid Animation per age, always posed at the last frame of the open or close clip.
    /// </summary>
    public Animation[] connectorLidAnims;
    public ParticleSystem[] smokePrts;

    /// <summary>
    /// Pipe sets per player colour; OnChangeColour activates only the set matching the owner's
    /// colour.
    /// </summary>
    public GameObject[] bluePipes;
    public GameObject[] redPipes;
    public GameObject[] greenPipes;
    public GameObject[] purplePipes;
    public GameObject[] pinkPipes;
    public GameObject[] yellowPipes;
    public GameObject[] orangePipes;
    public GameObject[] brownPipes;

    /// <summary>
    /// Each referenced renderer has the player colour applied to its listed material index through
    /// a property block.
    /// </summary>
    public List<UnitMeshRendererMaterialRef> secondaryColourMeshRendererRefs;
    /// <summary>
    /// Degrees turned per animation update, multiplied by the game speed.
    /// </summary>
    public float energyRotateSpeedFactor;

    public AnimationClip openConnectorLidClip;
    public AnimationClip closeConnectorLidClip;

    [Header("Xmas")]
    public GameObject presentL1Grp;
    /// <summary>
    /// The loop below runs over presentL1s.Count and indexes all three present lists, so presentL2s
    /// and presentL3s need at least that many entries.
    /// </summary>
    public List<GameObject> presentL1s;
    public GameObject presentL2Grp;
    public List<GameObject> presentL2s;
    public GameObject presentL3Grp;
    public List<GameObject> presentL3s;

    public GameObject candyCaneL1Grp;
    public Transform candyCaneL1SubTfm;

    public GameObject candyCaneL2Grp;
    public Transform candyCaneL2SubTfm;

    public GameObject candyCaneL3Grp;
    public Transform candyCaneL3SubTfm;

    [Header("audio")]
    [SoundGroup]
    public string residenceStartSFX;
    [SoundGroup]
    public string residenceEndSFX;

    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);

        // A temporary building shows no energy object in the connector.
        if (building.state == Building.State.TEMPORARY)
        {
            foreach (var energyGrp in connectorDummyEnergyGrps)
            {
                energyGrp.gameObject.SetActive(false);
            }
        }

        var workerUnit = building.GetWorkerUnit();
        // If the worker is already processing at creation, the smoke and energy object for the
        // current age are restored.
        if (workerUnit != null && workerUnit.state == Unit.State.WORKER_PROCESSING)
        {
            smokePrts[(int)building.age].Play();
            GameRender.instance.RegisterParticleEffect(smokePrts[(int)building.age]);

            connectorDummyEnergyGrps[(int)building.age].gameObject.SetActive(true);
        }

        // Only the decoration set for the current age is shown, and only while isXmas is on.
        presentL1Grp.SetActive(ResourceSingleton<ProjectRomeSettings>.Instance.isXmas && building.age == Age.LEVEL_1);
        presentL2Grp.SetActive(ResourceSingleton<ProjectRomeSettings>.Instance.isXmas && building.age == Age.LEVEL_2);
        presentL3Grp.SetActive(ResourceSingleton<ProjectRomeSettings>.Instance.isXmas && building.age == Age.LEVEL_3);

        candyCaneL1Grp.SetActive(ResourceSingleton<ProjectRomeSettings>.Instance.isXmas && building.age == Age.LEVEL_1);
        candyCaneL2Grp.SetActive(ResourceSingleton<ProjectRomeSettings>.Instance.isXmas && building.age == Age.LEVEL_2);
        candyCaneL3Grp.SetActive(ResourceSingleton<ProjectRomeSettings>.Instance.isXmas && building.age == Age.LEVEL_3);

        // Seeding with the uid makes the present variant depend on the building's uid.
        GameRender.instance.xxHash.SetSeed(building.uid);
        var rndIndex = GameRender.instance.xxHash.Range(0, 2);
        for (int i = 0; i < presentL1s.Count; i++)
        {
            // Only the entry at rndIndex is active; the same variant is shown at all three ages.
            presentL1s[i].SetActive(i == rndIndex);
            presentL2s[i].SetActive(i == rndIndex);
            presentL3s[i].SetActive(i == rndIndex);
        }

        // The +4 and +49 seed offsets give the present and candy-cane rotations separate draws
        // from the variant pick.
        GameRender.instance.xxHash.SetSeed(building.uid + 4);
        float rndFloat = GameRender.instance.xxHash.Range(0f, 360f);
        var rot = presentL1Grp.transform.localRotation.eulerAngles;
        rot.y = rndFloat;
        presentL1Grp.transform.localRotation = Quaternion.Euler(rot);
        presentL2Grp.transform.localRotation = Quaternion.Euler(rot);
        presentL3Grp.transform.localRotation = Quaternion.Euler(rot);

        GameRender.instance.xxHash.SetSeed(building.uid + 49);
        rndFloat = GameRender.instance.xxHash.Range(0f, 360f);
        // Reads back presentL1Grp's rotation, which was just set, so the candy canes keep its x
        // and z angles and take only the new y angle.
        rot = presentL1Grp.transform.localRotation.eulerAngles;
        rot.y = rndFloat;
        candyCaneL1SubTfm.transform.localRotation = Quaternion.Euler(rot);
        candyCaneL2SubTfm.transform.localRotation = Quaternion.Euler(rot);
        candyCaneL3SubTfm.transform.localRotation = Quaternion.Euler(rot);
    }

    protected override void InstantRefresh()
    {
        base.InstantRefresh();

        // Hides every energy object first so that at most one is active afterwards.
        foreach (var energyGrp in connectorDummyEnergyGrps)
        {
            energyGrp.gameObject.SetActive(false);
        }

        // The length check keeps ages without an energy object from indexing past the array.
        if (building.productionData.state == BuildingProductionData.State.PROCESSING && (int)building.age < connectorDummyEnergyGrps.Length)
        {
            connectorDummyEnergyGrps[(int)building.age].SetActive(true);
        }
    }

    public override void Reset()
    {
        // Smoke and energy objects are cleared before the base reset runs.
        foreach (var prt in smokePrts)
        {
            prt.Stop();
            GameRender.instance.DeregisterParticleEffect(prt);
        }

        foreach (var energyGrp in connectorDummyEnergyGrps)
        {
            energyGrp.gameObject.SetActive(false);
        }

        base.Reset();
    }

    protected override void OnChangeColour()
    {
        // The building itself; its owner's colour drives all the choices below.
        Building workerBuilding = building;
        PlayerColourId playerColourId = workerBuilding.ownerData.owner.colourId;

        foreach (var pipeGrp in bluePipes)
        {
            pipeGrp.SetActive(playerColourId == PlayerColourId.Blue);
        }

        foreach (var pipeGrp in redPipes)
        {
            pipeGrp.SetActive(playerColourId == PlayerColourId.Red);
        }

        foreach (var pipeGrp in greenPipes)
        {
            pipeGrp.SetActive(playerColourId == PlayerColourId.Green);
        }

        foreach (var pipeGrp in purplePipes)
        {
            pipeGrp.SetActive(playerColourId == PlayerColourId.Purple);
        }

        foreach (var pipeGrp in pinkPipes)
        {
            pipeGrp.SetActive(playerColourId == PlayerColourId.Pink);
        }

        foreach (var pipeGrp in yellowPipes)
        {
            pipeGrp.SetActive(playerColourId == PlayerColourId.Yellow);
        }

        foreach (var pipeGrp in orangePipes)
        {
            pipeGrp.SetActive(playerColourId == PlayerColourId.Orange);
        }

        foreach (var pipeGrp in brownPipes)
        {
            pipeGrp.SetActive(playerColourId == PlayerColourId.Brown);
        }

        // The secondary colour is written into the shared static property block, which is cleared
        // first so no properties from an earlier use carry over.
        Color playerColour = playerColourId.ToColour2();

        EntityRender.propertyBlock.Clear();
        EntityRender.propertyBlock.SetColor("_Color", playerColour);

        foreach (var meshRendererRef in secondaryColourMeshRendererRefs)
        {
            meshRendererRef.meshRenderer.SetPropertyBlock(EntityRender.propertyBlock, meshRendererRef.materialIndex);
        }
    }

    protected override void OnUpgradeCompleted()
    {
        base.OnUpgradeCompleted();

        // stop the old age particle effect
        smokePrts[(int)building.age.ToPreviousAge()].Stop();
        GameRender.instance.DeregisterParticleEffect(smokePrts[(int)building.age.ToPreviousAge()]);

        // Smoke resumes at the new age only when the first worker is processing.
        if (building.workerUnits[0].state == Unit.State.WORKER_PROCESSING)
        {
            smokePrts[(int)building.age].Play();
            GameRender.instance.RegisterParticleEffect(smokePrts[(int)building.age]);
        }
    }

    public override void OnStartDestruction(bool isUnderConstruction, bool isStarting)
    {
        // All smoke is stopped before the base destruction begins.
        foreach (var prt in smokePrts)
        {
            prt.Stop();
            GameRender.instance.DeregisterParticleEffect(prt);
        }

        base.OnStartDestruction(isUnderConstruction, isStarting);
    }

    protected override void OnStartWorkerProcessing()
    {
        base.OnStartWorkerProcessing();

        smokePrts[(int)building.age].Play();
        GameRender.instance.RegisterParticleEffect(smokePrts[(int)building.age]);

        var anim = connectorLidAnims[(int)building.age];
        var lidAnimState = anim[closeConnectorLidClip.name];
        lidAnimState.enabled = true;
        lidAnimState.weight = 1;
        // Normalized time 1 poses the lid at the end of the close clip, so it appears closed at
        // once.
        lidAnimState.normalizedTime = 1;
        anim.Sample();
        lidAnimState.enabled = false;

        connectorDummyEnergyGrps[(int)building.age].gameObject.SetActive(true);


        MasterAudio.PlaySound3DAtTransformAndForget(residenceStartSFX, customAudioTfm, 1f, CoreManager.instance.GetAudioGameSpeed());
    }

    protected override void OnStopWorkerProcessing()
    {
        base.OnStopWorkerProcessing();

        // Each step is guarded by the array length, so ages with no entry skip that step.
        if ((int)building.age < smokePrts.Length)
        {
            smokePrts[(int)building.age].Stop();
            GameRender.instance.DeregisterParticleEffect(smokePrts[(int)building.age]);
        }

        if ((int)building.age < connectorLidAnims.Length)
        {
            var anim = connectorLidAnims[(int)building.age];
            var lidAnimState = anim[openConnectorLidClip.name];
            lidAnimState.enabled = true;
            lidAnimState.weight = 1;
            // The lid snaps to the end of the open clip.
            lidAnimState.normalizedTime = 1;
            anim.Sample();
            lidAnimState.enabled = false;
        }

        if ((int)building.age < connectorDummyEnergyGrps.Length)
        {
            connectorDummyEnergyGrps[(int)building.age].gameObject.SetActive(false);
        }

        // Temporary buildings skip the end sound.
        if (building.state != Building.State.TEMPORARY)
        {
            MasterAudio.PlaySound3DAtTransformAndForget(residenceEndSFX, customAudioTfm, 1f, CoreManager.instance.GetAudioGameSpeed());
        }
    }

    public override bool CustomUpdate()
    {
        if (base.CustomUpdate())
        {
            // animation
            if ((entity.dirtyTypes & EntityDirtyType.ANIMATION) == EntityDirtyType.ANIMATION)
            {
                // Spins the current age's energy object about the up axis; the step grows with
                // game speed.
                connectorDummyEnergyGrps[(int)building.age].transform.Rotate(Vector3.up, CoreManager.instance.GetGameSpeed() * energyRotateSpeedFactor);
            }

            return true; // continue update
        }

        return false; // deactivate update
    }
}
