/*
 * Defines a single scientific technology whose speedImprovement fraction is shown as a percentage.
 * The value is stored in the binary stream ahead of the base data, and reading it depends on the
 * bundle version.
 */
using System.Collections.Generic;
using UnityEngine;

public class AstronomyTechInfo : TechInfo
{
    public float speedImprovement;

    protected override string PopulateDescription(string description)
    {
        // A fraction, not a multiplier: 0.3 becomes "30".
        return base.PopulateDescription(description).Replace("<amount>", Mathf.RoundToInt(speedImprovement * 100f).ToString());
    }

    [RuntimeInitializeOnLoadMethod]
    static void OnInit()
    {
        #region TECH OVERRIDES

        Techs.techs.Add(new AstronomyTechInfo()
        {
            typeId = TechID.ASTRONOMY,
            category = TechCategory.SCIENTIFIC,
            researchBuildingAges = new List<BuildingAge>()
            {
                new (BuildingID.Workshop, Age.LEVEL_3)
            },
            costs = new List<Cost>()
            {
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.BOOKS, quantity = 40},
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.GLASS, quantity = 40},
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 40}
            },
            researchTime = 450f,
            speedImprovement = 0.3f,
            isAvailable = false,
        });

        #endregion
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // Always written, so any newly written stream carries the value regardless of version.
        offset = DataEncoder.Encode(speedImprovement, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        if (Game.instance.currentBundleVersion >= 195) //after this version this value has been serialized
        {
            // For older bundles nothing is read and the offset is not advanced. The field keeps
            // its current value, and the base reads from the same position.
            offset = DataEncoder.Decode(out speedImprovement, buffer, offset);
        }
        return base.Deserialise(buffer, offset);
    }
}
