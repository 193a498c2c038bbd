/// <summary>
/// Storage building data that only sets its own component type id.
/// </summary>
public class BuildingPriorityLayersDataInfo : BuildingStorageDataInfo {

	public BuildingPriorityLayersDataInfo () : base () {
		this.typeId = EntityDataComponent.TypeID.Building_Priority_Layers;
	}

}
