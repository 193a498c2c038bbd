/// <summary>
/// A station worker task naming its item, hopper and storage block.
/// </summary>
public class TrainStationWorkerAction
{
	public enum Type
	{
		LOAD,
		UNLOAD,
		UNLOAD_BUFFER
	}

	public TrainStationWorkerAction.Type type;
	public Item item;
	public TrainHopper trainHopper;
	public StorageBlock storageBlock;
}
