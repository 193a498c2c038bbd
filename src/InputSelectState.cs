/// <summary>
/// The default input mode: hovering an entity shows its hover highlight and a left click opens it
/// in the entity info panel. A tile with no entity under the pointer selects the tile's occupier.
/// </summary>
public class InputSelectState : InputBaseState
{
    private Entity hoverEntity;

    public InputSelectState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
    {
    }

    public override void Exit()
    {
        SetHoverEntity(null);
        base.Exit();
    }

    public override void UnInitGame()
    {
        base.UnInitGame();
        hoverEntity = null;
    }

    public override void Hide()
    {
        SetHoverEntity(null);
    }

    /// <summary>
    /// Select mode has nothing to cancel back from.
    /// </summary>
    public override bool Cancel()
    {
        return false;
    }

    public override void Update()
    {
        UpdateTreeFade();
        SetHoverEntity(GetEntityAtPointer());
    }

    public override void OnLeftMouseUp()
    {
        Entity entity = GetEntityAtPointer();
        if (entity != null && !entity.isDestroyed)
        {
            GameUI.instance.SelectEntity(entity);
        }
    }

    private Entity GetEntityAtPointer()
    {
        if (GetEntityRenderAtInputPosition(out EntityRender entityRender) && entityRender.entity != null)
        {
            return entityRender.entity;
        }
        return currentFloorTileLayer != null ? currentFloorTileLayer.occupier : null;
    }

    private void SetHoverEntity(Entity entity)
    {
        if (entity == hoverEntity)
        {
            return;
        }
        if (hoverEntity != null && !hoverEntity.isDestroyed)
        {
            hoverEntity.AddEvent(EntityEvent.Type.SelectableHover, 0);
        }
        hoverEntity = entity;
        if (hoverEntity != null)
        {
            hoverEntity.AddEvent(EntityEvent.Type.SelectableHover, 1);
        }
    }
}
