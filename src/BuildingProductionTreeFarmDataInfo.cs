/// <summary>
/// Tree farm production data that only sets its type id.
/// </summary>
public class BuildingProductionTreeFarmDataInfo : BuildingProductionDataInfo
{
    public BuildingProductionTreeFarmDataInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Production_Tree_Farm;
    }
}
