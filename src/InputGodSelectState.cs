/*
 * Keeps the single entity selected in the editor's select mode. A left release picks the entity
 * whose render is under the pointer, falls back to the hovered tile's occupier, and clears the
 * selection when neither exists. SetSelectedEntity raises SelectableSelected off on the old entity
 * and on for the new one, then broadcasts the choice through onSelectedEntityChanged for the
 * select panel, which can call SetScale.
 */
using System;

/// <summary>
/// The map editor's select mode: a left click selects the entity under the pointer (or the tile's
/// occupier) for the select panel, which can rescale a selected flora.
/// </summary>
public class InputGodSelectState : InputBaseState
{
    /// <summary>
    /// Receives null when the selection is cleared, including on Exit.
    /// </summary>
    public static event Action<Entity> onSelectedEntityChanged;

    private Entity selectedEntity;

    public InputGodSelectState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
    {
    }

    public override InputManager.TerrainHitMode GetTerrainHitMode()
    {
        return InputManager.TerrainHitMode.BOTH;
    }

    public override void Exit()
    {
        // Goes through SetSelectedEntity so the old entity's selected flag is turned off and
        // listeners hear the cleared selection.
        SetSelectedEntity(null);
        base.Exit();
    }

    public override void UnInitGame()
    {
        base.UnInitGame();
        // Drops the reference without raising events.
        selectedEntity = null;
    }

    public override bool Cancel()
    {
        return false;
    }

    public override void OnLeftMouseUp()
    {
        Entity entity = null;
        if (GetEntityRenderAtInputPosition(out EntityRender entityRender))
        {
            entity = entityRender.entity;
        }
        else if (currentFloorTileLayer != null)
        {
            entity = currentFloorTileLayer.occupier;
        }
        SetSelectedEntity(entity);
    }

    /// <summary>
    /// Rescales the selected flora.
    /// </summary>
    public void SetScale(float scale)
    {
        // Any non-flora selection and any destroyed flora are ignored.
        if (selectedEntity is Flora flora && !flora.isDestroyed)
        {
            flora.scale = scale;
            // The rescale is announced as a position update on the entity.
            flora.AddEvent(EntityEvent.Type.PositionUpdated);
        }
    }

    private void SetSelectedEntity(Entity entity)
    {
        // Reselecting the same entity, or clearing an empty selection, raises no events.
        if (entity == selectedEntity)
        {
            return;
        }
        if (selectedEntity != null && !selectedEntity.isDestroyed)
        {
            // A destroyed old selection gets no event, but the selection still moves on.
            selectedEntity.AddEvent(EntityEvent.Type.SelectableSelected, 0);
        }
        selectedEntity = entity;
        if (selectedEntity != null)
        {
            selectedEntity.AddEvent(EntityEvent.Type.SelectableSelected, 1);
        }
        onSelectedEntityChanged?.Invoke(selectedEntity);
    }
}
