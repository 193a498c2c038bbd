/*
 * Victory condition met when a player, or a whole team, has at least amount floras of one type
 * (Large_Snowbot by default) counted in floraAvailableCountDict. It also finds a matching flora on
 * the player's cc-owned tiles to show as the final entity. It builds a localised description with
 * singular or plural naming and serialises its two fields ahead of the base class fields.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class ScenarioVictoryBuildLargeSnowbotsInfo : ScenarioVictoryConditionInfo
{
    public FloraID floraTypeId = FloraID.Large_Snowbot;
    public int amount = 1;

    public ScenarioVictoryBuildLargeSnowbotsInfo()
	{
        typeId = ScenarioVictoryID.Build_Large_Snowbots;
    }

    public override ScenarioVictoryConditionInfo Clone()
    {
        // Copies the type, amount and time limit into a new instance; the constructor sets typeId.
        return new ScenarioVictoryBuildLargeSnowbotsInfo() { floraTypeId = floraTypeId , amount = amount, timeLimitTicks = timeLimitTicks };
    }

    public override bool HasMet(Player player)
    {
        int count;
        // A flora type absent from the dictionary means the player has none, so the condition
        // fails.
        if (!player.floraAvailableCountDict.TryGetValue(floraTypeId, out count))
        {
            return false;
        }
        return count >= amount;
    }

    public override bool HasMet(Team team)
    {
        // Sums each player's count and treats absent entries as zero; e.g. counts 1 and 2 against
        // amount 3 meet the condition.
        int count = 0;
        foreach (Player player in team.players)
        {
            int playerCount;
            if (player.floraAvailableCountDict.TryGetValue(floraTypeId, out playerCount))
                count += playerCount;
        }
        return count >= amount;
    }

    public override Entity GetFinalEntity(Player player)
    {
        // With a team, the team-wide check decides, but only this player's own cc-owned tiles are
        // scanned. The first land-layer occupier of the right flora type is returned; otherwise
        // the result is null.
        if (player.team != null)
        {
            if (HasMet(player.team))
            {
                var ccOwnedTileCoords = player.ccOwnedTileCoords;
                int tileCoordsCount = ccOwnedTileCoords.Count;
                for (int i = 0; i < tileCoordsCount; i++)
                {
                    FloorIntVector2 tileCoord = ccOwnedTileCoords[i];
                    FloorTileLayer landLayer = Game.instance.floorData.GetLandLayer(tileCoord);
                    if(landLayer.occupier is Flora flora && flora.typeId == floraTypeId)
                    {
                        return flora;
                    }
                }
            }
        }
        else if (HasMet(player))
        {
            var ccOwnedTileCoords = player.ccOwnedTileCoords;
            int tileCoordsCount = ccOwnedTileCoords.Count;
            for (int i = 0; i < tileCoordsCount; i++)
            {
                FloorIntVector2 tileCoord = ccOwnedTileCoords[i];
                FloorTileLayer landLayer = Game.instance.floorData.GetLandLayer(tileCoord);
                if (landLayer.occupier is Flora flora && flora.typeId == floraTypeId)
                {
                    return flora;
                }
            }
        }
        return null;
    }

    public override string GetDescription(bool useEnglishOverride = false, Dictionary<string, string> fallbackCustomEntityNameDict = null)
    {
        string entityName, itemString;
        // An amount of 1 takes the singular name and any other value takes the plural; e.g. amount
        // 3 yields "3 " followed by the plural name before the regex pass.
        if (amount == 1)
        {
            entityName = Lexicon.GetName(floraTypeId);
            // Tokens of the form !XxxName are swapped for the fallback dictionary entry keyed by
            // the text after the '!'. Without a dictionary or a matching entry the token stays as
            // is. The result fills slot {0} of the lexicon description.
            itemString = Regex.Replace(ReusableData.FormatString("{0} {1}", amount, entityName), @"!(\w+Name)", (Match match) =>
            {
                if(fallbackCustomEntityNameDict != null)
                {
                    string nameOut;
                    if (fallbackCustomEntityNameDict.TryGetValue(match.Groups[1].Value, out nameOut))
                    {
                        return nameOut;
                    }
                }
                return match.Value; 
            });
            return ReusableData.FormatString(Lexicon.GetDescription(typeId, useEnglishOverride), itemString);
        }
        else
        {
            entityName = Lexicon.GetPluralName(floraTypeId);
            itemString = Regex.Replace(ReusableData.FormatString("{0} {1}", amount, entityName), @"!(\w+Name)", (Match match) =>
            {
                if (fallbackCustomEntityNameDict != null)
                {
                    string nameOut;
                    if (fallbackCustomEntityNameDict.TryGetValue(match.Groups[1].Value, out nameOut))
                    {
                        return nameOut;
                    }
                }
                return match.Value;
            });
            return ReusableData.FormatString(Lexicon.GetDescription(typeId, useEnglishOverride), itemString);
        }
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(floraTypeId, buffer, offset);
        offset = DataEncoder.Encode(amount, buffer, offset);
        // Own fields are written before the base class fields, matching Deserialise.
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out floraTypeId, buffer, offset);
        offset = DataEncoder.Decode(out amount, buffer, offset);
        // Stored amounts below 1, such as 0 or negatives, become 1, so the condition needs at
        // least one flora.
        if (amount < 1)
        {
            amount = 1;
        }
        return base.Deserialise(buffer, offset);
    }

}
