/*
 * Colours a unit's power pack in the owner's primary colour and swaps one energy material slot to
 * show fuel level: full above 100%, empty below 20%, low otherwise. Init stores the owner and fuel
 * data, then applies both at once. CustomUpdate re-reads the percentage and rewrites materials
 * only when the band changes. Reset drops both references, so UpdateColour and CustomUpdate then
 * return early.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitPowerPackHolder : BaseMonoBehaviour {
    public List<PowerPackSkinnedMeshRendererMaterialRef> skinnedMeshRendererRefs = new List<PowerPackSkinnedMeshRendererMaterialRef>();
    public List<PowerPackMeshRendererMaterialRef> meshRendererRefs = new List<PowerPackMeshRendererMaterialRef>();

    /// <summary>
    /// Starts at _NONE so the first CustomUpdate with fuel data always applies a material.
    /// </summary>
    private Bounds currentBounds = Bounds._NONE;

    private BuildingFuelConsumptionData fuelConsumptionData;
    private Player owner;

    public void Init(Player owner, BuildingFuelConsumptionData fuelConsumptionData) {
        this.owner = owner;
        this.fuelConsumptionData = fuelConsumptionData;
        UpdateColour();
        CustomUpdate();
    }

    public void Reset() {
        owner = null;
        fuelConsumptionData = null;
    }

    public void UpdateColour() {
        if (owner == null) {
            return;
        }
        
        // The property block is a shared static, so it is cleared to keep values from other
        // renders out.
        EntityRender.propertyBlock.Clear();
        
        Color colour = Color.white;
        ResourceSingleton<GlobalAssetManager>.Instance.playerColourPrimaryColDict.TryGetValue(owner.colourId, out colour);
        EntityRender.propertyBlock.SetColor("_Color", colour);

        foreach (PowerPackSkinnedMeshRendererMaterialRef skinnedMeshRendererRef in skinnedMeshRendererRefs) {
            // Only the material at colourMatIndex on each renderer receives the tint.
            skinnedMeshRendererRef.skinnedMeshRenderer.SetPropertyBlock(EntityRender.propertyBlock, skinnedMeshRendererRef.colourMatIndex);
        }
        foreach (PowerPackMeshRendererMaterialRef meshRendererRef in meshRendererRefs) {
            meshRendererRef.meshRenderer.SetPropertyBlock(EntityRender.propertyBlock, meshRendererRef.colourMatIndex);
        }
    }
    
    public void CustomUpdate() {
        Bounds newBounds = currentBounds;
        if (fuelConsumptionData == null) {
            return;
        }
        float pc = fuelConsumptionData.GetCurrentPercentage();
        // Examples: 1.2 gives FULL; exactly 1.0 and 0.5 give LOW; 0.1 gives EMPTY.
        if (pc > 1f) {
            newBounds = Bounds.FULL;
        } else if (pc < 0.2f) {
            newBounds = Bounds.EMPTY;
        } else {
            newBounds = Bounds.LOW;
        }
        
        Material Mat = null;
        // An unchanged band skips the material writes entirely.
        if (newBounds != currentBounds) {
            switch (newBounds) {
                case Bounds.FULL:
                    Mat = ResourceSingleton<GlobalAssetManager>.Instance.powerPackFullMat;
                    break;
                case Bounds.LOW:
                    Mat = ResourceSingleton<GlobalAssetManager>.Instance.powerPackLowMat;
                    break;
                case Bounds.EMPTY:
                    Mat = ResourceSingleton<GlobalAssetManager>.Instance.powerPackEmptyMat;
                    break;
            }
            currentBounds = newBounds;

            foreach (PowerPackSkinnedMeshRendererMaterialRef skinnedMeshRendererRef in skinnedMeshRendererRefs) {

                // Editing the returned array alone changes nothing, so it is assigned back after
                // one slot is replaced.
                Material[] mats = skinnedMeshRendererRef.skinnedMeshRenderer.materials;
                mats[skinnedMeshRendererRef.energyMatIndex] = Mat;
                skinnedMeshRendererRef.skinnedMeshRenderer.materials = mats;
            }
            foreach (PowerPackMeshRendererMaterialRef meshRendererRef in meshRendererRefs) {
                Material[] mats = meshRendererRef.meshRenderer.materials;
                mats[meshRendererRef.energyMatIndex] = Mat;
                meshRendererRef.meshRenderer.materials = mats;
            }
        }
    }

    private enum Bounds {
        FULL, LOW, EMPTY, _NONE = 255
    }
}
