/*
 * Shows the church's energy effect while a worker is processing. The processing hooks show and
 * hide the connector group and play or stop the production particles. OnCreation restores that
 * state for a worker already processing. CustomUpdate spins the group on animation-dirty frames.
 */
using UnityEngine;

public class ChurchRender : BuildingRender
{
    public GameObject connectorDummyEnergyGrp;
    public ParticleSystem productionPrt;
    public float energyRotateSpeedFactor;

    [Header("audio")]
    [DarkTonic.MasterAudio.SoundGroup] public string processingSFX;

    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);

        // Previews hide the group, but the worker check below can show it again when a processing
        // worker is present.
        if (building.state == Building.State.TEMPORARY)
        {
            connectorDummyEnergyGrp.SetActive(false);
        }

        Unit workerUnit = building.GetWorkerUnit();
        if (workerUnit != null && workerUnit.state == Unit.State.WORKER_PROCESSING)
        {
            connectorDummyEnergyGrp.SetActive(true);

            GameRender.instance.RegisterParticleEffect(productionPrt);
            productionPrt.Play();
        }
    }

    protected override void InstantRefresh()
    {
        base.InstantRefresh();
        // Runs after the base refresh, so the group always ends hidden here whatever the base did.
        connectorDummyEnergyGrp.SetActive(false);
    }

    public override void Reset()
    {
        base.Reset();

        connectorDummyEnergyGrp.SetActive(false);

        // Reset deregisters before stopping, while the processing hooks stop last as well.
        GameRender.instance.DeregisterParticleEffect(productionPrt);
        productionPrt.Stop();
    }

    protected override void OnStartWorkerProcessing()
    {
        base.OnStartWorkerProcessing();

        connectorDummyEnergyGrp.SetActive(true);
        
        GameRender.instance.RegisterParticleEffect(productionPrt);
        productionPrt.Play();
    }
    
    protected override void OnStopWorkerProcessing()
    {
        base.OnStopWorkerProcessing();
        
        connectorDummyEnergyGrp.SetActive(false);

        GameRender.instance.DeregisterParticleEffect(productionPrt);
        productionPrt.Stop();
    }

    public override bool CustomUpdate()
    {
        if (base.CustomUpdate())
        {
            if ((entity.dirtyTypes & EntityDirtyType.ANIMATION) == EntityDirtyType.ANIMATION)
            {
                // Turns around the vertical axis by game speed times the factor on each
                // animation-dirty update.
                connectorDummyEnergyGrp.transform.Rotate(Vector3.up, CoreManager.instance.GetGameSpeed() * energyRotateSpeedFactor);
            }
            return true;
        }
        return false;
    }
}
