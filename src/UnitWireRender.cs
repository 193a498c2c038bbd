/*
 * Every frame, pushes a mask plane's world position and up direction into the shared materials of
 * all child renderers. Awake collects the materials, and the plane must be supplied by Init or the
 * inspector before Update runs. Because shared materials are written, every renderer using them
 * sees the same mask.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitWireRender : BaseMonoBehaviour {
    private List<Material> myMaterials = new List<Material>();
    public Transform botCreationMaskPlaneTfm;

    void Awake() {
        foreach (Renderer r in GetComponentsInChildren<Renderer>()) {
            myMaterials.Add(r.sharedMaterial);
        }
    }

    public void Init(Transform botCreationMaskPlaneTfm) {
        this.botCreationMaskPlaneTfm = botCreationMaskPlaneTfm;
    }

    void Update() {
        int len = myMaterials.Count;
        for (int i = 0; i < len; ++i) {
            myMaterials[i].SetVector("_V_WIRE_DynamicMaskWorldPos", botCreationMaskPlaneTfm.position);
            myMaterials[i].SetVector("_V_WIRE_DynamicMaskWorldNormal", botCreationMaskPlaneTfm.up);
        }
    }

    [ContextMenu("Force Update")]
    void Test() {
        Update();
    }
}
