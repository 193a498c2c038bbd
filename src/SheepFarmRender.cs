/*
 * Plays and registers the wool particle effect while a worker processes, and stops and deregisters
 * it when processing stops.
 */
using UnityEngine;

public class SheepFarmRender : BuildingRender
{
    [Header("Sheep Farm")]
    public ParticleSystem woolPrt;

    protected override void OnStartWorkerProcessing()
    {
        base.OnStartWorkerProcessing();

        woolPrt.Play();
        GameRender.instance.RegisterParticleEffect(woolPrt);
    }

    protected override void OnStopWorkerProcessing()
    {
        base.OnStopWorkerProcessing();

        woolPrt.Stop();
        GameRender.instance.DeregisterParticleEffect(woolPrt);
    }
}
