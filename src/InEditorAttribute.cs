using System;

/// <summary>
/// Marks an enum value as offered in the map editor, with the building type and terrain category
/// it belongs to and the group it is listed under.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public class InEditorAttribute : Attribute
{
    public BuildingType.Type buildingType;
    public TerrainCategory terrainCategory;
    public FloorTileLayer.DetailTypeGroup detailGroup;

    public InEditorAttribute(BuildingType.Type buildingType, TerrainCategory terrainCategory)
    {
        this.buildingType = buildingType;
        this.terrainCategory = terrainCategory;
    }
}
