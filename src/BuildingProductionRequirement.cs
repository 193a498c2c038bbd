/// <summary>
/// One production input requirement, which can name an item, an item category, an animal, a natural
/// resource, an individual natural resource or a miscellaneous category, together with an amount.
/// </summary>
public class BuildingProductionRequirement : ISerialisable {

	public ItemID itemTypeId = ItemID._NONE;
	public Item.Category itemCategory;
	public AnimalID animalTypeId = AnimalID._NONE;
	public NaturalResourceID naturalResourceTypeId = NaturalResourceID._NONE;
	public NaturalResourceID individualNaturalResourceTypeId = NaturalResourceID._NONE;
	public Game.MiscellaneousCategory miscCatTypeId = Game.MiscellaneousCategory._NONE;
	public int amount;

	/// <summary>
	/// Field-by-field copy into a new instance, so changes to the clone's fields leave the original
	/// untouched.
	/// </summary>
	public BuildingProductionRequirement Clone () {
		return new BuildingProductionRequirement() {
			itemTypeId = this.itemTypeId,
			itemCategory = this.itemCategory,
			animalTypeId = this.animalTypeId,
			naturalResourceTypeId = this.naturalResourceTypeId,
			individualNaturalResourceTypeId = this.individualNaturalResourceTypeId,
			miscCatTypeId = this.miscCatTypeId,
			amount = this.amount
		};
	}

	public int Serialise (
		byte[] buffer, int offset
	)
	{
		// The wire order puts miscCatTypeId before the two natural resource ids, not the
		// declaration order; Deserialise mirrors it.
		offset = DataEncoder.Encode( this.itemTypeId, buffer, offset);
		offset = DataEncoder.Encode( this.itemCategory, buffer, offset);
		offset = DataEncoder.Encode( this.animalTypeId, buffer, offset);
		offset = DataEncoder.Encode( this.miscCatTypeId, buffer, offset);
		offset = DataEncoder.Encode( this.naturalResourceTypeId, buffer, offset);
		offset = DataEncoder.Encode( this.individualNaturalResourceTypeId, buffer, offset);
		offset = DataEncoder.Encode( this.amount, buffer, offset);
		return offset;
	}

	public int Deserialise (
		byte[] buffer, int offset
	)
	{
		offset = DataEncoder.Decode( out this.itemTypeId, buffer, offset);
		// Bundles before 168 have no category and leave it at the enum default; before 123 the
		// individual resource id stays _NONE.
		if ( Game.instance.currentBundleVersion >= 168) {
			offset = DataEncoder.Decode( out this.itemCategory, buffer, offset);
		}
		offset = DataEncoder.Decode( out this.animalTypeId, buffer, offset);
		offset = DataEncoder.Decode( out this.miscCatTypeId, buffer, offset);
		offset = DataEncoder.Decode( out this.naturalResourceTypeId, buffer, offset);
		if ( Game.instance.currentBundleVersion >= 123) {
			offset = DataEncoder.Decode( out this.individualNaturalResourceTypeId, buffer, offset);
		}
		offset = DataEncoder.Decode( out this.amount, buffer, offset);
		return offset;
	}

}
