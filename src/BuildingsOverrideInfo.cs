/*
 * Carries building descriptions together with separate lists of disabled and enabled integer
 * building ids.
 */
using System;
using System.Collections.Generic;

public class BuildingsOverrideInfo
{
    public List<BuildingInfo> buildings = new List<BuildingInfo>();
    public List<Int32> disabledBuildingIds = new List<Int32>();
    public List<Int32> enabledBuildingIds = new List<Int32>();
}
