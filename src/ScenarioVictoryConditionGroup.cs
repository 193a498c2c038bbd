/*
 * Holds a list of victory condition infos and writes or reads it with DataEncoder's ExtList
 * methods, returning the offset past the list.
 */
using System.Collections.Generic;
public class ScenarioVictoryConditionGroup : ISerialisable
{
    public List<ScenarioVictoryConditionInfo> victoryConditionInfos = new List<ScenarioVictoryConditionInfo>();

    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.EncodeExtList<ScenarioVictoryConditionInfo>(victoryConditionInfos, buffer, offset);
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.DecodeExtList<ScenarioVictoryConditionInfo>(out victoryConditionInfos, buffer, offset);
        return offset;
    }
}
