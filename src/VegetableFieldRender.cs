/*
 * Draws a planted field as pooled vegetable pieces, four per additional base layer tile, scaled by
 * the field's growth. CreateVegetables rebuilds them on creation and on each planting event. The
 * pieces are kept in three views that stay in step: a flat list, a transform list in the same
 * order, and a per-tile dictionary that harvesting uses to hide one tile. Scale is growth squared
 * on X and Z and growth on Y, so height leads width. Destruction calls pass straight through to
 * every piece.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

public class VegetableFieldRender : StructureRender
{
    /// <summary>
    /// Pieces per tile; offsetDirs has four entries indexed by piece number, so this cannot exceed
    /// four.
    /// </summary>
    private int NUM_EARS_FIELD = 4;

    private List<VegetableFieldVeg> vegetables = new List<VegetableFieldVeg>();
    private Dictionary<FloorIntVector2, List<VegetableFieldVeg>> vegetablesDict = new Dictionary<FloorIntVector2, List<VegetableFieldVeg>>();

    public GameObject carrotPfb;

    private int vegCount;
    private List<Transform> vegTransforms = new List<Transform>();
    [Header("audio")]
    [SoundGroup]
    public string vegFarmerCollectSFX;

    private PlantableField field;

    private float lastGrowth;
    private float offset = 0.2f;

    /// <summary>
    /// Each piece sits in its own quadrant: coordinate plus 0.5 plus sign times offset. For tile
    /// (3,5), piece 0 starts at (3.3, 5.3) before jitter.
    /// </summary>
    private List<FloorIntVector2> offsetDirs = new List<FloorIntVector2>()
    {
        new FloorIntVector2(-1, -1),
        new FloorIntVector2(1, -1),
        new FloorIntVector2(-1, 1),
        new FloorIntVector2(1, 1),
    };

    public override void OnCreation(Entity vegetableField)
    {
        base.OnCreation(vegetableField);

        field = vegetableField as PlantableField;

        CreateVegetables();

        var growth = field.GetGrowth();
        // A growth of 0.5 gives a scale of (0.25, 0.5, 0.25).
        var scale = growth * growth;
        var vegScale = new Vector3(scale, growth, scale);

        var i = vegCount;
        // vegCount matches the transform list after CreateVegetables, including zero when it
        // returned early.
        while(i-- > 0)
        {
            vegTransforms[i].localScale = vegScale;
        }

        lastGrowth = growth;
    }

    public override void Reset()
    {
        ClearAllVeg();

        base.Reset();
    }

    protected override void OnStartDestruction(bool isUnderConstruction, bool isStarting)
    {
        base.OnStartDestruction(isUnderConstruction, isStarting);

        foreach (var veg in vegetables)
        {
            veg.OnStartDestruction(isStarting);
        }
    }

    protected override void OnCompleteDestruction()
    {
        base.OnCompleteDestruction();

        foreach (var veg in vegetables)
        {
            veg.OnCompleteDestruction();
        }
    }

    /// <summary>
    /// Hides every vegetable on the tile by zero scale and deactivation, until the next planting
    /// rebuilds them, and returns the last one's world position for the harvest sound; an unknown
    /// tile gives Vector3.zero.
    /// </summary>
    public Vector3 ClearVegs(FloorIntVector2 coord)
    {
        List<VegetableFieldVeg> vegs = null;
        Vector3 vegPosition = Vector3.zero;

        if (this.vegetablesDict.TryGetValue(coord, out vegs))
        {
            foreach (var veg in vegs)
            {
                var renderer = veg as Component;
                renderer.transform.localScale = Vector3.zero;
                renderer.gameObject.SetActive(false);
                vegPosition = renderer.transform.position;
            }
        }

        return vegPosition;
    }

    private void ClearAllVeg()
    {
        // Pieces return to the pool first, then all three collections and the counter are cleared
        // together.
        var i = vegetables.Count;
        while(i-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(vegetables[i]);
        }

        vegetables.Clear();
        vegTransforms.Clear();
        vegetablesDict.Clear();
        vegCount = 0;
    }

    private void CreateVegetables()
    {
        ClearAllVeg();

        // Returning after the clear leaves a field without occupier data with no pieces.
        if (field.occupierData == null || field.occupierData.mainBaseLayer == null)
        {
            return;
        }

        var layers = field.occupierData.additionalBaseLayers;

        for (int layerIndex = 0; layerIndex < layers.Count; layerIndex++)
        {
            var additionalLayer = layers[layerIndex];

            ReusableData.tempDirectionHash.Clear();

            foreach (var dir in FloorIntVector2.GetDirections())
            {
                var nextLayer = Game.instance.floorData.GetLandLayer(additionalLayer.coord + dir);

                // The local field shadows the member, so this.field is needed for the
                // same-building check.
                PlantableField field;
                if (nextLayer != null && nextLayer.HasOccupier<PlantableField>(out field) &&
                    field.parentBuilding == this.field.parentBuilding)
                {
                    ReusableData.tempDirectionHash.Add(dir);
                }
            }

            var NUM_EARS = NUM_EARS_FIELD;

            var newVegs = new List<VegetableFieldVeg>();
            // Because this is an assignment, a tile listed twice keeps only its last pieces here,
            // while the flat list keeps all of them.
            vegetablesDict[additionalLayer.coord] = newVegs;

            var usePumpkin = ResourceSingleton<ProjectRomeSettings>.Instance.isPumpkinHarvest;
            for (int x = 0; x < NUM_EARS; x++)
            {
                VegetableFieldVeg veg = null;

                // The pumpkin setting overrides the plant type; otherwise index 0 is carrot, 1 is
                // onion and 2 is lettuce.
                if (usePumpkin)
                { 
                    veg = ResourceSingleton<AssetPoolManager>.Instance.Get<VegetableFieldVegPumpkin>();
                }
                else if (field.plantTypeIndex == 0)
                { 
                    veg = ResourceSingleton<AssetPoolManager>.Instance.Get<VegetableFieldVegCarrot>();
                }
                else if (field.plantTypeIndex == 1)
                {
                    veg = ResourceSingleton<AssetPoolManager>.Instance.Get<VegetableFieldVegOnion>();
                }
                else if (field.plantTypeIndex == 2)
                {
                    veg = ResourceSingleton<AssetPoolManager>.Instance.Get<VegetableFieldVegLettuce>();
                }

                veg.Activate(GameRender.instance.floorRender.structures);
                // Pieces start at zero scale and stay invisible until a growth update scales them.
                veg.transform.localScale = Vector3.zero;

                var cachedCoord = additionalLayer.coord;

                // Seeding with uid plus the running vegCount makes each piece's jitter and yaw
                // repeatable per field. Range(-100, 100)/2500 moves a piece at most 0.04 per axis.
                GameRender.instance.xxHash.SetSeed(field.uid + vegCount);
                var randomLoc = new Vector3(
                    cachedCoord.x + (0.5f + offsetDirs[x].x * offset) + GameRender.instance.xxHash.Range(-100, 100)/2500f,
                    0, 
                    cachedCoord.y + (0.5f + offsetDirs[x].y * offset) + GameRender.instance.xxHash.Range(-100, 100)/2500f
                );
                FloorRender.SetLayerHeight(veg.transform, randomLoc, additionalLayer);

                veg.transform.localRotation = Quaternion.Euler(new Vector3(0, GameRender.instance.xxHash.Range(0,360), 0));

                vegetables.Add(veg);
                newVegs.Add(veg);
                vegTransforms.Add(veg.transform);

                vegCount++;
            }
        }
    }

    public override bool ProcessEvent(EntityEvent entityEvent)
    {
        if (!base.ProcessEvent(entityEvent))
        {
            switch (entityEvent.type)
            {
                case EntityEvent.Type.FieldPlant:
                    CreateVegetables();
                    return true;
                case EntityEvent.Type.FieldHarvestTile:
                    // A harvest hides one tile and plays the collect sound at full volume with no
                    // delay, pitched by the audio game speed.
                    var coord = (entityEvent as FieldHarvestTileEvent).coord;
                    var vegPosition = ClearVegs(coord);
                    float gameAudioSpeed = CoreManager.instance.GetAudioGameSpeed();
                    MasterAudio.PlaySound3DAtVector3AndForget(vegFarmerCollectSFX, vegPosition, 1f, gameAudioSpeed, 0f);
                    return true;
                case EntityEvent.Type.StructureDestructionComplete:
                    OnCompleteDestruction();
                    return true;
            }
        }
        return false;
    }

    protected override void OnEventStateChange()
    {
        base.OnEventStateChange();

        GameRender.instance.xxHash.SetSeed(field.uid + Game.instance.gameTick);

        var i = vegetables.Count;
        var growth = field.GetGrowth();
        var scale = growth * growth;
        var vegScale = new Vector3(scale, growth, scale);

        for (int j = 0; j < i; j++)
        {
            var trans = vegTransforms[j];

            // Reseeding per index gives each piece the same factor every time: the growth scale
            // times 0.75 to 1, plus a yaw.
            GameRender.instance.xxHash.SetSeed(field.uid + j);
            trans.localScale = vegScale * GameRender.instance.xxHash.Range(0.75f, 1f);
            trans.localRotation = Quaternion.Euler(new Vector3(0, GameRender.instance.xxHash.Range(0,360), 0));
        }

        lastGrowth = growth;
    }

    public override bool CustomUpdate()
    {
        // Rescaling runs only when the base update returns true, and that result is passed back
        // unchanged.
        var b = base.CustomUpdate();

        if (b)
        {
            // Growth is remapped to 0.2–1, so a growth of 0 shows a scale of (0.04, 0.2, 0.04).
            var growth = field.GetGrowth() * 0.8f + 0.2f;

            // Only a rise of more than 0.002 since the last applied value triggers a rescale, so a
            // falling value is never applied here.
            if (growth - lastGrowth > 0.002f)
            {
                var scale = growth * growth;
                var vegScale = new Vector3(scale, growth, scale);

                var i = vegCount;
                while(i-- > 0)
                {
                    vegTransforms[i].localScale = vegScale;
                }

                lastGrowth = growth;
            }
        }

        return b;
    }
}
