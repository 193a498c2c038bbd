/*
 * Builds a new list of flag definitions on each call. It holds a single STANDARD flag with one
 * storage component, which has one offset at tile (0, 0) with height 1 and slotOffset 0.18. By
 * GetTotalStorageCapacity that gives 1 × 4 = 4.
 */
using System.Collections.Generic;

public class Flags 
{
    public static List<FlagInfo> Get()
    {
        var info = new List<FlagInfo>();

        info.Add(new FlagInfo
        {
            typeId =  FlagID.STANDARD,

            componentInfos = new List<EntityDataComponentInfo>
            {
                new EntityStorageDataInfo
                {
                    storageOffsets = new List<StorageOffset>
                    {
                        new StorageOffset
                        {
                            coord = new FloorIntVector2(0, 0),
                            height = 1,
                            slotOffset = 0.18f, 
                        }
                    }
                }
            }
        }); 

        return info; 
    }
}
