/*
 * Renders a runestone. Its particle emission rises with the controlling player's point progress,
 * and its trails take that player's colour; with no controller, emission drops to zero and the
 * trails turn grey. Control events rebuild the state, and each scored point plays a staggered
 * sound and overlay. CustomUpdate raises emission only once progress passes a threshold step.
 * OnCreation registers the particle system and Reset deregisters it.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class RunestoneRender : FloraRender
{
    /// <summary>
    /// Emission runs from MIN_PART to MAX_PART particles per second, and PART_INC is the progress
    /// gap before the next rate update.
    /// </summary>
    private float MIN_PART = 1f;
    private float MAX_PART = 90f;
    private float PART_INC = 0.1f;

    //Colours
    public ParticleSystem controlPrt;
    public Color basePartCol;
    public Color baseCol;

    [Header("Audio")]
    [SoundGroup]
    public string gainPointSFX;

    //
    private Runestone runestone;
    private float curPartStep;
    ParticleSystem.ColorOverLifetimeModule colorOverLifetimeModule;

    public override void OnCreation(Entity entity)
    {
        // Assigned before base creation so overrides reached during base.OnCreation already see
        // the runestone.
        runestone = entity as Runestone;

        base.OnCreation(entity);

        GameRender.instance.RegisterParticleEffect(controlPrt);

        // The colour module is cached because RefreshControlledStatus writes its gradient when the
        // stone is controlled.
        colorOverLifetimeModule = controlPrt.colorOverLifetime;

        UpdateAll();
    }

    public override void Reset()
    {
        GameRender.instance.DeregisterParticleEffect(controlPrt);

        runestone = null;

        base.Reset();
    }

    #region Update Render
    private void UpdateAll()
    {
        RefreshControlledStatus();

        //PART
        if (runestone.controllingPlayer != null)
        {
            // The rate is 1 + 89 × progress², so progress 0.5 gives 23.25 particles per second and
            // sets the next step to 0.6.
            float progress = runestone.GetPointProgress();

            ParticleSystem.EmissionModule emission = controlPrt.emission;
            emission.rateOverTime = new ParticleSystem.MinMaxCurve(MIN_PART + ((MAX_PART - MIN_PART) * (progress * progress)));

            curPartStep = progress + PART_INC;
        }
        else
        {
            ParticleSystem.EmissionModule emission = controlPrt.emission;
            emission.rateOverTime = 0f;

            // A step of -1 makes the next CustomUpdate rewrite the rate from the current progress.
            curPartStep = -1f;
        }
    }

    public override bool ProcessEvent(EntityEvent entityEvent)
    {
        if (!base.ProcessEvent(entityEvent))
        {
            switch (entityEvent.type)
            {
                case EntityEvent.Type.RunestoneControlled:
                case EntityEvent.Type.RunestoneUncontrolled:
                    {
                        UpdateAll();

                        return true;
                    }
                // Resetting the step lets the next CustomUpdate recompute emission from the new
                // progress. The break then leads to return false even though the event was
                // handled.
                case EntityEvent.Type.VictoryPointScored:
                    {
                        //PART
                        curPartStep = -1f;

                        VictoryPointScoredEvent pointsScoredEvent = entityEvent as VictoryPointScoredEvent;

                        //Audio and overlay, one per point scored
                        float audioSpacing = 1f;
                        // Point i is delayed by i seconds, so scoring 3 points plays sound and
                        // overlay at 0, 1 and 2 seconds.
                        for (int i = 0; i < pointsScoredEvent.amount; i++)
                        {
                            MasterAudio.PlaySound3DAtTransformAndForget(gainPointSFX, inWorldOverlayTfm, 1f, null, i * audioSpacing);
                            GameUI.instance.CreateInWorldPointScoredOverlay(pointsScoredEvent.player, this, i * audioSpacing);
                        }
                        break;
                    }
            }
        }

        return false;
    }

    private void RefreshControlledStatus()
    {
        if (runestone.controllingPlayer != null)
        {
            // The base trail colour is the player colour 20 percent toward black. The top colour
            // is 50 percent toward white, then 30 percent toward basePartCol.
            Color curSubColour = runestone.controllingPlayer.colourId.ToColour1();
            Color baseTrailColour = Color.Lerp(curSubColour, Color.black, 0.2f);
            Color topTrailColour = Color.Lerp(curSubColour, Color.white, 0.5f);

            topTrailColour = Color.Lerp(topTrailColour, basePartCol, 0.3f);

            //TRAIL
            Gradient gradientMin = colorOverLifetimeModule.color.gradientMin;
            Gradient gradientMax = colorOverLifetimeModule.color.gradientMax;

            // Every key of gradientMin gets the top colour and every key of gradientMax gets the
            // base colour; key times and alpha keys stay as they were.
            GradientColorKey[] colKeys = gradientMin.colorKeys;
            for (int i = 0; i < colKeys.Length; i++)
            {
                GradientColorKey modifyColKey = colKeys[i];
                modifyColKey.color = topTrailColour;
                colKeys[i] = modifyColKey;
            }
            gradientMin.SetKeys(colKeys, gradientMin.alphaKeys);

            colKeys = gradientMax.colorKeys;
            for (int i = 0; i < colKeys.Length; i++)
            {
                GradientColorKey modifyColKey = colKeys[i];
                modifyColKey.color = baseTrailColour;
                colKeys[i] = modifyColKey;
            }
            gradientMax.SetKeys(colKeys, gradientMax.alphaKeys);

            // The edited gradients are assigned back to the module so the particle system uses
            // them.
            colorOverLifetimeModule.color = new ParticleSystem.MinMaxGradient(gradientMin, gradientMax);
        }
        else
        {
            //PART
            ParticleSystem.EmissionModule emission = controlPrt.emission;
            // Emission stops, and every colour key in both gradients becomes grey.
            emission.rateOverTime = new ParticleSystem.MinMaxCurve(0f);

            //TRAIL
            ParticleSystem.ColorOverLifetimeModule colourOverLifetime = controlPrt.colorOverLifetime;
            Gradient gradientMin = colourOverLifetime.color.gradientMin;
            Gradient gradientMax = colourOverLifetime.color.gradientMax;

            GradientColorKey[] colorKeys = gradientMin.colorKeys;
            for (int i = 0; i < colorKeys.Length; i++)
            {
                GradientColorKey modifyColKey = colorKeys[i];
                modifyColKey.color = Color.grey;
                colorKeys[i] = modifyColKey;
            }
            gradientMin.colorKeys = colorKeys;

            colorKeys = gradientMax.colorKeys;
            for (int i = 0; i < colorKeys.Length; i++)
            {
                GradientColorKey modifyColKey = colorKeys[i];
                modifyColKey.color = Color.grey;
                colorKeys[i] = modifyColKey;
            }
            gradientMax.colorKeys = colorKeys;
        }
    }
    #endregion Update Render

    #region Environment
    public override bool ApplyDarkness(float factor)
    {
        if (base.ApplyDarkness(factor) == false)
        {
            return false;
        }

        propertyBlock.Clear();
        // The fixed baseCol replaces the flora colour that the base pass set on the same
        // renderers.
        propertyBlock.SetColor("_Color", baseCol);
        propertyBlock.SetFloat("_LightFactor", factor);
        int i = meshRenderers.Count;
        while (i-- > 0)
            meshRenderers[i].SetPropertyBlock(propertyBlock);

        return true;
    }
    #endregion Environment

    #region Loop
    /// <summary>
    /// Does not call the base update, so FloraRender's per-update growth scaling is skipped; it
    /// always returns true.
    /// </summary>
    public override bool CustomUpdate()
    {
        //PART
        float progress = runestone.GetPointProgress();

        // Throttled by the step: with step 0.6, progress 0.55 changes nothing, while 0.61 updates
        // the rate and moves the step to 0.71. A falling progress never updates until the step is
        // reset to -1.
        if (progress > curPartStep)
        {
            ParticleSystem.EmissionModule emission = controlPrt.emission;
            emission.rateOverTime = new ParticleSystem.MinMaxCurve(MIN_PART + ((MAX_PART - MIN_PART) * (progress * progress)));

            curPartStep = progress + PART_INC;
        }

        return true;
    }
    #endregion Loop
}
