/*
 * Victory condition met when a player, or a team combined, has at least amount finished buildings
 * of one type. Finished means not under construction, not being deconstructed and not destroyed.
 * It picks a building of that type as the final entity and builds a description with an optional
 * age prefix and a singular or plural name. It serialises type, age and amount before the base
 * fields, and the age is read back only for newer bundle versions.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class ScenarioVictoryConstructBuildingsInfo : ScenarioVictoryConditionInfo
{
    /// <summary>
    /// HasMet ignores this field; it only changes the description when it is not Age._NONE.
    /// </summary>
    public BuildingID buildingTypeId = BuildingID.Monument_Large;
    public Age buildingAge = Age._NONE;
    public int amount = 1;

    public ScenarioVictoryConstructBuildingsInfo()
    {
        typeId = ScenarioVictoryID.Construct_Building;
    }

    public override ScenarioVictoryConditionInfo Clone()
    {
        var clone = new ScenarioVictoryConstructBuildingsInfo()
        {
            buildingTypeId = buildingTypeId,
            buildingAge = buildingAge,
            amount = amount,
            timeLimitTicks = timeLimitTicks,
        };
        return clone;
    }

    public override bool HasMet(Player player)
    {
        // No list for the type means none have been built, so the condition fails.
        if (!player.buildingsDict.ContainsKey(buildingTypeId))
        {
            return false;
        }
        int finishedCount = 0;
        foreach (Building building in player.buildingsDict[buildingTypeId])
        {
            // Only completed, standing buildings count; e.g. three of a type with one still under
            // construction gives 2.
            if (!building.IsUnderConstruction() && !building.IsUnderDeconstruction() && !building.isDestroyed)
            {
                finishedCount++;
            }
        }
        return finishedCount >= amount;
    }

    public override bool HasMet(Team team)
    {
        int sum = 0;
        foreach (Player player in team.players)
        {
            List<Building> playerBuildings;
            // Players without any building of the type are skipped; the rest add their finished
            // count to one team total.
            if (!player.buildingsDict.TryGetValue(buildingTypeId, out playerBuildings))
            {
                continue;
            }
            foreach (Building building in playerBuildings)
            {
                if (!building.IsUnderConstruction() && !building.IsUnderDeconstruction() && !building.isDestroyed)
                {
                    sum++;
                }
            }
        }
        return sum >= amount;
    }

    public override Entity GetFinalEntity(Player player)
    {
        if (player.team != null)
        {
            if (HasMet(player.team))
            {
                List<Building> buildingsList;
                // The final entity is the last entry of this player's list, whatever its
                // construction state. If the player has none, the first teammate with a non-empty
                // list supplies its last entry.
                if(player.buildingsDict.TryGetValue(buildingTypeId, out buildingsList) && buildingsList.Count > 0)
                {
                    return buildingsList[buildingsList.Count - 1];
                }
                else
                {
                    var teamPlayers = player.team.players;
                    int numTeamPlayers = teamPlayers.Count;
                    for (int i = 0; i < numTeamPlayers; i++)
                    {
                        var teamPlayer = teamPlayers[i];
                        List<Building> tpBuildings;
                        if (teamPlayer.buildingsDict.TryGetValue(buildingTypeId, out tpBuildings) && tpBuildings.Count > 0)
                        {
                            return tpBuildings[tpBuildings.Count - 1];
                        }
                    }
                }
            }
        }
        else if (HasMet(player))
        {
            // The indexer cannot miss here, because HasMet(player) returns false when the type is
            // absent.
            var buildingsList = player.buildingsDict[buildingTypeId];
            if (buildingsList.Count > 0)
            {
                return buildingsList[buildingsList.Count - 1];
            }
        }
        return null;
    }

    public override string GetDescription(bool useEnglishOverride = false, Dictionary<string, string> fallbackCustomEntityNameDict = null)
    {
        if (amount == 1)
        {
            // Tokens of the form !XxxName are replaced from the fallback dictionary when it has
            // the key; otherwise they stay unchanged.
            string buildingString = Regex.Replace(Lexicon.GetName(buildingTypeId), @"!(\w+Name)", (Match match) =>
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
            // A set age adds its short form, wrapped in spaces, before the name; with Age._NONE
            // only the name fills <building>, and <amount> gets the plain number.
            return Lexicon.GetDescription(typeId, useEnglishOverride).Replace("<amount>", ReusableData.FormatString("{0}", amount.ToString())).Replace("<building>", (buildingAge != Age._NONE ? ReusableData.FormatString(" {0} ", buildingAge.ToShort()) : "") + buildingString);
        }
        else
        {
            // The plural path matches !XxxNPlural tokens rather than !XxxName, with the same
            // fallback lookup keyed by the text after the '!'.
            string buildingString = Regex.Replace(Lexicon.GetPluralName(buildingTypeId), @"!(\w+NPlural)", (Match match) =>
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
            return Lexicon.GetDescription(typeId, useEnglishOverride).Replace("<amount>", ReusableData.FormatString("{0}", amount.ToString())).Replace("<building>", (buildingAge != Age._NONE ? ReusableData.FormatString(" {0} ", buildingAge.ToShort()) : "") + buildingString);
        }
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(buildingTypeId, buffer, offset);
        // Age is always written, but Deserialise reads it only for version 1370 and above.
        offset = DataEncoder.Encode(buildingAge, buffer, offset);
        offset = DataEncoder.Encode(amount, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out buildingTypeId, buffer, offset);
        // Uses this class's static currentDeserialiseBundleVersion. Older data has no age field,
        // so buildingAge keeps its current value, which is Age._NONE on a fresh instance.
        if(currentDeserialiseBundleVersion >= 1370)
        {
            offset = DataEncoder.Decode(out buildingAge, buffer, offset);
        }
        offset = DataEncoder.Decode(out amount, buffer, offset);
        // Amounts below 1 become 1.
        if (amount < 1)
        {
            amount = 1;
        }
        return base.Deserialise(buffer, offset);
    }
}
