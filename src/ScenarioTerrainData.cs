/*
 * Bundles a scenario's terrain into one serialisable block: floor data, lists of flora, water
 * contents, cliffs, natural resources and ice, plus an entity id counter. Serialise writes every
 * part in a fixed order. Deserialise reads the same order but skips or swaps sections based on
 * Game.instance.currentBundleVersion, so data that lacks a section still lines up.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScenarioTerrainData : ISerialisable
{
    /// <summary>
    /// Not created here; it must be assigned before Serialise or Deserialise, since both call into
    /// it directly.
    /// </summary>
    public FloorData floorData;
    public List<Flora> floras = new List<Flora>();
    public List<WaterContent> fishes = new List<WaterContent>();
    public List<Cliff> cliffs = new List<Cliff>();
    public List<NaturalResource> naturalResources = new List<NaturalResource>();
    public List<Ice> ices = new List<Ice>();
    public int currentEntityUId;

    public void OnCreation()
    {
    }

    public void OnPostDeserialise()
    {
    }

    public int Serialise(byte[] buffer, int offset)
    {
        // This sequence is the byte layout, so Deserialise must read the parts in the same order.
        offset = floorData.Serialise(buffer, offset);
        offset = DataEncoder.EncodeExtList<Flora>(floras, buffer, offset);
        offset = DataEncoder.EncodeExtList<WaterContent>(fishes, buffer, offset);
        offset = DataEncoder.EncodeExtList<Cliff>(cliffs, buffer, offset);
        offset = DataEncoder.EncodeExtList<NaturalResource>(naturalResources, buffer, offset);
        offset = DataEncoder.EncodeExtList<Ice>(ices, buffer, offset);
        offset = DataEncoder.Encode(currentEntityUId, buffer, offset);

        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        offset = floorData.Deserialise(buffer, offset);
        // Bundles before 1053, or data flagged by isWeird1164CustomScenarioBug, store floras in a
        // form that needs the dedicated flora decoder.
        if(Game.instance.currentBundleVersion < 1053 || SaveGameManager.isWeird1164CustomScenarioBug)
        {
            offset = DataEncoder.DecodeExtListFlora<Flora>(out floras, buffer, offset);
        }
        else
        {
            offset = DataEncoder.DecodeExtList<Flora>(out floras, buffer, offset);
        }
        // Data before version 129 has no water-content section, so fishes keeps its empty initial
        // list; ices does the same below version 653.
        if (Game.instance.currentBundleVersion >= 129)
        {
            offset = DataEncoder.DecodeExtList<WaterContent>(out fishes, buffer, offset);
        }
        offset = DataEncoder.DecodeExtList<Cliff>(out cliffs, buffer, offset);
        offset = DataEncoder.DecodeExtList<NaturalResource>(out naturalResources, buffer, offset);
        if (Game.instance.currentBundleVersion >= 653)
        {
            offset = DataEncoder.DecodeExtList<Ice>(out ices, buffer, offset);
        }
        offset = DataEncoder.Decode(out currentEntityUId, buffer, offset);

        return offset;
    }
}
