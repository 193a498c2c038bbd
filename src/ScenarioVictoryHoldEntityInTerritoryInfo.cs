/*
 * Victory condition met when at least amount floras of a given type have some base layer tile
 * owned by the player. Only the FLORA entity type is handled, and any other type always fails. The
 * final entity is the first such flora. Type, type id and amount are serialised before the base
 * fields.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScenarioVictoryHoldEntityInTerritoryInfo : ScenarioVictoryConditionInfo
{
    public EntityInfo.Type entityType;
    public int entityTypeId;
    public int amount = 1;

    public override bool HasMet(Player player)
    {
        int numCtrlds = 0;
        List<Flora> fls;
        if (entityType == EntityInfo.Type.FLORA && Game.instance.TryGetFlorasById((FloraID)entityTypeId, out fls))
        {
            var flsCount = fls.Count;
            for (int i = 0; i < flsCount; i++)
            {
                Flora entity = fls[i];
                // A flora counts once, on the first of its additional base layer tiles whose
                // parent tile the player owns; e.g. amount 2 is met after the second such flora,
                // and the rest are skipped.
                var additionalBaseLayers = entity.occupierData.additionalBaseLayers;
                int numAdditionalBaseLayers = additionalBaseLayers.Count;
                for (int j = 0; j < numAdditionalBaseLayers; j++)
                {
                    FloorTileLayer tile = additionalBaseLayers[j];
                    if (tile.parentTile.owner == player)
                    {
                        numCtrlds++;
                        break;
                    }
                }
                if (numCtrlds >= amount)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public override Entity GetFinalEntity(Player player)
    {
        List<Flora> fls;
        if (entityType == EntityInfo.Type.FLORA && Game.instance.TryGetFlorasById((FloraID)entityTypeId, out fls))
        {
            foreach (Flora entity in fls)
            {
                // Returns the first flora with any tile owned by the player, regardless of amount.
                foreach (FloorTileLayer tile in entity.occupierData.additionalBaseLayers)
                {
                    if (tile.parentTile.owner == player)
                    {
                        return entity;
                    }
                }
            }
        }
        return null;
    }

    public override string GetDescription(bool useEnglishOverride = false, Dictionary<string, string> fallbackCustomEntityNameDict = null)
    {
        // Only <amount> is substituted; the entity type is not named in the text.
        return Lexicon.GetDescription(typeId, useEnglishOverride).Replace("<amount>", amount.ToString());
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(entityType, buffer, offset);
        offset = DataEncoder.Encode(entityTypeId, buffer, offset);
        offset = DataEncoder.Encode(amount, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out entityType, buffer, offset);
        offset = DataEncoder.Decode(out entityTypeId, buffer, offset);
        // Read in the same order Serialise writes them: entity type, type id, then amount.
        offset = DataEncoder.Decode(out amount, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
