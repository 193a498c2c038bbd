/*
 * Victory condition met when a player owns at least amount boats of one type. It returns the
 * newest matching boat as the final entity and serialises type and amount before the base fields.
 */
using UnityEngine;
using System.Collections.Generic;
public class ScenarioVictoryConstructBoatsInfo : ScenarioVictoryConditionInfo
{
    public BoatID boatTypeId;
    public int amount = 1;
    public override bool HasMet(Player player)
    {
        int numBuilt = 0;
        foreach (Boat boat in player.boats)
        {
            if(boat.typeId == boatTypeId)
            {
                numBuilt++;
            }
            // Checked inside the loop so counting stops as soon as enough boats are found; an
            // empty boat list gives false.
            if(numBuilt >= amount)
            {
                return true;
            }
        }
        return false;
    }

    public override Entity GetFinalEntity(Player player)
    {
        if (HasMet(player))
        {
            // Scans from the end so the most recently added matching boat is returned.
            for (int i = player.boats.Count - 1; i >= 0; i--)
            {
                if(player.boats[i].typeId == boatTypeId)
                {
                    return player.boats[i];
                }
            }
        }
        return null;
    }

    public override string GetDescription(bool useEnglishOverride = false, Dictionary<string, string> fallbackCustomEntityNameDict = null)
    {
        // The singular form uses the boat's name and the plural form uses the lexicon plural; both
        // fill <amount> and <building> in the template.
        if(amount == 1)
        {
            return Lexicon.GetDescription(typeId, useEnglishOverride).Replace("<amount>", amount.ToString()).Replace("<building>", boatTypeId.ToName());
        }
        else
        {
            return Lexicon.GetDescription(typeId, useEnglishOverride).Replace("<amount>", amount.ToString()).Replace("<building>", Lexicon.GetPluralName(boatTypeId));
        }
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(boatTypeId, buffer, offset);
        offset = DataEncoder.Encode(amount, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out boatTypeId, buffer, offset);
        offset = DataEncoder.Decode(out amount, buffer, offset);
        // Amounts below 1 are raised to 1.
        if(amount < 1)
        {
            amount = 1;
        }
        return base.Deserialise(buffer, offset);
    }
}
