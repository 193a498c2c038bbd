/// <summary>
/// Production data for a plantable farm that only sets its component type id.
/// </summary>
public class BuildingProductionPlantableFarmDataInfo : BuildingProductionDataInfo {

	public BuildingProductionPlantableFarmDataInfo () : base () {
		this.typeId = EntityDataComponent.TypeID.Building_Production_Plantable_Farm;
	}

}
