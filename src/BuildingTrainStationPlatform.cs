/*
 * Groups the platform layer structures that make up one station platform. Serialise writes them as
 * entity references. Deserialise only reads their uids into pdPlatformUIds, and OnPostDeserialise
 * later resolves them and appends the results, so it must run after those entities exist.
 * GetTracks collects the first adjacent track of each layer and skips layers with none, appending
 * to the caller's list.
 */
using System.Collections.Generic;

public class BuildingTrainStationPlatform : ISerialisable
{
    public List<TrainPlatformLayer> platformStructures = new List<TrainPlatformLayer>();

    public void GetTracks(List<Track> trackList)
    {
        int structureCount = platformStructures.Count;

        List<Track> tempList = ReusableData.GetTrackList();

        for (int i = 0; i < structureCount; i++)
        {
            tempList.Clear();
            platformStructures[i].GetAdjacentTracks(tempList, true);

            if (tempList.Count > 0)
                trackList.Add(tempList[0]);
        }

        ReusableData.Release(tempList);
    }


    public void OnPostDeserialise()
    {
        if (pdPlatformUIds != null)
        {
            // Adds whatever the lookup returns for each uid onto any structures already in the
            // list.
            foreach (int u in pdPlatformUIds)
                platformStructures.Add(Game.instance.GetEntityByUId<TrainPlatformLayer>(u));
        }
    }


    private int[] pdPlatformUIds;

    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.EncodeEntities<TrainPlatformLayer>(platformStructures, buffer, offset);

        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.DecodeEntities(out pdPlatformUIds, buffer, offset);

        return offset;
    }
}
