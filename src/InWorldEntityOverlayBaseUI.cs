/*
 * Base class for pooled status icons tied to one entity and drawn either in UI or in the world.
 * Init stores the entity and a priority; subclasses that need live data call StartRefresh from
 * Activate, which registers the overlay with GameUI under a refresh type and refreshes once at
 * once. Deactivate undoes this in order: it stops any prompt animation, unregisters using the
 * stored refresh type, hides this overlay's tooltip, and drops the entity before returning to the
 * pool. Subclass pointer handlers gate on ValidatePointerInteraction (SELECT input mode) and
 * ValidatePointerClick (left button) and then call these base handlers.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InWorldEntityOverlayBaseUI : AssetPoolItem, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    public enum Type
    {
        ENERGY,
        DEMAND,
        PRODUCTION,
        CONSTRUCTION,
        UPGRADE,
        MILITARY,
        MILITARY_TARGETS,
        MILITARY_RELOADING,
        MILITARY_REPAIRING,
        SLEEPING,
        RESIDENT_NEEDS,
        TECH_RESEARCH,
        RESIDENCE_ENERGY,
        NO_PATH_TO_FLAG,
        NO_PRIORITY_LAYERS,
        NO_SHEEP_FIELDS,
        NO_STORAGE_RULES,
        NO_COW_FIELDS,
        NO_WHEAT_FIELDS,
        NO_TREES,
        NO_NATURAL_RESOURCES,
        PRODUCTION_HALTED,
        NO_ORCHARD_FIELDS,
        PRIORITISED,
        BOAT_CONSTRUCTION,
        FORCE_EXPORT,
        NO_VEGETABLE_FARM_FIELDS,
        DECONSTRUCTION,
        NO_COCOA_FARM_FIELDS,
        IMPORT_EXPORT_RULES,
        CLEARANCE_MODE,
        NO_TARGET_BUILDINGS,
        /// <summary>
        /// Members above are numbered implicitly from 0, so NO_TARGET_BUILDINGS is 31; inserting
        /// one mid-list shifts every later implicit value, while the values from 50 up are fixed.
        /// </summary>
        FLAG_TRANSPORT_RULES = 50,

        BOAT_PROGRESS = 60,
        BOAT_TRANSPORT_RULES = 61,
        FISHING_BOAT_PRODUCTION = 62,

        TRAIN_PROGRESS = 70,
        TRAIN_TRANSPORT_RULES = 71,

        ROADBRIDGE_NO_CONSTRUCTION_YARD = 80,
        ROADBRIDGE_CONSTRUCTION = 81,
    }

    public enum Mode
    {
        UI,
        WORLD
    }

    public RectTransform mainRect;

    public Entity entity;
    /// <summary>
    /// Sort key for the full overlay, which shows higher values first.
    /// </summary>
    [HideInInspector] public int priority;
    Mode mode;
    /// <summary>
    /// Keeps Prompt from retriggering and tells Deactivate and OnPointerDown whether there is an
    /// animation to remove.
    /// </summary>
    bool isPrompting;
    /// <summary>
    /// Stored so Deactivate unregisters from the same refresh type StartRefresh used; overlays that
    /// never call StartRefresh pass the field's default.
    /// </summary>
    GameUI.RefreshType refreshType;

    /// <summary>
    /// Subclasses override this to keep a typed copy of the entity, then call base.
    /// </summary>
    public virtual void Init(Entity entity, int priority)
    {
        this.entity = entity;
        this.priority = priority;
    }

    public void SetMode(Mode mode)
    {
        this.mode = mode;
    }

    public override void Deactivate()
    {
        // Removes the prompt animation before the instance goes back to the pool, so its next use
        // starts without it.
        if (isPrompting) Unprompt();

        GameUI.instance.RemoveActiveInWorldEntityOverlay(this, refreshType);
        GameUI.instance.uiTooltip2UI.Deactivate(this);
        entity = null;
        base.Deactivate();
    }

    /// <summary>
    /// Refresh runs once right after registering, so the overlay shows current values as soon as it
    /// is activated.
    /// </summary>
    protected void StartRefresh(GameUI.RefreshType refreshType)
    {
        this.refreshType = refreshType;
        GameUI.instance.AddActiveInWorldEntityOverlay(this, refreshType);
        Refresh();
    }

    /// <summary>
    /// Empty by default; static overlays never register and never need it.
    /// </summary>
    public virtual void Refresh()
    {

    }

    protected bool ValidatePointerInteraction(PointerEventData eventData)
    {
        return InputManager.instance.currentInputState.inputMode == InputManager.InputMode.SELECT;
    }

    protected bool ValidatePointerClick(PointerEventData eventData)
    {
        return eventData.button == PointerEventData.InputButton.Left;
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {

    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        GameUI.instance.uiTooltip2UI.Deactivate(this);
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        // Subclasses return before calling this when validation fails, so only a valid left click
        // in SELECT mode dismisses the prompt.
        if (isPrompting) Unprompt();
    }

    public void Prompt()
    {
        if (!isPrompting)
        {
            // Reuses any Animator already under this overlay; a prompt prefab is created only when
            // there is none.
            var animator = GetComponentInChildren<Animator>();
            if (animator == null)
            {
                var iconPromptGrp = this.CustomInstantiate(ResourceSingleton<GlobalAssetManager>.Instance.iconPromptPfb, true);
                iconPromptGrp.transform.SetParent(this.transform);
                // As first sibling it is drawn behind the overlay's other children; the resets
                // below centre it and undo scale picked up on reparenting.
                iconPromptGrp.transform.SetAsFirstSibling();
                iconPromptGrp.transform.localPosition = Vector3.zero;
                ((RectTransform)iconPromptGrp.transform).anchoredPosition = Vector2.zero;
                iconPromptGrp.transform.localScale = Vector3.one;
                animator = iconPromptGrp.GetComponent<Animator>();
            }

            animator.SetTrigger("Prompt");
            isPrompting = true;
        }
    }

    public void Unprompt()
    {
        // Destroys the GameObject of the first child Animator found; with nothing prompting it
        // only clears the flag.
        var animator = GetComponentInChildren<Animator>();
        if (animator != null) Destroy(animator.gameObject);
        isPrompting = false;
    }
}
