/*
 * After the base tree fade, swaps every pine renderer between the global pine fade material and
 * the pine normal material, depending on isOn.
 */
using UnityEngine;
using System.Collections.Generic;

public class CypressTreeRender : TreeRender
{
    public List<MeshRenderer> pineMeshRenderers;

    public override void SetFade(bool isOn)
    {
        base.SetFade(isOn);

        int i = pineMeshRenderers.Count;
        while (i-- > 0)
            pineMeshRenderers[i].material = isOn ? ResourceSingleton<GlobalAssetManager>.Instance.pineFadeMat : ResourceSingleton<GlobalAssetManager>.Instance.pineNormalMat;
    }
}
