/*
 * Displays one local mod's details. Init stores the ModEntry and copies its thumbnail, title,
 * description and last-updated time into the UI.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ModBrowserAvailableLocalModPanelUI : MonoBehaviour
{
    public Button workshopBtn;
    public RawImage mainImg;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI dateModifiedText;
    public TextMeshProUGUI dateCreatedText;
    public TextMeshProUGUI scenarioVotesText;
    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI visibilityText;
    public TextMeshProUGUI progressText;
    public Image progressBarFill;

    public ModEntry modEntry;
    private int localVisibility;
    private bool isConfirmingUnpublish = false;
    
    public void Init(ModEntry modEntry)
    {
        this.modEntry = modEntry;
        
        mainImg.texture = modEntry.thumbnail;
        nameText.text = modEntry.metaData.title;
        descriptionText.text = modEntry.metaData.description;
        // The date is formatted as the short date and the long time joined by a space, both using
        // the current culture.
        dateModifiedText.text = modEntry.lastUpdatedDateTime.ToShortDateString() + " " + modEntry.lastUpdatedDateTime.ToLongTimeString();
    }
}
