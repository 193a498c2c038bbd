/*
 * Defines technologies that shorten processing for one building type, here the printing press,
 * with a fraction shown as a percentage in the description. OnInit appends two techs; the second
 * requires the first and needs a LEVEL_3 Workshop. Only processReductionFactor goes into the
 * binary stream, before the base data, and reading it depends on the bundle version.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingProductionSpeedTechInfo : TechInfo
{
    /// <summary>
    /// Set per tech in OnInit; Serialise and Deserialise neither write nor read it.
    /// </summary>
    public BuildingID buildingTypeId;
    public float processReductionFactor;

    protected override string PopulateDescription(string description)
    {
        // Shows the fraction as a percentage: .25 gives "25" and .5 gives "50".
        return base.PopulateDescription(description).Replace("<amount>", Mathf.RoundToInt(processReductionFactor * 100f).ToString());
    }

    [RuntimeInitializeOnLoadMethod]
    static void OnInit()
    {
        #region TECH OVERRIDES

        // Cuts Printing_Press processing by a factor of 0.25.
        Techs.techs.Add(new BuildingProductionSpeedTechInfo()
        {
            typeId = TechID.PRINTING_1a,
            category = TechCategory.SCIENTIFIC,
            researchBuildingAges = new List<BuildingAge>()
            {
                new (BuildingID.Workshop, Age.LEVEL_2)
            },
            costs = new List<Cost>()
            {
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 30},
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.PAPER, quantity = 30},
            },
            researchTime = 300f,
            isAvailable = true,
            processReductionFactor = .25f,
            buildingTypeId = BuildingID.Printing_Press,
            gridPos = new FloorIntVector2(0, -5),
            gridLines = new List<TechGridLine>()
            {
                new TechGridLine(1, -5, 5, 0),
            }
        });
        // Requires PRINTING_1a; its factor of .5 is larger than the first level's .25.
        Techs.techs.Add(new BuildingProductionSpeedTechInfo()
        {
            typeId = TechID.PRINTING_2a,
            category = TechCategory.SCIENTIFIC,
            researchBuildingAges = new List<BuildingAge>()
            {
                new (BuildingID.Workshop, Age.LEVEL_3)
            },
            requirements = new List<Requirement>()
            {
                new Requirement{type = Requirement.Type.Tech_Researched, targetId = (int)TechID.PRINTING_1a},
            },
            costs = new List<Cost>()
            {
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 40},
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.BOOKS, quantity = 20}
            },
            researchTime = 360f,
            isAvailable = true,
            processReductionFactor = .5f,
            buildingTypeId = BuildingID.Printing_Press,
            gridPos = new FloorIntVector2(0, -5),
            gridLines = new List<TechGridLine>()
            {
                new TechGridLine(-6, -5, 5, 0),
            }
        });
        #endregion
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // Written unconditionally, so newly written data always includes it.
        offset = DataEncoder.Encode(processReductionFactor, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        // Bundles before version 248 lack the value, so nothing is read and the offset stays put.
        // The field keeps its current value before the base reads.
        if (Game.instance.currentBundleVersion >= 248)
        {
            offset = DataEncoder.Decode(out processReductionFactor, buffer, offset);
        }
        return base.Deserialise(buffer, offset);
    }
}
