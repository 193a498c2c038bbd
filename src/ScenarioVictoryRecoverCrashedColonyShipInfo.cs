/*
 * Victory condition tied to the crashed colony ship floras. HasMet needs every such ship to be
 * recovered by the given player, and the final entity is the first ship that player recovered.
 * Only base fields are serialised.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScenarioVictoryRecoverCrashedColonyShipInfo : ScenarioVictoryConditionInfo
{
    public ScenarioVictoryRecoverCrashedColonyShipInfo()
    {
        typeId = ScenarioVictoryID.Recover_Crashed_Colony_Ship;
    }

    public override bool HasMet(Player player)
    {
        bool isMet = false;
        List<Flora> crashedColonyShips;
        if (Game.instance.TryGetFlorasById(FloraID.Crashed_Colony_Ship, out crashedColonyShips))
        {
            foreach (Flora flora in crashedColonyShips)
            {
                // Each flora in this list is treated as a CrashedColonyShip. Any ship with no
                // recovering player, or with a different one, sets the flag and makes the result
                // false.
                CrashedColonyShip crashedColonyShip = flora as CrashedColonyShip;
                if (crashedColonyShip.recoveringPlayer == null || crashedColonyShip.recoveringPlayer != player)
                {
                    isMet = true;
                }
            }
        }
        return !isMet;
    }

    public override Entity GetFinalEntity(Player player)
    {
        List<Flora> crashedColonyShips;
        if (Game.instance.TryGetFlorasById(FloraID.Crashed_Colony_Ship, out crashedColonyShips))
        {
            foreach (Flora flora in crashedColonyShips)
            {
                CrashedColonyShip crashedColonyShip = flora as CrashedColonyShip;
                // Returns the first ship whose recovering player is this player, or null.
                if (crashedColonyShip.recoveringPlayer == player)
                {
                    return flora;
                }
            }
        }
        return null;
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
