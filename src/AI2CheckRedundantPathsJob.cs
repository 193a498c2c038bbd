/*
 * Sweeps the player's ccOwnedTileCoords a slice per call and records destroy commands for
 * leftovers. These are path tiles not connected to a building, border or harvestable, and
 * buildings or structures whose destruction is complete and that CanRemove allows. The index is
 * saved, so the sweep resumes where it stopped across calls and saves. Each call checks at most
 * 250 tiles and at most 10 path tiles. It stops early at the end of the list after wrapping back
 * to 0.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class AI2CheckRedundantPathsJob : AI2Job
{
    private int currentTileCheckIndex = 0;

    public override byte byteTypeId { get { return (byte)Type.CheckRedundantPaths; } set { } }

    public override void OnPostDeserialise(AI2LogicData logicData)
    {
        base.OnPostDeserialise(logicData);
    }

    public override bool Process(ref AI2JobProcessLog processLog)
    {
        var maxCount = 250;
        var removeRemainingQuota = 10;
        var tileCount = player.ccOwnedTileCoords.Count;
        // The list may have shrunk since the last call, so a stale index restarts the sweep.
        if(currentTileCheckIndex >= tileCount)
            currentTileCheckIndex = 0;
        while(tileCount > 0 && maxCount-- > 0 && removeRemainingQuota > 0 && currentTileCheckIndex < tileCount)
        {
            var tileLayer = Game.instance.floorData.GetLandLayer(player.ccOwnedTileCoords[currentTileCheckIndex]);
            // Tiles no longer owned by the player are passed over but still advance the index.
            if(tileLayer.parentTile.owner == player)
            {
                if(tileLayer.landRouteTypeId.IsPath() && tileLayer.parentTile.owner == player){
                    if(!FloorTileLayerPathfinder.IsPathTileConnectedToBuildingOrBorderOrHarvestable(player, tileLayer))
                    {
                        var cmd = new DestroyPathTileUserCommand(tileLayer);
                        Game.instance.RecordUserCommand(cmd, player);
                    }
                    // The quota counts every path tile checked, connected or not. A call therefore
                    // ends after 10 path tiles even if none were removed.
                    removeRemainingQuota--;
                }

                Building building;
                if(tileLayer.HasOccupier<Building>(out building))
                {
                    ValidityResultType validityResultTypeId;
                    if(building.state == Building.State.DESTRUCTION_COMPLETE && building.CanRemove(out validityResultTypeId))
                    {
                        var cmd = new DestroyBuildingUserCommand(building);
                        Game.instance.RecordUserCommand(cmd, player);
                    }
                }
                else
                {
                    Structure structure;
                    ValidityResultType validityResultTypeId;
                    if(tileLayer.HasOccupier<Structure>(out structure) && structure.CanRemove(out validityResultTypeId) && structure.state == Structure.State.DESTRUCTION_COMPLETE)
                    {
                        var cmd = new DestroyStructureUserCommand(structure);
                        Game.instance.RecordUserCommand(cmd, player);
                    }
                }
            }

            currentTileCheckIndex++;
            // Reaching the end resets to 0 and ends the call, so one call never wraps into a
            // second pass.
            if(currentTileCheckIndex >= tileCount)
            {
                currentTileCheckIndex = 0;
                break;
            }
        }

        return true;
    }
    
    public override int Serialise(byte[] buffer, int offset)
    {
        // Only the sweep position is persisted, and Deserialise reads it back first.
        offset = DataEncoder.Encode(currentTileCheckIndex, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out currentTileCheckIndex, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
