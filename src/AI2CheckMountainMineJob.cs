/*
 * Turns mountain resource mines that were handed to it into candidate shaft-mine placements. Each
 * Process call drains the whole queue. For every mine and every value in ReusableData.flippedVals,
 * it computes where a level-1 shaft mine entrance would sit, using the offset, an optional flip,
 * and the reverse of the mine's rotation. It then registers an AI2MountainMinePlacementSpec with
 * the logic data for each entrance tile that exists. ShouldKeep returns false. Queued mines are
 * saved as uids and resolved back into objects after loading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class AI2CheckMountainMineJob : AI2Job
{
    private Queue<MountainNaturalResourceMine> dirtyMountainNaturalResourceMines = new Queue<MountainNaturalResourceMine>();
    private Queue<int> ppDirtyMountainNaturalResourceMineUIds = new Queue<int>();

    public override byte byteTypeId { get { return (byte)Type.CheckMountainMines; } set { } }

    public override void OnPostDeserialise(AI2LogicData logicData)
    {
        base.OnPostDeserialise(logicData);
        // Turns the saved uids back into mine objects once entities can be looked up.
        foreach(var uid in ppDirtyMountainNaturalResourceMineUIds)
            dirtyMountainNaturalResourceMines.Enqueue(Game.instance.GetEntityByUId<MountainNaturalResourceMine>(uid));
    }

    public void AddMine(MountainNaturalResourceMine mine)
    {
        dirtyMountainNaturalResourceMines.Enqueue(mine);
    }

    public override bool ShouldKeep()
    {
        return false;
    }

    public override bool Process(ref AI2JobProcessLog processLog)
    {
        // Every mine uses the level-1 Shaft_Mine entrance offset, whatever its own age.
        var mineInfo = BuildingID.Shaft_Mine.ToInfo();
        var mineAgeInfo = mineInfo.GetAgeCompInfo<BuildingProductionMountainMineDataInfo>(Age.LEVEL_1);
        var entranceOffset = mineAgeInfo.entranceTileOffset;

        while(dirtyMountainNaturalResourceMines.Count > 0)
        {
            var dirty = dirtyMountainNaturalResourceMines.Dequeue();
            var mineRot = dirty.occupierData.rotation;

            // One spec is produced per flip value that yields a valid tile, so the same mine can
            // get several specs.
            foreach(var flipped in ReusableData.flippedVals)
            {
                FloorIntVector2 rotatedOffset = entranceOffset;

                if(flipped)
                    rotatedOffset = FloorIntVector2.Flip(rotatedOffset);

                //only reverse the rotation, because we are calculating the rotated offset based on the position, hence it is the reverse
                rotatedOffset = FloorIntVector2.Rotate(rotatedOffset, FloorIntVector2.Reverse(mineRot));

                var tileLayer = Game.instance.floorData.GetLandLayer(dirty.occupierData.mainBaseLayer.coord + rotatedOffset);
                // An entrance offset that lands off the map gives no layer and produces no spec.
                if(tileLayer != null)
                    logicData.AddBuildingPlacementSpec(new AI2MountainMinePlacementSpec(){mountainMine = dirty, entranceCoord = tileLayer.coord, rotation = mineRot, isFlipped = flipped, naturalResourceTypeId = dirty.naturalResourceTypeId});
            }
        }

        return true;
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.EncodeEntities(dirtyMountainNaturalResourceMines, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        // The queue is restored only as uids here; OnPostDeserialise resolves them.
        offset = DataEncoder.DecodeEntities(out ppDirtyMountainNaturalResourceMineUIds, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
