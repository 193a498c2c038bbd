/*
 * After the base tree fade, sets every gum renderer to the global pine fade material or the pine
 * normal material, depending on isOn.
 */
using UnityEngine;
using System.Collections.Generic;

public class GumTreeRender : TreeRender
{
    public List<MeshRenderer> gumMeshRenderers;

    public override void SetFade(bool isOn)
    {
        base.SetFade(isOn);

        int i = gumMeshRenderers.Count;
        while (i-- > 0)
            gumMeshRenderers[i].material = isOn ? ResourceSingleton<GlobalAssetManager>.Instance.pineFadeMat : ResourceSingleton<GlobalAssetManager>.Instance.pineNormalMat;
    }
}
