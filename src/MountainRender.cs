/*
 * Mountain render that, after the base flora darkness pass, gives the sub-colour renderers a block
 * with the flora colour, the mountain's second colour, its blend factor and the light factor.
 */
using UnityEngine;
using System.Collections.Generic;

public class MountainRender : FloraRender
{
    public List<MeshRenderer> subColourMeshRenderers;

    #region Environment
    public override bool ApplyDarkness(float factor)
    {
        if (base.ApplyDarkness(factor) == false)
        {
            return false;
        }

        // Rebuilt from empty so that subColourMeshRenderers get the extra _ColorEnv and _EnvFactor
        // values as well as colour and light.
        propertyBlock.Clear();
        propertyBlock.SetColor("_Color", (entity as Flora).colour);
        propertyBlock.SetColor("_ColorEnv", (entity as Mountain).colour2);
        propertyBlock.SetFloat("_EnvFactor", (entity as Mountain).colour2Factor);
        propertyBlock.SetFloat("_LightFactor", factor);
        int i = subColourMeshRenderers.Count;
        while (i-- > 0)
            subColourMeshRenderers[i].SetPropertyBlock(propertyBlock);

        return true;
    }
    #endregion Environment
}
