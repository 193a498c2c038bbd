/*
 * Map editor panel that Activate shows. UpdateFishCount enables its clear button only while
 * Game.instance reports a positive fish count, and ClickClearAllIce forwards to ClearAllIce.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapEditorIcePanelUI : BaseMonoBehaviour {
    public Button clearBtn;

    private bool isExternalSet;

    public void Activate()
    {
        gameObject.SetActive(true);
    }

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    private void InputGodPaintFishState_onFishTypeChanged(WaterContentID waterContentTypeID)
    {
        isExternalSet = true;
        isExternalSet = false;
    }

    private void UpdateFishCount()
    {
        // A fish count of zero or below leaves the button non-interactable.
        clearBtn.interactable = Game.instance.GetFishCount() > 0;
    }

    private void ClearAllIce()
    {
    }

    public void ClickClearAllIce()
    {
        ClearAllIce();
    }
}
