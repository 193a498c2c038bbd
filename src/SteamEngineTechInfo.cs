/*
 * Registers two steam engine research entries in the shared Techs.techs list when Unity starts,
 * and adds a speed multiplier to TechInfo's binary format. Serialise writes
 * speedIncreaseMultiplier first and then the base TechInfo block. Deserialise consumes the
 * multiplier first, for bundle version 367 or later, and passes the remaining offset to
 * TechInfo.Deserialise. Both entries set isAvailable, so Techs.Get includes them in
 * availableTechs.
 */
using System.Collections.Generic;
using UnityEngine;

public class SteamEngineTechInfo : TechInfo
{
    public float speedIncreaseMultiplier;
    /// <summary>
    /// Unity runs this once when the runtime loads. The entries must be added before the first
    /// Techs.Get call, because Get caches availableTechs only once.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void OnInit()
    {
        Techs.techs.Add(new SteamEngineTechInfo
        {
            typeId = TechID.STEAM_ENGINE_1,
            category = TechCategory.TRANSPORTATION,
            researchBuildingAges = new List<BuildingAge> { new BuildingAge(BuildingID.Workshop, Age.LEVEL_2) },
            costs = new List<Cost>
            {
                new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.IRON, quantity = 15 },
                new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 30 }
            },
            researchTime = 300f,
            isAvailable = true,
            speedIncreaseMultiplier = 1.0f,
            gridPos = new FloorIntVector2(0, -5),
            gridLines = new List<TechGridLine> {
                new TechGridLine(+1, -5, 5, 0)
            }
        }
        );
        // The second tier needs Workshop level 3 and the tech with id 115 researched. It uses the
        // same gridPos (0, -5) as the first tier, but its grid line starts at x = -6 instead of
        // +1.
        Techs.techs.Add(new SteamEngineTechInfo
        {
            typeId = TechID.STEAM_ENGINE_2,
            category = TechCategory.TRANSPORTATION,
            researchBuildingAges = new List<BuildingAge> { new BuildingAge(BuildingID.Workshop, Age.LEVEL_3) },
            requirements = new List<Requirement>
            {
                new Requirement { type = Requirement.Type.Tech_Researched, targetId = 115 }
            },
            costs = new List<Cost> {
            new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.STEEL, quantity = 30 },
            new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 30 },
            new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.BOOKS, quantity = 30 },

            },
            researchTime = 450f,
            isAvailable = true,
            speedIncreaseMultiplier = 1.3f,
            gridPos = new FloorIntVector2(0, -5),
            gridLines = new List<TechGridLine> {
                new TechGridLine(-6, -5, 5, 0)
            }
        }
        );
    }



    /// <summary>
    /// The multiplier goes ahead of the base fields, so readers must take it first before handing
    /// the offset on to TechInfo.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.speedIncreaseMultiplier, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        // Bundles older than 367 carry no multiplier, so the field keeps whatever value it had and
        // decoding moves straight to the base block.
        if (Game.instance.currentBundleVersion >= 367)
        {
            offset = DataEncoder.Decode(out this.speedIncreaseMultiplier, buffer, offset);
        }

        return base.Deserialise(buffer, offset);
    }

    /// <summary>
    /// Passes the text through unchanged; no placeholder is filled for this tech type.
    /// </summary>
    protected override string PopulateDescription(string description)
    {
        return base.PopulateDescription(description);
    }
}
