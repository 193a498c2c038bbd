/*
 * Keeps one shared static list of building infos, and Get returns that same list instance.
 */
using System.Collections.Generic;

public class Buildings
{
    public static List<BuildingInfo> buildings = new List<BuildingInfo>();

    public static List<BuildingInfo> Get()
    {
        return Buildings.buildings;
    }
}
