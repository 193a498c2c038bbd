/// <summary>
/// Pooled event that carries an item and its storage location, both cleared on Release.
/// </summary>
public class UnitItemInteractionEvent : EntityEvent
{
	public Item item;

	public ItemStorageLocation itemStorageLocation;

	public override void Release()
	{
		this.item = null;
		this.itemStorageLocation = null;
		base.Release();
	}
}
