using UnityEngine;
using TMPro;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// The global energy widget that appears on the top of the screen
/// </summary>
public class GlobalEnergyWidget2UI : BaseMonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public TextMeshProUGUI currentBalanceLbl;    // amount of over generation or under generation (plus symbol displayed if positive)
    public TextMeshProUGUI currentDemandLbl;
    public TextMeshProUGUI demandRangeLeftLbl;
    public TextMeshProUGUI demandRangeRightLbl;
    public RectTransform currentUnsatisfiedMarkerTfm;   // marker for the generated balance, shown when generation is below potential
    public RectTransform currentSatisfiedMarkerTfm;    // marker for the generated balance, shown when generation reaches potential
    public RectTransform potentialMarkerTfm;   // marker for the potential balance
    public RectTransform constructionMarkerTfm;  // marker for the balance including construction
    public Image positiveBalanceBarImg;    // the bar for surplus
    public Image negativeBalanceBarImg;    // the bar for shortage
    public Image subFrame;  // image surrounding the balance. Changes its color for surplus and shortage

    [Header("Colours")]
    public Color surplusCol;     // subFrame color when balance > 0
    public Color shortageCol;    // subFrame color when a shortage starts flashing
    public Color shortageAnimToCol;
    public Color defaultCol;  // subFrame color when balanced

    /// <summary>
    /// Encapsulates all the extended energy information that appears at the top of the screen
    /// </summary>
    [Header("Balance")]
    public GlobalEnergyWidget2ExtendedInfoUI extendedInfoUI;

    private float maxWidth = 192;  // number of pixels that define the width of the bar of the surplus or shortage

    private bool isWarningFlashing = false;
    private Color demandCol;

    /// <summary>
    /// Initializes on first entering game
    /// </summary>
    public void InitGame()
    {
        Debug.Log("#UI# - GlobalEnergyWidet2UI.Init()");
        extendedInfoUI.gameObject.SetActive(false);
        StopWarningFlash();
    }

    public void UnInitGame()
    {
    }

    /// <summary>
    /// Forces a refresh when any pertinent game events that might affect the energy icon occurs
    /// </summary>
    private void Me_onResidenceSatisfactionUpdated()
    {
        Refresh();
    }

    private void Me_onBuildingDestroyed(Building obj)
    {
        Refresh();
    }

    private void Me_onBuildingCreated(Building obj)
    {
        Refresh();
    }

    /// <summary>
    /// Refreshes the information shown in the widget
    /// </summary>
    public void Refresh()
    {
        if(Player.me != null)
            Refresh(
                Player.me.energyPotentialIncConstruction,
                Player.me.energyPotential,
                Player.me.energyGenerated,
                Player.me.energyDemand,
                Player.me.energyDemandUnderConstruction
            );
    }

    /// <summary>
    /// Scale: the bars and markers span -balanceMax..+balanceMax around demand, and maxWidth pixels
    /// stand for balanceMax units.
    /// </summary>
    private void Refresh(float energyPotentialIncConstruction, float energyPotential, float energyGenerated, float energyDemand, float energyDemandUnderConstruction)
    {
        // The floor is 100, so small surpluses don't fill the whole bar.
        float balanceMax = 100;            // minimum range of the balance scale
        int demand = Mathf.RoundToInt(energyDemand);
        int balance = Mathf.RoundToInt(energyGenerated - energyDemand);

        // work out the range of the balance scale
        float constructedMax = energyPotentialIncConstruction - (energyDemand + energyDemandUnderConstruction);  // balance including construction
        float absConstructedMax = Mathf.Abs(constructedMax);
        // The test uses the signed value but assigns the absolute one. Because of that, a
        // construction balance only widens the scale when it is a surplus above 100.
        if (constructedMax > balanceMax)   // Treat Constructed Max as Balance Max if it's larger
            balanceMax = absConstructedMax;

        // A potential balance only widens the scale when it is positive, because it is compared
        // signed.
        float potentialMax = energyPotential - energyDemand;        // balance at full potential
        if (potentialMax > balanceMax)
            balanceMax = potentialMax;
        float generated = energyGenerated - energyDemand;       // negative if there is an energy shortage
        float absGenerated = Mathf.Abs(generated);
        // Generation can widen the scale in either direction. For example, demand 500 and
        // generated 200 gives a balance of -300, so balanceMax becomes 300.
        if (absGenerated > balanceMax)
            balanceMax = absGenerated;

        // With demand 500 and balanceMax 300, the scale labels read 200..800. The left label hides
        // when its value is zero or below.
        float startBal = energyDemand - balanceMax;        // the min value of the scale
        demandRangeLeftLbl.gameObject.SetActive(startBal > 0);    // show the left scale value only if greater than zero
        demandRangeLeftLbl.text = Mathf.FloorToInt(startBal).ToString();
        demandRangeRightLbl.text = Mathf.FloorToInt(energyDemand + balanceMax).ToString();
        currentDemandLbl.text = demand.ToString();
        currentBalanceLbl.text = (balance > 0 ? "+" : "") + balance.ToString();    // + sign if surplus

        // balance is already rounded, so the bar uses the rounded value while the markers use the
        // unrounded one. balanceMax is at least 100, so the division never divides by zero.
        float balance01 = (balance / (float)balanceMax);     // balance as a fraction of the scale, clamped to -1..1
        if (balance01 < -1)
            balance01 = -1;
        if (balance01 > 1)
            balance01 = 1;

        // Warning scenarios
        if (energyDemand > energyGenerated)   // shortage
        {
            DoWarningFlash();
        }
        else if (energyDemand < energyGenerated)    // surplus
        {
            StopWarningFlash();
            subFrame.color = surplusCol;
        }
        else
        {
            StopWarningFlash();
            subFrame.color = defaultCol;
        }

        // At a balance of exactly zero, both bars are hidden.
        positiveBalanceBarImg.gameObject.SetActive(balance01 > 0);
        negativeBalanceBarImg.gameObject.SetActive(balance01 < 0);

        // position/size balance image
        if (balance01 > 0) // positive balance
        {
            Vector2 sd = positiveBalanceBarImg.rectTransform.sizeDelta;
            // For example, a surplus of 50 on the minimum scale of 100 gives 192 * 0.5, which is
            // 96 px.
            sd.x = maxWidth * balance01;
            positiveBalanceBarImg.rectTransform.sizeDelta = sd;   // the length of the surplus bar
        }
        else if (balance01 < 0) // negative balance
        {
            Vector2 sd = negativeBalanceBarImg.rectTransform.sizeDelta; 
            sd.x = maxWidth * -balance01;
            negativeBalanceBarImg.rectTransform.sizeDelta = sd;
        }

        // position markers
        if (energyGenerated < energyPotential)
        {
            currentUnsatisfiedMarkerTfm.gameObject.SetActive(true);
            currentSatisfiedMarkerTfm.gameObject.SetActive(false);
            potentialMarkerTfm.gameObject.SetActive(true);
            Vector2 unsatPos = currentUnsatisfiedMarkerTfm.anchoredPosition;
            // Marker positions are not clamped. |generated| and a positive potentialMax are at
            // most balanceMax, though, so those markers stay within ±maxWidth.
            unsatPos.x = maxWidth * (generated / balanceMax);
            currentUnsatisfiedMarkerTfm.anchoredPosition = unsatPos;
            unsatPos = potentialMarkerTfm.anchoredPosition;
            unsatPos.x = maxWidth * (potentialMax / balanceMax);
            potentialMarkerTfm.anchoredPosition = unsatPos;
        }
        else
        {
            currentUnsatisfiedMarkerTfm.gameObject.SetActive(false);
            currentSatisfiedMarkerTfm.gameObject.SetActive(true);
            potentialMarkerTfm.gameObject.SetActive(false);
            Vector2 unsatPos = currentSatisfiedMarkerTfm.anchoredPosition;
            unsatPos.x = maxWidth * (generated / balanceMax);
            currentSatisfiedMarkerTfm.anchoredPosition = unsatPos;
        }
        // The construction marker appears only if construction alters potential or adds demand.
        // The exact float comparison means any difference at all counts.
        if (energyPotentialIncConstruction != energyPotential || energyDemandUnderConstruction != 0)     // construction changes potential or demand
        {
            constructionMarkerTfm.gameObject.SetActive(true);
            Vector2 conPos = constructionMarkerTfm.anchoredPosition;
            conPos.x = maxWidth * ((energyPotentialIncConstruction - (energyDemand + energyDemandUnderConstruction)) / balanceMax);
            constructionMarkerTfm.anchoredPosition = conPos;
        }
        else
        {
            constructionMarkerTfm.gameObject.SetActive(false);
        }

        // Update extended info
        if (extendedInfoUI.gameObject.activeSelf)
        {
            extendedInfoUI.Refresh(energyPotentialIncConstruction, energyPotential, energyGenerated, energyDemand);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        extendedInfoUI.gameObject.SetActive(true);
        Refresh();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        extendedInfoUI.gameObject.SetActive(false);
    }

    /// <summary>
    /// The isWarningFlashing guard stops repeated refreshes during a shortage from stacking iTween
    /// loops. Each refresh would otherwise start another ping-pong tween.
    /// </summary>
    private void DoWarningFlash()
    {
        if (!isWarningFlashing)
        {
            this.subFrame.color = shortageCol;
            // iTween calls OnUpdateFlash by name through onupdate, so renaming that method
            // silently breaks the flash.
            iTween.ValueTo(this.gameObject, iTween.Hash("from", shortageCol, "to", shortageAnimToCol, "time", 1.0f, "easetype", iTween.EaseType.easeInOutSine, "looptype", iTween.LoopType.pingPong, "onupdate", "OnUpdateFlash"));
            isWarningFlashing = true;
        }
    }

    private void OnUpdateFlash(Color col)
    {
        this.subFrame.color = col;
    }

    private void StopWarningFlash()
    {
        if (isWarningFlashing)
        {
            // iTween.Stop stops every tween on this GameObject, not just the flash. The subFrame
            // color is reset afterwards by the caller.
            iTween.Stop(this.gameObject);
            isWarningFlashing = false;
        }
    }
}
