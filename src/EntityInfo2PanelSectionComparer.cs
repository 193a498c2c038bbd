/*
 * Compares panel sections by equality and hashes each one by its integer value, through one shared
 * static instance.
 */
using System.Collections.Generic;

public class EntityInfo2PanelSectionComparer : IEqualityComparer<EntityInfo2PanelUI.Section> {
    public static EntityInfo2PanelSectionComparer instance = new EntityInfo2PanelSectionComparer();

    public bool Equals(EntityInfo2PanelUI.Section x, EntityInfo2PanelUI.Section y) {
        return x == y;
    }

    public int GetHashCode(EntityInfo2PanelUI.Section x) {
        return (int)x;
    }
}
