/*
 * Lets a panel offer a set of entities and receive the one clicked. SetEntities flags each offered
 * entity as Selectable or SelectableSelected, Update tracks the offered entity under the pointer
 * (its render first, then the tile's occupier) and flags it with SelectableHover, and a left
 * release sends it through onEntitySelected. ClearEntities turns off every flag raised earlier and
 * runs on each SetEntities and on Exit, so old flags are withdrawn before a new offer.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Picks one of a set of entities that a panel offers (export targets, train stations, military
/// targets...). The offered entities show as selectable, those already chosen as selected; hovering
/// one reports it, and a left click reports the choice to the panel.
/// </summary>
public class InputSelectEntityState : InputBaseState
{
    public static event Action<Entity> onEntitySelected;
    public static event Action<Entity, bool> onEntityHoverChanged;

    /// <summary>
    /// Every entity here received an on event in SetEntities, which ClearEntities later turns off.
    /// </summary>
    private HashSet<Entity> selectableEntities = new HashSet<Entity>();
    /// <summary>
    /// Only read to choose between the two flag types; entities chosen but not offered get no flag.
    /// </summary>
    private HashSet<Entity> selectedEntities = new HashSet<Entity>();
    /// <summary>
    /// Always an offered entity or null.
    /// </summary>
    private Entity hoverEntity;

    public InputSelectEntityState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
    {
    }

    public override void Exit()
    {
        ClearEntities();
        base.Exit();
    }

    public override void UnInitGame()
    {
        base.UnInitGame();
        selectableEntities.Clear();
        selectedEntities.Clear();
        // Drops everything without raising off events.
        hoverEntity = null;
    }

    /// <summary>
    /// Replaces the offered entities; selected ones (if any) are shown as already chosen.
    /// </summary>
    public void SetEntities(List<Entity> entities, IEnumerable<Entity> selected = null)
    {
        ClearEntities();
        // Selected entities are recorded first so that the loop below can tell which offered ones
        // to show as already chosen.
        if (selected != null)
        {
            foreach (Entity entity in selected)
            {
                if (entity != null)
                {
                    selectedEntities.Add(entity);
                }
            }
        }
        if (entities == null)
        {
            return;
        }
        foreach (Entity entity in entities)
        {
            // Null, destroyed and repeated entries are skipped; HashSet.Add returns false on a
            // repeat, so no entity is flagged twice.
            if (entity == null || entity.isDestroyed || !selectableEntities.Add(entity))
            {
                continue;
            }
            entity.AddEvent(selectedEntities.Contains(entity) ? EntityEvent.Type.SelectableSelected : EntityEvent.Type.Selectable, 1);
        }
    }

    public override void Update()
    {
        Entity entity = null;
        // Entities that were not offered are ignored even when under the pointer.
        if (GetEntityRenderAtInputPosition(out EntityRender entityRender) && selectableEntities.Contains(entityRender.entity))
        {
            entity = entityRender.entity;
        }
        else if (currentFloorTileLayer != null && currentFloorTileLayer.occupier != null && selectableEntities.Contains(currentFloorTileLayer.occupier))
        {
            entity = currentFloorTileLayer.occupier;
        }
        SetHoverEntity(entity);
    }

    public override void OnLeftMouseUp()
    {
        // Nothing is reported when the hovered entity has been destroyed or nothing is hovered.
        if (hoverEntity != null && !hoverEntity.isDestroyed)
        {
            onEntitySelected?.Invoke(hoverEntity);
        }
    }

    private void SetHoverEntity(Entity entity)
    {
        // Staying on the same entity raises no events.
        if (entity == hoverEntity)
        {
            return;
        }
        if (hoverEntity != null)
        {
            if (!hoverEntity.isDestroyed)
            {
                hoverEntity.AddEvent(EntityEvent.Type.SelectableHover, 0);
            }
            // Listeners hear the hover end even when the entity is destroyed; only the entity
            // event is skipped.
            onEntityHoverChanged?.Invoke(hoverEntity, false);
        }
        hoverEntity = entity;
        if (hoverEntity != null)
        {
            hoverEntity.AddEvent(EntityEvent.Type.SelectableHover, 1);
            onEntityHoverChanged?.Invoke(hoverEntity, true);
        }
    }

    private void ClearEntities()
    {
        // Hover is cleared first so its flag is turned off and listeners are told.
        SetHoverEntity(null);
        foreach (Entity entity in selectableEntities)
        {
            if (!entity.isDestroyed)
            {
                // The same flag type that SetEntities raised, now with 0, unless the entity has
                // since been destroyed.
                entity.AddEvent(selectedEntities.Contains(entity) ? EntityEvent.Type.SelectableSelected : EntityEvent.Type.Selectable, 0);
            }
        }
        selectableEntities.Clear();
        selectedEntities.Clear();
    }
}
