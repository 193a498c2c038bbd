/*
 * Draws a two-layer capacity bar for island units and flashes it when demand exceeds what is
 * available. Refresh takes potential, available, current and demanded units. It sizes the
 * generated bar to the available share of potential, sizes the demand bar to the occupied share of
 * that, and writes the count text. Pointer enter and exit toggle a detail panel, whose text
 * Refresh only updates while it is shown. The flash is an iTween colour loop that is started once
 * and stopped when demand drops back, guarded by isWarningFlashing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using I2.Loc;

public class GameIslandUnitSummaryWidget : BaseMonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{		
    [Header("Colours")]
    public Color surplusCol;
    public Color shortageCol;

    public Button helpBtn;
    public RawImage generatedImg;
    public RawImage demandImg;
    public TextMeshProUGUI generatedLbl;
    public TextMeshProUGUI balanceLbl;
    /// <summary>
    /// True while the iTween flash loop runs; it keeps DoWarningFlash from stacking tweens and
    /// StopWarningFlash from stopping one that is not running.
    /// </summary>
    bool isWarningFlashing;
    /// <summary>
    /// Colour chosen by the last Refresh, which StopWarningFlash restores.
    /// </summary>
    Color demandCol;

    [Header("Full Info")]
    public GameObject fullInfoGrp;
    public TextMeshProUGUI fullInfoLbl;

    /// <summary>
    /// Bar width in pixels at full potential capacity.
    /// </summary>
    float maxWidth = 300;


    void OnEnable()
    {
        helpBtn.onClick.AddListener(DoHelp);
    }

    void OnDisable()
    {
        helpBtn.onClick.RemoveListener(DoHelp);
    }

    void DoHelp()
    {
        string help;
        string tip;
        Lexicon.GetHelp(Lexicon.HelpType.CITIZENS, out help, out tip);
    }

    public void Refresh()
    {
    }

    public void Refresh(float unitsPotential, float unitsAvailable, int unitsCurrent, int unitsFromDemands)
    {
        // Share of potential capacity that is available; for example, 80 of 100 gives 0.8.
        float percentAvailable = unitsAvailable / unitsPotential;
        // Current plus demanded units over available; (50 + 30) / 80 = 1.0, and any value above 1
        // is a shortage.
        float percentOccupied = (unitsCurrent + unitsFromDemands) / unitsAvailable;
        
        demandCol = (percentOccupied > 1)? shortageCol : surplusCol;
        demandImg.color = demandCol;
        // At exactly 1.0 the bar is full but does not flash.
        if(percentOccupied > 1)
        {
            DoWarningFlash();
        }
        else
        {
            StopWarningFlash();
        }

        // With current 50, demand 30 and available 80 this reads "80(+30)/80"; the "(+n)" part is
        // left out when demand is zero.
        generatedLbl.text = ((unitsCurrent + unitsFromDemands).ToString()+((unitsFromDemands >0)? "(+"+ unitsFromDemands.ToString()+")":"")+"/"+Mathf.RoundToInt(unitsAvailable).ToString());

        Vector2 newPos = generatedImg.rectTransform.sizeDelta;
        newPos.x = maxWidth * percentAvailable;
        generatedImg.rectTransform.sizeDelta = newPos;

        newPos = demandImg.rectTransform.sizeDelta;
        // Clamped so the demand bar never outgrows the generated bar; with 0.8 and 1.25 it stops
        // at 240 of 300 px.
        if (percentOccupied > 1)
            percentOccupied = 1;
        
        newPos.x = maxWidth * percentAvailable *percentOccupied;
        demandImg.rectTransform.sizeDelta = newPos;

        // While the panel is hidden this text is not written, so on opening it shows the previous
        // values until the next Refresh.
        if (fullInfoGrp.activeSelf)
        {
            fullInfoLbl.text = "CURRENT: "+unitsCurrent.ToString()+" | DEMAND: "+unitsFromDemands.ToString()
                + " | CAPACITY: " +Mathf.RoundToInt(unitsAvailable).ToString()+ " | POTENTIAL CAPACITY: "+ Mathf.RoundToInt(unitsPotential).ToString();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        fullInfoGrp.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        fullInfoGrp.SetActive(false);
    }

    #region UI Flashing

    private void DoWarningFlash()
    {
        // Sets the first flash colour at once, then ping-pongs to the second over 0.6 s, with
        // iTween calling OnUpdateFlash on each step.
        if (!isWarningFlashing)
        {
            demandImg.color = ResourceSingleton<GameColours>.Instance.LOW_SUPPLY_FLASH1;
            iTween.ValueTo(gameObject, iTween.Hash("from", ResourceSingleton<GameColours>.Instance.LOW_SUPPLY_FLASH1,
                                                   "to", ResourceSingleton<GameColours>.Instance.LOW_SUPPLY_FLASH2,
                                                   "time", 0.6f,
                                                   "easetype", iTween.EaseType.easeInSine,
                                                   "looptype", iTween.LoopType.pingPong,
                                                   "onupdate", "OnUpdateFlash"));

            isWarningFlashing = true;
        }
    }

    /// <summary>
    /// Receives iTween's "onupdate" message, so its name must match that string.
    /// </summary>
    private void OnUpdateFlash(Color col)
    {
        demandImg.color = col;
    }
    private void StopWarningFlash()
    {
        if (isWarningFlashing)
        {
            // iTween.Stop on the game object stops every tween on this object, not only the flash.
            iTween.Stop(gameObject);
            isWarningFlashing = false;
            // Restores demandCol, the colour the last Refresh chose.
            demandImg.color = demandCol;
        }
    }

    #endregion
}
