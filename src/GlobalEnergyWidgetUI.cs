/*
 * Polls the local player's energy figures every half second and draws them as nested bars on a
 * background. The generated bar is sized by generation over potential, the demand bar inside it by
 * demand over generation, and the demand marker is placed at demand over potential. When demand
 * exceeds generation, a looping iTween colour pulse runs on the demand bar through OnUpdateFlash.
 * Stopping the pulse restores demandCol. Nothing updates until Init starts the polling coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// The global energy widget that appears on the top of the screen
/// </summary>
public class GlobalEnergyWidgetUI : BaseMonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Colours
    /// </summary>
    [Header("Colours")]
    public Color surplusCol;
    public Color shortageCol;

    /// <summary>
    /// Balance
    /// </summary>
    [Header("Balance")]
    public GameObject highlightDefaultImg;
    public GameObject highlightPositiveImg;
    public GameObject highlightNegativeImg;
    public RawImage backgroundImg;
    public RawImage generatedImg;
    public RawImage demandImg;
    public RectTransform demandGrp;
    public TextMeshProUGUI generatedLbl;
    public TextMeshProUGUI potentialLbl;
    public TextMeshProUGUI balanceLbl;
    public TextMeshProUGUI demandLbl;

    /// <summary>
    /// The starting value only matters before the first Refresh, which replaces it with the
    /// background's current width.
    /// </summary>
    private float maxWidth = 20;

    /// <summary>
    /// Stops DoWarningFlash from starting a second tween while one is already running.
    /// </summary>
    private bool isWarningFlashing = false;
    /// <summary>
    /// Holds the latest non-flashing demand colour, which StopWarningFlash puts back when a
    /// shortage ends.
    /// </summary>
    private Color demandCol;

    /// <summary>
    /// Each call starts another polling coroutine alongside any that is already running.
    /// </summary>
    public void Init()
    {
        StopWarningFlash();
        StartCoroutine(RefreshCo());
    }

    /// <summary>
    /// Loops for as long as the coroutine runs, refreshing every 0.5 s.
    /// </summary>
    private IEnumerator RefreshCo()
    {
        while (true)
        {
            Refresh();

            yield return new WaitForSeconds(0.5f);
        }
    }

    private void Refresh()
    {
        // With no player, the bars and labels keep their previous values.
        if(Player.me != null)
            Refresh(
                Player.me.energyPotential,
                Player.me.energyGenerated,
                Player.me.energyDemand
            );
    }

    private void Refresh(float energyPotential, float energyGenerated, float energyDemand)
    {
        // Each ratio is 0 when its divisor is about zero. Example: potential 200, generated 150
        // and demand 180 give generatedPerc 0.75, usagePerc 1.2 and overallPerc 0.9.
        float generatedPerc = Mathf.Approximately(energyPotential, 0) ? 0 : (float)energyGenerated / (float)energyPotential;                                    // gen as percentage potential
        float usagePerc = (Mathf.Approximately(energyGenerated, 0) ? 0 : (float)energyDemand / (float)energyGenerated);                                       // demand as percentage gen
        float overallPerc = Mathf.Approximately(energyPotential, 0) ? 0 : ((float)energyDemand / (float)energyPotential);                                     // demand as percentage potential

        int balance = Mathf.RoundToInt((float)energyGenerated - (float)energyDemand);           // calc.surplus/shortage as absolute

        // The colour is stored in demandCol before the flash decision, so a flash stopped below
        // restores the colour for the current state.
        this.demandImg.color = demandCol = (Color)(energyDemand > energyGenerated ? ResourceSingleton<GameColours>.Instance.LOW_SUPPLY : ResourceSingleton<GameColours>.Instance.UI_DEFAULT_CAPACITY);     // switch color if shortage

        if (energyDemand > energyGenerated)
        {
            DoWarningFlash();
        }
        else
        {
            StopWarningFlash();
        }

        // Set label values
        potentialLbl.text = Mathf.RoundToInt(energyPotential).ToString(); 
        demandLbl.text = Mathf.RoundToInt(energyDemand).ToString();

        // Set up percentage bars
        maxWidth = this.backgroundImg.rectTransform.rect.width;


        Vector2 sd = this.generatedImg.rectTransform.sizeDelta;
        sd.x = maxWidth * generatedPerc;
        this.generatedImg.rectTransform.sizeDelta = sd;

        sd = this.demandImg.rectTransform.sizeDelta;

        // If usage is > 1 then the actual energy stored must be negative, so set usage to 1
        if (usagePerc > 1)
        {
            usagePerc = 1.0f;
        }

        sd.x = maxWidth * generatedPerc * usagePerc;
        this.demandImg.rectTransform.sizeDelta = sd;

        Vector2 ap = demandGrp.anchoredPosition;

        // Clamping keeps the demand marker within the background. In the example it sits at 0.9 ×
        // 200 = 180 px.
        if (overallPerc > 1)
        {
            overallPerc = 1.0f;
        }

        ap.x = maxWidth * overallPerc;
        demandGrp.anchoredPosition = ap;

        // Only surpluses get a "+"; shortages already carry a minus sign, and zero shows as "0".
        balanceLbl.text = (balance > 0 ? "+" : "") + balance.ToString();

        // Exactly one highlight is shown, chosen by the sign of the rounded balance.
        highlightDefaultImg.SetActive(balance == 0);
        highlightPositiveImg.SetActive(balance > 0);
        highlightNegativeImg.SetActive(balance < 0);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }

    private void DoWarningFlash()
    {
        if (!isWarningFlashing)
        {
            this.demandImg.color = (Color)ResourceSingleton<GameColours>.Instance.LOW_SUPPLY_FLASH1;
            // Ping-pongs between the two flash colours every 0.6 s. iTween calls OnUpdateFlash by
            // name with each interpolated colour.
            iTween.ValueTo(this.gameObject, iTween.Hash("from", (Color)ResourceSingleton<GameColours>.Instance.LOW_SUPPLY_FLASH1, "to", (Color)ResourceSingleton<GameColours>.Instance.LOW_SUPPLY_FLASH2,"time",0.6f, "easetype",iTween.EaseType.easeInSine,"looptype",iTween.LoopType.pingPong,"onupdate","OnUpdateFlash"));
            isWarningFlashing = true;
        }
    }
    
    private void OnUpdateFlash(Color col)
    {
        this.demandImg.color = col;
    }

    private void StopWarningFlash()
    {
        if(isWarningFlashing)
        {
            // Stops every iTween on this GameObject, not only the colour pulse.
            iTween.Stop(this.gameObject);
            isWarningFlashing = false;
            this.demandImg.color = demandCol;
        }
    }
}
