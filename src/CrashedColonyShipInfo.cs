/*
 * At Unity runtime start-up, adds one fixed FloraInfo definition for the crashed colony ship to
 * the shared Floras.floras list. The entry is scale 1 only, cannot rotate a full 360 degrees, is a
 * hard occupier, and has a twelve-tile footprint. The class derives from FloraInfo, but only its
 * static initializer does any work; no instance of it is made here.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class CrashedColonyShipInfo : FloraInfo
{
    /// <summary>
    /// Unity calls this once at load time, so the entry exists only after that; code reading
    /// Floras.floras earlier will not find it.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void OnInit()
    {
        // Adds to the shared list in place, so every holder of Floras.floras sees the new entry.
        var list = Floras.floras; 
        
        list.Add(new FloraInfo
        {
            typeId = FloraID.Crashed_Colony_Ship,
            category = Flora.Category.Special,
            minScale = 1,
            maxScale = 1,
            can360Rotate = false,
            occupierType = FloorTileLayer.OccupierType.HARD,
            baseOffsets = new List<BuildingBaseOffset>
            {
                new BuildingBaseOffset
                {
                    // The twelve offsets are rows y = -1, 0, 1 and 2, each with x = -1, 0 and 1.
                    // That makes a block 3 wide and 4 deep around (0, 0), reaching one row further
                    // on +y than on -y.
                    coord = new FloorIntVector2(-1, -1)
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, -1)
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(1, -1)
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-1, 0)
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, 0)
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(1, 0)
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-1, 1)
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, 1)
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(1, 1)
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-1, 2)
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, 2)
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(1, 2)
                }
            }
        }); 
    }
}
