/// <summary>
/// Demand for any item of one category raised by a building. Each sourced item lowers the remaining
/// amount by one, completion is handed to the player, and the category is written ahead of the
/// shared demand fields when saving.
/// </summary>
public class ItemCategoryDemand : ItemDemandBase
{
	public Item.Category category;

	public override byte byteTypeId
	{
		get { return 2; }
		set { }
	}

	public override void OnSourcedItem(Item item)
	{
		ChangeAmount(-1);
		base.OnSourcedItem(item);
	}

	public override void Complete()
	{
		player.CompleteItemCategoryDemand(this);
	}

	public string GetDescription()
	{
		return string.Format("{0} wants {1} {2} [{3}]", sourcingBuilding.GetName(), amount, Lexicon.GetName(category), sourceType);
	}

	public override string ToString()
	{
		return string.Format("[ItemCategoryDemand:{0}]", GetDescription());
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// The category comes first, so Deserialise must read it before the base fields.
		offset = DataEncoder.Encode(category, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out category, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
