/*
 * Tree render that applies darkness separately to trunk and foliage material slots, and gives
 * subclasses empty fade and boost hooks. Grown and boost events go to those hooks. Reset turns
 * fading off before the base reset.
 */
using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class TreeRender : FloraRender
{
    public List<MeshRenderer> foliageMeshRenderers;
    public List<MeshRenderer> trunkMeshRenderers;
    public int foliageMatIndex;
    public int trunkMatIndex;

    #region Main
    public override void Reset()
    {
        SetFade(false);

        base.Reset();
    }
    #endregion Main

    #region Environment
    public override bool ApplyDarkness(float factor)
    {
        if (base.ApplyDarkness(factor) == false)
        {
            return false;
        }
        propertyBlock.Clear();

        //[TEST]
        Entity entityToCheck = entity;
        // Only Tree entities set _EnvFactor, from colour2Factor; for any other entity it is left
        // out of the block.
        Tree oak = (entityToCheck as Tree);
        if (oak != null)
        {
            propertyBlock.SetFloat("_EnvFactor", oak.colour2Factor);
        }

        propertyBlock.SetFloat("_LightFactor", factor);

        // Trunks get the light factor and the env factor but no _Color, because the colour is
        // added only afterwards for the foliage slot; moving it earlier would tint trunks too.
        int i = trunkMeshRenderers.Count;
        while (i-- > 0) trunkMeshRenderers[i].SetPropertyBlock(propertyBlock, trunkMatIndex);

        propertyBlock.SetColor("_Color", (entity as Flora).colour);

        i = foliageMeshRenderers.Count;
        while (i-- > 0) foliageMeshRenderers[i].SetPropertyBlock(propertyBlock, foliageMatIndex);

        return true;
    }
    #endregion Environment

    #region Fade
    public virtual void SetFade(bool isOn)
    {
    }
    #endregion Fade

    #region Oak
    /* Boost */
    protected virtual void OnBoostUpdated(bool isBoosted)
    {
    }
    #endregion Oak

    #region Events
    public override bool ProcessEvent(EntityEvent entityEvent)
    {
        if (!base.ProcessEvent(entityEvent))
        {
            switch (entityEvent.type)
            {
                case EntityEvent.Type.FloraGrown: OnEventStateChange(); return true;
                // A targetInt of 1 means boosted; any other value means not boosted.
                case EntityEvent.Type.TreeBoostUpdated: OnBoostUpdated(entityEvent.targetInt == 1); return true;
            }
        }
        else
        {
            // Here an event the base handled reports true, so callers see it as handled.
            return true;
        }

        return false;
    }
    #endregion Events
}
