/// <summary>
/// This job checks coastal tiles in the AI's owned territory to
/// determine if they are in the correct sculpted state based on
/// what's around them.
/// Since the AI tends to aggressively sculpt coasts on land it captures,
/// we need to prevent unnecessary extra actions from being performed
/// when the AI sculpts, only to un-sculpt.
/// </summary>
public class AI2CheckSculptingJob : AI2Job
{
    private int currentTileCheckIndex;

    public override byte byteTypeId { get { return (byte)AI2Job.Type.CheckSculpting; } set { } }

    public override void OnPostDeserialise(AI2LogicData logicData)
    {
        base.OnPostDeserialise(logicData);
    }

    public override bool Process(ref AI2JobProcessLog processLog)
    {
        // Each run checks at most 200 tiles and resumes from currentTileCheckIndex on the next
        // run.
        int tileProcessCountLeft = 200;
        // Never decremented, so the only limits on the loop are the tile budget and the tile
        // count.
        int maxResetsPerTick = 10;

        int ccOwnedTileCoordsCount = player.ccOwnedTileCoords.Count;
        // When the index is past the end, for example after owned tiles were lost, it is reset
        // to 0 before the loop.
        if(currentTileCheckIndex >= ccOwnedTileCoordsCount)
        {
            currentTileCheckIndex = 0;
        }
        while(ccOwnedTileCoordsCount > 0 && tileProcessCountLeft-- > 0 && maxResetsPerTick > 0 && currentTileCheckIndex < ccOwnedTileCoordsCount)
        {
            FloorTileLayer layer = Game.instance.floorData.GetLandLayer(player.ccOwnedTileCoords[currentTileCheckIndex]);
            // Only tiles with nothing on them, and neighbours with nothing on them, are compared.
            // Built tiles are skipped.
            if(layer.occupier == null)
            {
                foreach(FloorIntVector2 direction in FloorIntVector2.directions)
                {
                    FloorTileLayer adjLayer = Game.instance.floorData.GetLandLayer(layer.coord + direction);
                    if (adjLayer != null && adjLayer.occupier == null)
                    {
                        if(direction.x == 0 && direction.y == 1)
                        {
                            //top neighbour
                            //sculpt heights between upper1 and upper2 should both match the neighbour's lower height values
                            if(layer.upperHeightData[0] == adjLayer.upperHeightData[2] && layer.upperHeightData[1] == adjLayer.upperHeightData[3])
                            {
                                // A matching edge means this side is fine, so checking moves on to
                                // the next direction.
                                continue;
                            }

                            Game.instance.RecordUserCommand(new DoSculptSideResetUserCommand(layer, 0), player);
                            // At most one side reset is issued per tile per pass. Any other
                            // mismatched sides are handled when the cycle reaches this tile again.
                            break;
                        }
                        else if (direction.x == 0 && direction.y == -1)
                        {
                            //bottom neighbour
                            //sculpt heights between lower3 and lower4 should both match the neighbour's upper height values
                            if (layer.upperHeightData[2] == adjLayer.upperHeightData[0] && layer.upperHeightData[3] == adjLayer.upperHeightData[1])
                            {
                                continue;
                            }

                            Game.instance.RecordUserCommand(new DoSculptSideResetUserCommand(layer, 3), player);
                            break;
                        }
                        else if (direction.x == -1 && direction.y == 0)
                        {
                            //left neighbour
                            //sculpt heights between lower1 and lower3 should both match the neighbour's upper height values
                            if (layer.upperHeightData[0] == adjLayer.upperHeightData[1] && layer.upperHeightData[2] == adjLayer.upperHeightData[3])
                            {
                                continue;
                            }

                            Game.instance.RecordUserCommand(new DoSculptSideResetUserCommand(layer, 2), player);
                            break;
                        }
                        else if (direction.x == 1 && direction.y == 0)
                        {
                            //right neighbour
                            //sculpt heights between lower2 and lower4 should both match the neighbour's upper height values
                            if (layer.upperHeightData[1] == adjLayer.upperHeightData[0] && layer.upperHeightData[3] == adjLayer.upperHeightData[2])
                            {
                                continue;
                            }

                            Game.instance.RecordUserCommand(new DoSculptSideResetUserCommand(layer, 1), player);
                            break;
                        }
                    }
                }
            }

            // Wraps to 0 after the last tile, so the scan keeps cycling through the owned
            // territory over successive runs.
            currentTileCheckIndex++;
            if(currentTileCheckIndex >= ccOwnedTileCoordsCount)
            {
                currentTileCheckIndex = 0;
                break;
            }
        }

        return true;
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(currentTileCheckIndex, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out currentTileCheckIndex, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
