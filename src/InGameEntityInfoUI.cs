/*
 * Shows a floating info panel for one entity, with its name and, for buildings, flora or units,
 * one matching extra panel. Init stores the entity, draws once, fixes scale, and starts two
 * coroutines. Redraw chooses the extra panel and records it in activeExtraUIs. Refresh updates the
 * panels in that list every half second. Update turns the panel to face the camera each frame and
 * scales its content with distance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InGameEntityInfoUI : BaseMonoBehaviour
{
    public RawImage backgroundImg;
    public Transform content;
    public TMP_Text mainLabel;
    public TMP_Text subLabel;
    public TooltipExtraFloraUI extraFloraUI;
    public TooltipExtraUnitUI extraUnitUI;
    public TooltipExtraBuildingUI extraBuildingUI;

    private List<TooltipExtraUI> activeExtraUIs = new List<TooltipExtraUI>();

    private Entity currentEntity;
    private Camera cam;

    public float distF = 24f;
    public float zoomF = 24f;

    public void Init(Entity entity)
    {
        currentEntity = entity;

        cam = CameraManager.instance.cam;

        // Only residence buildings get the upgrade hook, which redraws the panel after an upgrade.
        if (currentEntity.type == EntityInfo.Type.BUILDING && (currentEntity as Building).IsResidence())
            (currentEntity as Building).onUpgraded += InGameEntityInfoUI_onUpgraded;

        Redraw();
        // Called directly so facing and scale are already right before the first rendered frame.
        Update();
        // Content stays hidden until HoldAFrameCo shows it on the next frame.
        content.gameObject.SetActive(false);
        gameObject.SetActive(true);

        StartCoroutine(HoldAFrameCo());
        StartCoroutine(RefreshCo());
    }

    IEnumerator HoldAFrameCo()
    {
        yield return null;
        content.gameObject.SetActive(true);
    }

    IEnumerator RefreshCo()
    {
        while (true)
        {
            Refresh();

            yield return new WaitForSeconds(0.5f);
        }
    }

    private void InGameEntityInfoUI_onUpgraded(Building building)
    {
        Redraw();
        Update();
    }

    private void Update()
    {
        transform.forward = cam.transform.forward;

        float distance = Vector3.Distance(transform.position, cam.transform.position);

        // With distF and zoomF at 24, a distance of 48 gives 2, 24 gives 1, and 0 gives 0, which
        // is raised to 0.2; results are kept within 0.2 to 3.
        float scaleF = 1f + (distance - distF) / zoomF;

        if (scaleF < 0.2f)
            scaleF = 0.2f;

        if (scaleF > 3f)
            scaleF = 3f;

        content.localScale = new Vector3(scaleF, scaleF, scaleF);
    }

    private void Redraw()
    {
        mainLabel.text = currentEntity.GetName();
        // Every extra panel is hidden first, so only the one for the current type ends up shown.
        subLabel.gameObject.SetActive(false);
        extraFloraUI.gameObject.SetActive(false);
        extraUnitUI.gameObject.SetActive(false);
        extraBuildingUI.gameObject.SetActive(false);

        activeExtraUIs.Clear();
        if (currentEntity != null)
        {
            switch (currentEntity.type)
            {
                case EntityInfo.Type.FLAG:
                case EntityInfo.Type.RESOURCE:
                // Flags, resources and any other type show only the name.
                default:
                    break;
                case EntityInfo.Type.BUILDING:
                    extraBuildingUI.Init(currentEntity as Building);
                    activeExtraUIs.Add(extraBuildingUI);
                    break;
                case EntityInfo.Type.FLORA:
                    extraFloraUI.Init(currentEntity as Flora);
                    activeExtraUIs.Add(extraFloraUI);
                    break;
                case EntityInfo.Type.UNIT:
                    {
                        activeExtraUIs.Add(extraUnitUI);
                        extraUnitUI.Init(currentEntity as Unit);
                    }
                    break;
            }
        }
    }

    private void Refresh()
    {
        int i = activeExtraUIs.Count;
        // Walks the list backward; Redraw adds at most one panel to it.
        while (i-- > 0)
        {
            activeExtraUIs[i].Refresh();
        }
    }
}
