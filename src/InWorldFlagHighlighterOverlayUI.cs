/*
 * Floats a hover target above a building's flag render and shows a tooltip with the building's
 * name, but only while the input mode is SELECT. Activate registers it in GameUI's active overlay
 * list and Deactivate removes it. Each CustomUpdate moves it to the flag's position, so Init must
 * set the flag render first.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InWorldFlagHighlighterOverlayUI : InWorldOverlayUI, IPointerEnterHandler, IPointerExitHandler {
    private FlagRender flagRender;
    private Building building;

    public void Init(FlagRender flagRender, Building building) {
        this.flagRender = flagRender;
        this.building = building;
    }

    public override void Activate() {
        GameUI.instance.AddActiveInWorldOverlay(this);
        base.Activate();
    }

    public override void Deactivate() {
        flagRender = null;
        building = null;
        GameUI.instance.RemoveActiveInWorldOverlay(this);
        base.Deactivate();
    }

    public override void CustomUpdate() {
        base.CustomUpdate();
        // Recomputed on every update so the overlay follows the flag, 0.8 units above its
        // position.
        this.SetPosition(this.flagRender.transform.position + new Vector3(0f, 0.8f, 0f));
    }

    protected bool ValidatePointerInteraction(PointerEventData eventData) {
        if (InputManager.instance.currentInputState.inputMode != InputManager.InputMode.SELECT) {
            return false;
        }

        return true;
    }

    public void OnPointerEnter(PointerEventData eventData) {
        if (!ValidatePointerInteraction(eventData)) {
            return;
        }

        GameUI.instance.uiTooltip2UI.Activate(
            this,
            "RoadPostOverlayTooltip".Loc().FormatString(building.GetName()),
            ""
        );
    }

    public void OnPointerExit(PointerEventData eventData) {
        // Exit closes the tooltip without checking the input mode, so a tooltip opened in SELECT
        // mode still closes after the mode changes.
        GameUI.instance.uiTooltip2UI.Deactivate(this);
    }
}
