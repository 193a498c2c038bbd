/*
 * Places and turns the bot generator's model from its building data, tints its meshes with the
 * owner's colours, and poses the bot creation animation on request. Init works out position and
 * facing from the info and the building's flip. OnChangeColour writes two colours through the
 * shared property block. The generation callbacks play a sound, sample the process clip by
 * progress, or reset to the idle clip.
 */
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

public class BotGeneratorRender : BaseMonoBehaviour
{
    public Animation botCreationAnim;
    public AnimationClip botCreationIdleClp;
    public AnimationClip botCreationProcessClp;
    [SoundGroup]
    public string botCreationSFX;
    public List<UnitMeshRendererMaterialRef> primaryMeshRendererRefs;
    public List<UnitMeshRendererMaterialRef> secondaryMeshRendererRefs;

    /// <summary>
    /// Flip handling matches the trade terminal ship, with one addition: the info's heightOffset is
    /// added to the vertical part of the floor offset before it is applied.
    /// </summary>
    public void Init(Building building, BuildingBotCreationData botCreationData)
    {
        BuildingBotCreationDataInfo info = botCreationData.GetInfo<BuildingBotCreationDataInfo>();
        var floorCoord = info.floorCoord;
        var floorCoordOffset = info.floorCoordOffset;
        if (building.isFlipped)
        {
            floorCoord.Flip();
        }
        if (building.isFlipped)
        {
            floorCoordOffset.Flip();
        }
        var additionalLayer = building.occupierData.GetAdditionalLayerByOffset(floorCoord);
        GameRender.instance.floorRender.SetGroundLocationDirect(transform, additionalLayer);
        var floorOffsetVector3 = floorCoordOffset.ToFloorVector3().ToVector3();
        floorOffsetVector3.y += info.heightOffset;
        transform.localPosition += floorOffsetVector3;

        FloorIntVector2 rotation = info.floorRotation;
        if (building.isFlipped)
        {
            if (rotation == FloorIntVector2.EAST)
            {
                rotation = FloorIntVector2.WEST;
            }
            else if (rotation == FloorIntVector2.WEST)
            {
                rotation = FloorIntVector2.EAST;
            }
        }
        transform.localRotation = Quaternion.Euler(new Vector3(0, rotation.ConvertToDegrees(), 0));
    }

    /// <summary>
    /// The primary renderers are given the block while it holds the first colour. The same block is
    /// then set to the second colour for the secondary renderers. The material index limits each
    /// call to one material slot of the renderer.
    /// </summary>
    public void OnChangeColour(PlayerColourId playerColourId)
    {
        Color primaryColour = playerColourId.ToColour1();
        Color secondaryColour = playerColourId.ToColour2();

        // Cleared first so that no property left by another user of the shared block is applied.
        EntityRender.propertyBlock.Clear();
        EntityRender.propertyBlock.SetColor("_Color", primaryColour);
        foreach (var r in primaryMeshRendererRefs)
        {
            r.meshRenderer.SetPropertyBlock(EntityRender.propertyBlock, r.materialIndex);
        }
        EntityRender.propertyBlock.SetColor("_Color", secondaryColour);
        foreach (var r in secondaryMeshRendererRefs)
        {
            r.meshRenderer.SetPropertyBlock(EntityRender.propertyBlock, r.materialIndex);
        }
    }

    public void OnBotGenerationStarted()
    {
        // Fire-and-forget 3D sound at the current position, passing the game speed as the last
        // argument.
        MasterAudio.PlaySound3DAtVector3AndForget(botCreationSFX, transform.position, 1, CoreManager.instance.GetGameSpeed());
    }

    public void OnBotGenerationCompleted()
    {
        // On completion the model is posed at the first frame of the idle clip. The state is
        // looked up by the clip's name, so nothing happens if the Animation lacks it.
        AnimationState curAnimState = botCreationAnim[botCreationIdleClp.name];
        if (curAnimState != null)
        {
            curAnimState.enabled = true;
            curAnimState.weight = 1f;
            curAnimState.normalizedTime = 0;
            botCreationAnim.Sample();
            curAnimState.enabled = false;
        }
    }

    /// <summary>
    /// deployProgress is used directly as normalised time, so 0.5 shows the process clip halfway
    /// through.
    /// </summary>
    public void OnUpdateBotGenerationProgress(float deployProgress)
    {
        AnimationState curAnimState = botCreationAnim[botCreationProcessClp.name];
        if (curAnimState != null)
        {
            curAnimState.enabled = true;
            curAnimState.weight = 1f;
            curAnimState.normalizedTime = deployProgress;
            botCreationAnim.Sample();
            curAnimState.enabled = false;
        }
    }
}
