/*
 * Draws a production flow for a building: input slots for item requirements and fuel, one arrow
 * graphic chosen by how many inputs and outputs there are, and output slots for what is made. For
 * inputs and outputs, production data is used ahead of tech research data. Fuel requirements go
 * into the same input slots, placed after the item requirements. When no item stack groups are
 * produced, the output falls back to a single slot showing a miscellaneous category.
 */
using static Game;
using UnityEngine;

public class ConstructionInfoPanelProductionUI : BaseMonoBehaviour
{
    [Header("Input")]
    public ProductionInfoGraphInputItemUI[] itemInputUIs;

    [Header("Middle")]
    public GameObject arrow_1_1_Grp;
    public GameObject arrow_1_2_Grp;
    public GameObject arrow_2_1_Grp;
    public GameObject arrow_2_2_Grp;
    public GameObject arrow_3_1_Grp;
    public GameObject arrow_3_2_Grp;
    public GameObject arrow_4_1_Grp;
    public GameObject arrow_4_2_Grp;

    public ProductionInfoGraphOutputItemUI[] outputItemUIs;

    private BuildingID buildingTypeId;

    public void Init(BuildingID buildingTypeId, BuildingProductionDataInfo productionDataInfo, BuildingFuelConsumptionDataInfo fuelConsumptionDataInfo, BuildingTechResearchDataInfo techResearchDataInfo)
    {
        this.buildingTypeId = buildingTypeId;
        int quantity_input = 0;
        // Defaults to 1 so that tech research, or a building with no produced stack groups, still
        // picks a one-output arrow. For example, tech research with 2 item requirements and no
        // fuel selects arrow_2_1.
        int quantity_output = 1;
        if(productionDataInfo != null)
        {
            quantity_input = productionDataInfo.itemRequirements.Count;
            if (productionDataInfo.itemStackGroupsProduced.Count > 0)
            {
                quantity_output = productionDataInfo.itemStackGroupsProduced.Count;
            }
        }
        else if (techResearchDataInfo != null)
        {
            quantity_input = techResearchDataInfo.itemRequirements.Count;
        }
        int quantity_fuel = (fuelConsumptionDataInfo != null ? fuelConsumptionDataInfo.fuelRequirements.Count : 0);
        
        // Fuel entries count as inputs here, and this total together with quantity_output decides
        // which arrow is shown.
        int quantity_total = quantity_input + quantity_fuel;
        int i;

        // input
        if (productionDataInfo != null)
        {
            // Four item input slots are handled here; slots past the requirement count are hidden
            // and may then be filled by fuel below.
            for (i = 0; i < 4; i++)
            {
                if (i < quantity_input)
                {
                    itemInputUIs[i].gameObject.SetActive(true);
                    itemInputUIs[i].Activate(productionDataInfo, productionDataInfo.itemRequirements[i], null);
                }
                else
                {
                    itemInputUIs[i].gameObject.SetActive(false);
                }
            }
        }
        else if (techResearchDataInfo != null)
        {

            for (i = 0; i < 4; i++)
            {
                if (i < quantity_input)
                {
                    itemInputUIs[i].gameObject.SetActive(true);
                    itemInputUIs[i].Activate(null, techResearchDataInfo.itemRequirements[i], null);
                }
                else
                {
                    itemInputUIs[i].gameObject.SetActive(false);
                }
            }
        }

        // Fuel slots start right after the item requirements, so with 2 requirements and 1 fuel
        // entry the fuel goes into slot 2. When neither production nor tech data is given, the
        // item loops do not run and fuel starts at slot 0.
        for (i = 0; i < quantity_fuel; i++)
        {
            var idx = i + quantity_input;
            itemInputUIs[idx].gameObject.SetActive(true);
            itemInputUIs[idx].Activate(productionDataInfo, null, fuelConsumptionDataInfo.fuelRequirements[i]);
        }
        
        // middle
        arrow_1_1_Grp.SetActive(false);
        arrow_1_2_Grp.SetActive(false);

        arrow_2_1_Grp.SetActive(false);
        arrow_2_2_Grp.SetActive(false);

        arrow_3_1_Grp.SetActive(false);
        arrow_3_2_Grp.SetActive(false);

        arrow_4_1_Grp.SetActive(false);
        arrow_4_2_Grp.SetActive(false);

        if (quantity_total == 1 && quantity_output == 1)
        {
            arrow_1_1_Grp.SetActive(true);
        }
        else if (quantity_total == 1 && quantity_output == 2)
        {
            arrow_1_2_Grp.SetActive(true);
        }
        else if (quantity_total == 2 && quantity_output == 1)
        {
            arrow_2_1_Grp.SetActive(true);
        }
        else if (quantity_total == 2 && quantity_output == 2)
        {
            arrow_2_2_Grp.SetActive(true);
        }
        else if (quantity_total == 3 && quantity_output == 1)
        {
            arrow_3_1_Grp.SetActive(true);
        }
        else if (quantity_total == 3 && quantity_output == 2)
        {
            arrow_3_2_Grp.SetActive(true);
        }
        else if (quantity_total == 4 && quantity_output == 1)
        {
            arrow_4_1_Grp.SetActive(true);
        }
        else if (quantity_total == 4 && quantity_output == 2)
        {
            arrow_4_2_Grp.SetActive(true);
        }

        // output
        var quantity_output2 = 0;
        if(productionDataInfo != null)
        {
            quantity_output2 = productionDataInfo.itemStackGroupsProduced.Count;
        }

        if (quantity_output2 == 0)
        {
            foreach(var outputItemUI in outputItemUIs)
            {
                outputItemUI.gameObject.SetActive(false);
            }

            // A production miscellaneous category is used before tech research; if neither
            // applies, every output slot stays hidden.
            if (productionDataInfo != null && productionDataInfo.miscCatProduced != MiscellaneousCategory._NONE)
            {
                outputItemUIs[0].gameObject.SetActive(true);
                outputItemUIs[0].Init(buildingTypeId, productionDataInfo, productionDataInfo.miscCatProduced);
            }
            else if(techResearchDataInfo != null)
            {
                outputItemUIs[0].gameObject.SetActive(true);
                outputItemUIs[0].Init(buildingTypeId, null, techResearchDataInfo.miscCatProduced);
            }
        }
        else
        {
            // At most two outputs are shown, each taken from the first stack of its produced
            // group; any further groups are not displayed.
            for (i = 0; i < 2; i++)
            {
                if (i < quantity_output)
                {
                    var ui = outputItemUIs[i];
                    ui.gameObject.SetActive(true);
                    ui.Init(buildingTypeId, productionDataInfo, productionDataInfo.itemStackGroupsProduced[i].stacks[0]);
                }
                else
                {
                    outputItemUIs[i].gameObject.SetActive(false);
                }
            }
        }

        gameObject.SetActive(true);
    }
}
