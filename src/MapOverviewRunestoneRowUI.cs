/*
 * A pooled list row for one runestone flora type. It shows the type's name, its icon, the number
 * of floras of that type, and a toggle that reports to the runestone sub-panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MapOverviewRunestoneRowUI : AssetPoolItem
{
    /* NON-SERIALIZABLE */
    private MapOverviewPanelRunestonesSubPanelUI parentPanelUI;
    private FloraID runestoneTypeId;
    private List<Flora> floras = new List<Flora>();

    /* SERIALIZABLE */
    public Image iconImg;
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI infiniteAmountLbl;
    public Toggle indicatorTgl;

    /* CUSTOM METHODS */
    public void Init(MapOverviewPanelRunestonesSubPanelUI parentPanelUI, FloraID runestoneId, bool isIndicatorsOn)
    {
        this.parentPanelUI = parentPanelUI;
        runestoneTypeId = runestoneId;
        titleLbl.text = runestoneId.ToName();
        iconImg.sprite = IconManager.instance.GetSpriteIcon(runestoneId);

        // The toggle is set before the object is made active, so the activeSelf guard below can
        // stop this change from being forwarded.
        indicatorTgl.isOn = isIndicatorsOn;

        gameObject.SetActive(true);

        Refresh();
    }

    public override void Activate()
    {
        base.Activate();
    }

    public override void Deactivate()
    {
        parentPanelUI = null;
        base.Deactivate();
    }
    
    public void Refresh()
    {
        // Both modes show the size of the list TryGetFlorasById returns for the type, or 0 when
        // the lookup fails.
        if (CoreManager.instance.mode == CoreManager.Mode.SCENARIO_EDITOR)
        {
            int count = 0;
            List<Flora> floras;
            if (Game.instance.TryGetFlorasById(runestoneTypeId, out floras))
            {
                count = floras.Count;
            }

            infiniteAmountLbl.text = count.ToString();
        }
        else
        {
            int count = 0;
            List<Flora> floras;
            if (Game.instance.TryGetFlorasById(runestoneTypeId, out floras))
            {
                count = floras.Count;
            }

            infiniteAmountLbl.text = count.ToString();
        }
    }

    public void OnClickIndicatorToggled(bool isOn)
    {
        // If this runs while the row's object is inactive, the panel is not told, so only changes
        // on a shown row redraw the markers.
        if (gameObject.activeSelf)
        {
            parentPanelUI.OnIndicatorToggled(runestoneTypeId, isOn);
        }
    }
}
