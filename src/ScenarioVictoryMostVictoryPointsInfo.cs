/*
 * Victory condition tagged Most_Victory_Points with no fields of its own. It copies only the time
 * limit on Clone, takes its text straight from the lexicon and serialises just the base fields.
 * HasMet is not overridden, so both base checks return false here.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScenarioVictoryMostVictoryPointsInfo : ScenarioVictoryConditionInfo
{
    public ScenarioVictoryMostVictoryPointsInfo()
    {
        typeId = ScenarioVictoryID.Most_Victory_Points;
    }

    public override ScenarioVictoryConditionInfo Clone()
    {
        var clone = new ScenarioVictoryMostVictoryPointsInfo()
        {
            timeLimitTicks = timeLimitTicks,
        };
        return clone;
    }

    public override string GetDescription(bool useEnglishOverride = false, Dictionary<string, string> fallbackCustomEntityNameDict = null)
    {
        return Lexicon.GetDescription(typeId, useEnglishOverride);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        return base.Deserialise(buffer, offset);
    }
}
