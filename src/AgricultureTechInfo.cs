/*
 * Defines agriculture technologies whose extra sheep and cow field counts are filled into
 * description text and carried in the binary save stream. At startup OnInit builds each tech with
 * an object initializer and appends it to the shared Techs.techs list. Later techs are linked to
 * earlier ones through Tech_Researched requirements. PopulateDescription extends the base text
 * substitution. Serialise and Deserialise write and read the two counts ahead of the base class
 * data, so both must keep the same field order.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public class AgricultureTechInfo : TechInfo
{
    /// <summary>
    /// Marked JsonIgnore, so Newtonsoft JSON leaves it out, but Serialise still writes it to the
    /// binary buffer; together with extraCowFields it fills the description placeholders.
    /// </summary>
    [JsonIgnore] public int extraSheepFields;
    [JsonIgnore] public int extraCowFields;

    /// <summary>
    /// Runs the base substitution first, then swaps the literal &lt;sheepfields&gt; and
    /// &lt;cowfields&gt; tokens; for HUSBANDRY_1 both become "1". If a token is absent, Replace
    /// leaves the text unchanged.
    /// </summary>
    protected override string PopulateDescription(string description)
    {
        return base.PopulateDescription(description).Replace("<sheepfields>", extraSheepFields.ToString()).Replace("<cowfields>", extraCowFields.ToString());
    }

    /// <summary>
    /// Unity calls this static method on its own at runtime start-up, with no caller in code, and
    /// it appends this class's techs to Techs.techs.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void OnInit()
    {
        #region TECH OVERRIDES

        // HUSBANDRY_1 has no requirements, but isAvailable is false; HUSBANDRY_2 below requires
        // it.
        Techs.techs.Add(new AgricultureTechInfo()
        {
            typeId = TechID.HUSBANDRY_1,
            category = TechCategory.AGRICULTURE,
            researchBuildingAges = new List<BuildingAge>()
            {
                new (BuildingID.Workshop, Age.LEVEL_2)
            },
            costs = new List<Cost>()
            {
                new Cost{type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 10},
            },
            researchTime = 180f,
            isAvailable = false,
            extraSheepFields = 1,
            extraCowFields = 1
        });
        // Needs HUSBANDRY_1 researched; it sets neither field count, so both stay at the int
        // default of zero and the placeholders render as "0".
        Techs.techs.Add(new AgricultureTechInfo()
        {
            typeId = TechID.HUSBANDRY_2,
            category = TechCategory.AGRICULTURE,
            researchBuildingAges = new List<BuildingAge>()
            {
                new (BuildingID.Workshop, Age.LEVEL_2),
            },
            requirements = new List<Requirement>()
            {
                new Requirement{type = Requirement.Type.Tech_Researched, targetId = (int)TechID.HUSBANDRY_1},
            },
            costs = new List<Cost>()
            {
                new Cost{type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 20},
            },
            researchTime = 180f,
            isAvailable = false,
        });

        // Starts a second chain: it has no requirements and is available, while BREAD_MAKING_1 and
        // BEER_MAKING_1 below both require it.
        Techs.techs.Add(new AgricultureTechInfo()
        {
            typeId = TechID.AGRICULTURE_1,
            category = TechCategory.AGRICULTURE,
            researchBuildingAges = new List<BuildingAge>()
            {
                new (BuildingID.Workshop, Age.LEVEL_2)
            },
            costs = new List<Cost>()
            {
                new Cost{type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 15},
            },
            researchTime = 240f,
            isAvailable = true,
            extraSheepFields = 1,
            extraCowFields = 1,
            gridPos = new FloorIntVector2(-3, -3),
            gridLines = new List<TechGridLine>()
            {
                new TechGridLine(-2,-3,2,0),
                new TechGridLine(0,-1,0,4),
            }
        });
        Techs.techs.Add(new AgricultureTechInfo()
        {
            typeId = TechID.BREAD_MAKING_1,
            category = TechCategory.AGRICULTURE,
            researchBuildingAges = new List<BuildingAge>()
            {
                new (BuildingID.Workshop, Age.LEVEL_2)
            },
            requirements = new List<Requirement>()
            {
                new Requirement{type = Requirement.Type.Tech_Researched, targetId = (int)TechID.AGRICULTURE_1},
            },
            costs = new List<Cost>()
            {
                new Cost{type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 25},
            },
            researchTime = 300f,
            isAvailable = true,
            extraSheepFields = 1,
            extraCowFields = 1,
            gridPos = new FloorIntVector2(3, -1),
            gridLines = new List<TechGridLine>()
            {
                new TechGridLine(0,-1,2,0),
            }
        });
        Techs.techs.Add(new AgricultureTechInfo()
        {
            typeId = TechID.BEER_MAKING_1,
            category = TechCategory.AGRICULTURE,
            researchBuildingAges = new List<BuildingAge>()
            {
                new (BuildingID.Workshop, Age.LEVEL_2)
            },
            requirements = new List<Requirement>()
            {
                new Requirement{type = Requirement.Type.Tech_Researched, targetId = (int)TechID.AGRICULTURE_1},
            },
            costs = new List<Cost>()
            {
                new Cost{type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 25},
            },
            researchTime = 360f,
            isAvailable = true,
            extraSheepFields = 1,
            extraCowFields = 1,
            gridPos = new FloorIntVector2(3, -5),
            gridLines = new List<TechGridLine>()
            {
                new TechGridLine(0,-5,2,0),
            }
        });

        #endregion
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // Subclass fields go first, then the base data. Each Encode returns the offset just past
        // what it wrote, and the final base call returns the end offset for the caller.
        offset = DataEncoder.Encode(extraSheepFields, buffer, offset);
        offset = DataEncoder.Encode(extraCowFields, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        // Reads in exactly the order Serialise wrote: sheep, then cow, then base; changing the
        // order on one side alone would shift every later value.
        offset = DataEncoder.Decode(out extraSheepFields, buffer, offset);
        offset = DataEncoder.Decode(out extraCowFields, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
