/*
 * Victory condition met once the player has researched techId. The final entity is the player's
 * headquarters, and the description fills <tech> with the tech's name. techId is serialised before
 * the base fields.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public class ScenarioVictoryResearchedTechInfo : ScenarioVictoryConditionInfo
{
    public TechID techId;

    public override bool HasMet(Player player)
    {
        return player.HasResearchedTech(techId);
    }

    public override Entity GetFinalEntity(Player player)
    {
        // Does not consult HasMet; it always returns the headquarters.
        return player.headquarters;
    }

    public override string GetDescription(bool useEnglishOverride = false, Dictionary<string, string> fallbackCustomEntityNameDict = null)
    {
        return Lexicon.GetDescription(typeId, useEnglishOverride).Replace("<tech>", techId.ToName());
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(techId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out techId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
