/*
 * Extends the well render for the desert variant. CustomUpdate samples the "down" clip at the
 * worker's progress and fires sound triggers as progress passes them. RefreshFloor builds the UVs
 * of one 128-pixel floor tile in the custom detail atlas, ordered to match the building's flip and
 * rotation. It writes them into the first corner mesh.
 */
using UnityEngine;

public class DesertWellRender : WellRender
{
    /// <summary>
    /// RefreshFloor writes only element 0.
    /// </summary>
    public MeshFilter[] cornerMeshFilters;

    private const string ANIM_PROCESS = "DesertWell_Down";
    private const string ANIM_IDLE = "Well_Idle";

    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);
    }

    private void RefreshFloor()
    {
        // Fallback coordinates, used when the building's type and age have no entry in the floor
        // coordinate table.
        var emptyCoordRect = ResourceSingleton<GlobalAssetManager>.Instance.emptyCoordRect;
        var atlasWidth = ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasWidth;
        var atlasHeight = ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasHeight;
        float coordX = emptyCoordRect.x;
        float coordY = emptyCoordRect.y;

        // One tile is 128 atlas pixels. For example, a 2048-pixel-wide atlas gives a tile width of
        // 0.0625 in UV space.
        float tileWidth = 128f / ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasWidth;
        float tileHeight = 128f / ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasHeight;

        var isFlipped = building.isFlipped;
        var rotationInt = building.occupierData.rotation.ToRotationInt();

        // The layer at offset (0,1) supplies a tile offset that moves the looked-up rectangle in
        // whole tiles. For example, offset X 2 in a 2048-wide atlas adds 0.125 to U.
        var additionalLayer = building.occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(0, 1));

        Rect buildingFloorCoordRect;
        if (ResourceSingleton<GlobalAssetManager>.Instance.buildingFloorCoordDict.TryGetValue(new BuildingAge(building.typeId, building.age), out buildingFloorCoordRect))
        {
            coordX = buildingFloorCoordRect.x + additionalLayer.terrainTileOffsetX * (128f / atlasWidth);
            coordY = buildingFloorCoordRect.y + additionalLayer.terrainTileOffsetY * (128f / atlasHeight);
        }

        // "Up" corners sit one tile height above the rectangle's origin.
        Vector2 leftUpCoord = new Vector2(coordX, coordY + tileHeight);
        Vector2 rightUpCoord = new Vector2(coordX + tileWidth, coordY + tileHeight);
        Vector2 leftDownCoord = new Vector2(coordX, coordY);
        Vector2 rightDownCoord = new Vector2(coordX + tileWidth, coordY);

        Vector2[] uvs = new Vector2[4];

        // Corner order depends on the flip and on rotation 0 to 3. Unflipped rotation 0 uses
        // left-up, right-up, left-down, right-down. Flipped rotation 0 swaps left and right. Each
        // rotation step rotates that order. Any other rotation value leaves all four UVs at zero.
        if (isFlipped)
        {
            if (rotationInt == 0)
            {
                uvs[0] = rightUpCoord;
                uvs[1] = leftUpCoord;
                uvs[2] = rightDownCoord;
                uvs[3] = leftDownCoord;
            } else if (rotationInt == 3)
            {
                uvs[0] = leftUpCoord;
                uvs[1] = leftDownCoord;
                uvs[2] = rightUpCoord;
                uvs[3] = rightDownCoord;
            }
            else if (rotationInt == 1)
            {
                uvs[0] = rightDownCoord;
                uvs[1] = rightUpCoord;
                uvs[2] = leftDownCoord;
                uvs[3] = leftUpCoord;
            }
            else if (rotationInt == 2)
            {
                uvs[0] = leftDownCoord;
                uvs[1] = rightDownCoord;
                uvs[2] = leftUpCoord;
                uvs[3] = rightUpCoord;
            }
        }
        else {
            if (rotationInt == 0)
            {
                uvs[0] = leftUpCoord;
                uvs[1] = rightUpCoord;
                uvs[2] = leftDownCoord;
                uvs[3] = rightDownCoord;
            } else if (rotationInt == 3)
            {
                uvs[0] = rightUpCoord;
                uvs[1] = rightDownCoord;
                uvs[2] = leftUpCoord;
                uvs[3] = leftDownCoord;
            }
            else if (rotationInt == 1)
            {
                uvs[0] = leftDownCoord;
                uvs[1] = leftUpCoord;
                uvs[2] = rightDownCoord;
                uvs[3] = rightUpCoord;
            }
            else if (rotationInt == 2)
            {
                uvs[0] = rightDownCoord;
                uvs[1] = leftDownCoord;
                uvs[2] = rightUpCoord;
                uvs[3] = leftUpCoord;
            }
        }

        // Written to the third UV channel of the first corner mesh.
        cornerMeshFilters[0].mesh.uv3 = uvs;
    }

    public override bool CustomUpdate()
    {
        if (base.CustomUpdate())
        {
            // Like the base press-style pose, it needs a first worker unit. It also needs an
            // ACTIVE entry in animTriggerDict, or the dictionary lookup throws.
            if ((entity.dirtyTypes & EntityDirtyType.ANIMATION) == EntityDirtyType.ANIMATION)
            {
                float workCurTime = building.workerUnits[0].GetProgress();
                
                var animTriggerGrp = animTriggerDict[Building.State.ACTIVE];

                curAnimState = anim[ANIM_PROCESS];
                if (curAnimState != null)
                {
                    curAnimState.enabled = true;
                    curAnimState.weight = 1f;
                    curAnimState.normalizedTime = workCurTime;
                    anim.Sample();
                    curAnimState.enabled = false;
                }

                // A trigger fires once progress exceeds its percent plus round. With percent 0.5
                // and round 0, it fires on the first frame past halfway. Its sound plays only when
                // one is set, and ProcessTrigger is called either way.
                if (workCurTime > animTriggerGrp.currentCheckTrigger.percent + animTriggerGrp.currentCheckTrigger.round)
                {
                    if (animTriggerGrp.currentCheckTrigger.triggerSFX != null)
                    {
                        DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3AndForget(animTriggerGrp.currentCheckTrigger.triggerSFX, customAudioTfm.position, 1, CoreManager.instance.GetAudioGameSpeed());
                    }

                    animTriggerGrp.ProcessTrigger();
                }
            }
            return true;
        }
        return false;
    }
}
