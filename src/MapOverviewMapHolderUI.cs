/*
 * Turns pointer input on the map image into map camera actions. Hovering keeps the map focus point
 * under the cursor, and dragging pans the map camera. A double click centres the game camera on
 * the focus point and closes the overview. Every pointer position goes through GetRelativePoint,
 * which needs InitCam to have set the UI camera.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;

public class MapOverviewMapHolderUI : BaseMonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IDragHandler, IBeginDragHandler, IEndDragHandler {

    /// <summary>
    /// Seconds within which a second click counts as a double click.
    /// </summary>
    float doubleClickDelay = 0.4f;

    private Vector3 lastDragPos;
    private bool isDragging;

    [SerializeField]
    private RectTransform rectTransform;
    private Camera uiCamera;
    /// <summary>
    /// Zero means no click is waiting for a possible second click; Update resets it to zero once
    /// the delay has passed.
    /// </summary>
    private float lastClickTime;

    private bool isFocused;

    public void InitCam() {
        this.uiCamera = UIManager.instance.mainCamera;
    }

    public void OnPointerEnter(PointerEventData pointerEventData) {
        isFocused = true;
        CameraManager.instance.SetMapFocusPoint(GetRelativePoint(Input.mousePosition));
    }

    public void OnPointerExit(PointerEventData pointerEventData) {
        isFocused = false;
    }

    /// <summary>
    /// Clears hover state, so after the object is re-enabled focus updates wait for a new pointer
    /// enter.
    /// </summary>
    private void OnDisable() {
        this.isFocused = false;
    }

    public void OnPointerClick(PointerEventData pointerEventData) {
        //Handle Double Clicks
        if (lastClickTime != 0 && Time.time - lastClickTime < doubleClickDelay) {
            FocusGameCamera();
            lastClickTime = 0f;
        }
        lastClickTime = Time.time;
    }

    private void Update() {
        if (lastClickTime != 0 && Time.time - lastClickTime > doubleClickDelay) {
            lastClickTime = 0f;
        }
        if (isFocused) {
            CameraManager.instance.SetMapFocusPoint(GetRelativePoint(Input.mousePosition));
        }
    }

    /// <summary>
    /// Repeats the overview's own close steps, restoring camera control and turning map mode off,
    /// then asks GameUI to close the panel.
    /// </summary>
    private void FocusGameCamera() {
        CameraManager.instance.CentreOnMapFocusPosition();
        CameraManager.instance.SetEnabled(true);
        ResourceSingleton<GlobalAssetManager>.Instance.ChangeMapMode(false);
        GameUI.instance.CloseMapOverviewPanel(true);
    }

    public void OnBeginDrag(PointerEventData eventData) {
        lastDragPos = GetRelativePoint(Input.mousePosition);
        isDragging = true;
    }

    public void OnDrag(PointerEventData eventData) {
        if (isDragging) {
            var nowPos = GetRelativePoint(Input.mousePosition);
            // Passing the previous point as well lets the camera move by the change since the last
            // drag event; the current point then becomes the new reference.
            CameraManager.instance.MoveMapCam(nowPos, lastDragPos);
            lastDragPos = nowPos;
        }
    }

    /// <summary>
    /// Converts a screen point into the rectangle's local space, shifts it by half the size and
    /// divides by the size, so with a centred pivot the rectangle spans 0 to 1. For example, local
    /// (-100, 50) in a 400×200 rect becomes (0.25, 0.75).
    /// </summary>
    public Vector2 GetRelativePoint(Vector2 point) {
        Vector2 result = Vector2.zero;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, point, uiCamera, out result);
        result.x += rectTransform.rect.size.x * 0.5f;
        result.y += rectTransform.rect.size.y * 0.5f;
        result.x /= rectTransform.rect.size.x;
        result.y /= rectTransform.rect.size.y;
        return result;
    }

    public void OnEndDrag(PointerEventData eventData) {
        isDragging = false;
    }
}
