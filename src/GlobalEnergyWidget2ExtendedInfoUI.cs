/*
 * Shows the extended energy readout: the rounded demand, generated and potential amounts, plus a
 * house icon chosen by whether generation has reached potential. The main energy widget calls
 * Refresh only while this panel is active.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;

/// <summary>
/// Encapsulates all the extended energy information that appears at the top of the screen
/// </summary>
public class GlobalEnergyWidget2ExtendedInfoUI : BaseMonoBehaviour 
{

    public GameObject energyPotentialGrp;
    public GameObject happyGeneratedHouseGrp;
    public GameObject sadGeneratedHouseGrp;
    public TextMeshProUGUI demandAmountLbl;
    public TextMeshProUGUI generatedAmountLbl;
    public TextMeshProUGUI potentialAmountLbl;

    public void Refresh(float energyPotentialIncConstruction, float energyPotential, float energyGenerated, float energyDemand)
    {
        // Generation below potential shows the potential group and the sad house. Generation equal
        // to or above potential shows only the happy house, so exactly one house icon is visible.
        energyPotentialGrp.SetActive(energyGenerated < energyPotential);
        sadGeneratedHouseGrp.SetActive(energyGenerated < energyPotential);
        happyGeneratedHouseGrp.SetActive(energyGenerated >= energyPotential);
        demandAmountLbl.text = Mathf.RoundToInt(energyDemand).ToString();
        generatedAmountLbl.text = Mathf.RoundToInt(energyGenerated).ToString();
        potentialAmountLbl.text = Mathf.RoundToInt(energyPotential).ToString();
    }
}
