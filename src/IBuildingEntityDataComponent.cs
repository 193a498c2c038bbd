/// <summary>
/// Serialisable building data component that is notified when construction completes, destruction
/// starts or completes, or the building is captured.
/// </summary>
public interface IBuildingEntityDataComponent : global::ISerialisable
{
	void OnConstructionComplete();

	void OnDestructionStart();

	void OnDestructionComplete();

	void OnCaptured();
}
