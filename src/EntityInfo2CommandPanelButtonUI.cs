/*
 * Stores the command type given to Init and, on Click, raises onClick with it if any listener is
 * attached.
 */
using System;

public class EntityInfo2CommandPanelButtonUI : BaseMonoBehaviour {
    public event Action<EntityInfo2CommandPanelUI.CommandType> onClick;

    EntityInfo2CommandPanelUI.CommandType commandType;

    public void Init(EntityInfo2CommandPanelUI.CommandType commandType) {
        this.commandType = commandType;
    }

    public void Click() {
        if (onClick != null) {
            onClick(commandType);
        }
    }
}
