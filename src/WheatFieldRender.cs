/*
 * Draws a planted wheat field as pooled ears, a three by three grid per additional base layer tile
 * with small seeded jitter, scaled by the field's growth. Ears are tracked in a flat list, a
 * transform list in the same order, and a per-tile dictionary that harvesting uses to hide one
 * tile. When a tile's only two same-building neighbours form a corner pair, one grid corner is
 * left empty. Growth scale is growth squared on X and Z and growth on Y.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

public class WheatFieldRender : StructureRender
{
    public GameObject wheatEarPfb;

    /// <summary>
    /// Ears per row and column, so a tile gets 9 ears, or 8 when a corner is dropped.
    /// </summary>
    private int NUM_EARS_FIELD = 3;

    private List<WheatFieldEar> wheatEars = new List<WheatFieldEar>();
    private Dictionary<FloorIntVector2, List<WheatFieldEar>> wheatEarsDict = new Dictionary<FloorIntVector2, List<WheatFieldEar>>();

    private int wheatEarCount;

    private List<Transform> wheatEarTransforms = new List<Transform>();

    private float lastGrowth;
    private PlantableField field;

    [Header("audio")]
    [SoundGroup]
    public string wheatFarmerCollectSFX;

    public override void OnCreation(Entity wheatField)
    {
        base.OnCreation(wheatField);
        field = wheatField as PlantableField;
        CreateEars();
    }

    /// <summary>
    /// Ears return to the pool and all three collections are cleared before the base reset;
    /// wheatEarCount is zeroed at the next CreateEars instead.
    /// </summary>
    public override void Reset()
    {
        var i = wheatEars.Count;
        while(i-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(wheatEars[i]);
        }

        wheatEars.Clear();
        wheatEarTransforms.Clear();
        wheatEarsDict.Clear();

        base.Reset();
    }

    protected override void OnStartDestruction(bool isUnderConstruction, bool isStarting)
    {
        base.OnStartDestruction(isUnderConstruction, isStarting);

        foreach (var wheatEar in wheatEars)
        {
            wheatEar.OnStartDestruction(isStarting);
        }
    }

    protected override void OnCompleteDestruction()
    {
        base.OnCompleteDestruction();

        foreach (var wheatEar in wheatEars)
        {
            wheatEar.OnCompleteDestruction();
        }
    }

    /// <summary>
    /// Zeroes the scale of every ear on the tile and returns the last one, for placing the harvest
    /// sound, or null for an unknown tile. The ears stay active, so the next all-ear rescale in
    /// CustomUpdate or OnEventStateChange shows them again.
    /// </summary>
    public WheatFieldEar ClearEars(FloorIntVector2 coord)
    {
        List<WheatFieldEar> ears = null;
        WheatFieldEar farmer = null;

        if (this.wheatEarsDict.TryGetValue(coord, out ears))
        {
            foreach (var ear in ears)
            {
                ear.transform.localScale = Vector3.zero;
                farmer = ear;
            }
        }

        return farmer;
    }

    private void CreateEars()
    {
        // CreateEars runs only from OnCreation and does not return existing ears first.
        if (field.occupierData == null || field.occupierData.mainBaseLayer == null)
        {
            return;
        }

        wheatEarCount = 0;
        var layers = field.occupierData.additionalBaseLayers;

        for (int layerIndex = 0; layerIndex < layers.Count; layerIndex++)
        {
            var additionalLayer = layers[layerIndex];

            ReusableData.tempDirectionHash.Clear();

            foreach (var dir in FloorIntVector2.GetDirections())
            {
                var nextLayer = Game.instance.floorData.GetLandLayer(additionalLayer.coord + dir);

                PlantableField field;
                // The local field shadows the member, so this.field is needed for the
                // same-building check.
                if (nextLayer != null && nextLayer.HasOccupier<PlantableField>(out field) &&
                    field.parentBuilding == this.field.parentBuilding)
                {
                    ReusableData.tempDirectionHash.Add(dir);
                }
            }

            var NUM_EARS = NUM_EARS_FIELD;
            // The mode records which corner pair of neighbours exists: 1 is north+east, 2
            // north+west, 3 south+east and 4 south+west. A value of -1 covers any other count, or
            // an opposite pair such as north+south.
            var twoAdjNeighbourMode = -1;

            if (ReusableData.tempDirectionHash.Count == 2)
            {
                if (ReusableData.tempDirectionHash.Contains(FloorIntVector2.NORTH) &&
                    ReusableData.tempDirectionHash.Contains(FloorIntVector2.EAST))
                {
                    twoAdjNeighbourMode = 1;
                }
                else if (ReusableData.tempDirectionHash.Contains(FloorIntVector2.NORTH) &&
                         ReusableData.tempDirectionHash.Contains(FloorIntVector2.WEST))
                {
                    twoAdjNeighbourMode = 2;
                }
                else if (ReusableData.tempDirectionHash.Contains(FloorIntVector2.SOUTH) &&
                         ReusableData.tempDirectionHash.Contains(FloorIntVector2.EAST))
                {
                    twoAdjNeighbourMode = 3;
                }
                else if (ReusableData.tempDirectionHash.Contains(FloorIntVector2.SOUTH) &&
                         ReusableData.tempDirectionHash.Contains(FloorIntVector2.WEST))
                {
                    twoAdjNeighbourMode = 4;
                }
            }

            var newEars = new List<WheatFieldEar>();
            wheatEarsDict[additionalLayer.coord] = newEars;

            for (int x = 0; x < NUM_EARS; x++)
            {
                for (int y = 0; y < NUM_EARS; y++)
                {
                    // Each mode skips one grid corner: mode 1 skips (0,0), 2 skips (last,0), 3
                    // skips (0,last) and 4 skips (last,last), leaving 8 ears on that tile.
                    if (twoAdjNeighbourMode == 1)
                    {
                        if (x == 0 && y == 0)
                        {
                            continue;
                        }
                    }
                    else if (twoAdjNeighbourMode == 2)
                    {
                        if (x == NUM_EARS - 1 && y == 0)
                        {
                            continue;
                        }
                    }
                    else if (twoAdjNeighbourMode == 3)
                    {
                        if (x == 0 && y == NUM_EARS - 1)
                        {
                            continue;
                        }
                    }
                    else if (twoAdjNeighbourMode == 4)
                    {
                        if (x == NUM_EARS - 1 && y == NUM_EARS - 1)
                        {
                            continue;
                        }
                    }

                    var ear = ResourceSingleton<AssetPoolManager>.Instance.Get<WheatFieldEar>();
                    ear.Activate(GameRender.instance.floorRender.structures);
                    ear.transform.localScale = Vector3.zero;

                    var cachedCoord = additionalLayer.coord;

                    // Seeding with uid plus the running ear count keeps each ear's jitter and yaw
                    // repeatable per field.
                    GameRender.instance.xxHash.SetSeed(field.uid + wheatEarCount);
                    // Cell centres sit at x/3 + 1/6 across the tile, which gives 0.167, 0.5 and
                    // 0.833, and then jitter of up to 0.04 either way is added.
                    var randomLoc = new Vector3(
                        cachedCoord.x + x*(1f/NUM_EARS) + (1f/(NUM_EARS*2)) + GameRender.instance.xxHash.Range(-100, 100)/2500f,
                        0,
                        cachedCoord.y + y*(1f/NUM_EARS) + (1f/(NUM_EARS*2)) + GameRender.instance.xxHash.Range(-100, 100)/2500f
                    );
                    FloorRender.SetLayerHeight(ear.transform, randomLoc, additionalLayer);

                    // Each ear is lowered 0.1 in its own space before its random yaw is set.
                    ear.transform.Translate(Vector3.down*0.1f);
                    ear.transform.localRotation = Quaternion.Euler(new Vector3(0, GameRender.instance.xxHash.Range(0,360), 0));

                    wheatEars.Add(ear);
                    newEars.Add(ear);
                    wheatEarTransforms.Add(ear.transform);

                    wheatEarCount++;
                }
            }
        }
    }

    public override bool ProcessEvent(EntityEvent entityEvent)
    {
        if (!base.ProcessEvent(entityEvent))
        {
            switch (entityEvent.type)
            {
                case EntityEvent.Type.StructureDestructionComplete:
                    OnCompleteDestruction();
                    return true;
                case EntityEvent.Type.FieldHarvestTile:
                    // Full volume, no delay, with pitch taken from the audio game speed.
                    var farmer = ClearEars((entityEvent as FieldHarvestTileEvent).coord);
                    float gameAudioSpeed = CoreManager.instance.GetAudioGameSpeed();
                    MasterAudio.PlaySound3DAtVector3AndForget(wheatFarmerCollectSFX, farmer.transform.position, 1f, gameAudioSpeed, 0f);
                    return true;
            }
        }
        return false;
    }

    protected override void OnEventStateChange()
    {
        base.OnEventStateChange();

        GameRender.instance.xxHash.SetSeed(field.uid + Game.instance.gameTick);

        var i = wheatEars.Count;
        var growth = field.GetGrowth();
        var scale = growth * growth;
        var vegScale = new Vector3(scale, growth, scale);

        for (int j = 0; j < i; j++)
        {
            var trans = wheatEarTransforms[j];

            // Reseeded per index so each ear's yaw is repeatable; unlike the vegetable field, the
            // scale gets no random factor.
            GameRender.instance.xxHash.SetSeed(field.uid + j);
            trans.localScale = vegScale;
            trans.localRotation = Quaternion.Euler(new Vector3(0, GameRender.instance.xxHash.Range(0,360), 0));
        }

        lastGrowth = growth;
    }

    public override bool CustomUpdate()
    {
        var b = base.CustomUpdate();

        if (b)
        {
            // Growth is remapped to 0.2–1: a growth of 0.5 gives 0.6 and a scale of (0.36, 0.6,
            // 0.36).
            var growth = field.GetGrowth() * 0.8f + 0.2f;

            // Only a rise of more than 0.002 since the last stored value rescales every ear.
            if (growth - lastGrowth > 0.002f)
            {
                var scale = growth * growth;
                var vegScale = new Vector3(scale, growth, scale);

                var i = wheatEarTransforms.Count;
                while(i-- > 0)
                {
                    wheatEarTransforms[i].localScale = vegScale;
                }

                lastGrowth = growth;
            }
        }

        return b;
    }
}
