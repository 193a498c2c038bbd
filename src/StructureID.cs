/// <summary>
/// Train_Platform is 0, and the values from Wheat_Field to Cocoa_Farm_Field are 1 to 9.
/// </summary>
public enum StructureID	// Must have same value as BuildingID	(unless it's overridden in Game.AddStructureSourceToList()).
{
	// Don't append to DescriptionsManager.StructureEnumNames unless you intend your enum to be visible.
	Train_Platform,
	Wheat_Field,
	Vegetable_Field,
	Sheep_Field,
	Cow_Field,
	Pier,
	Zzz_Bridge,
	Orchard_Field,
	One_Way_Sign,
	Cocoa_Farm_Field,
	/// <summary>
	/// The explicit values here keep these members at fixed numbers, separate from the ones counted
	/// up above.
	/// </summary>
	Rice_Paddy_Field = 20,
	Animal_Field = 100,
	Plantable_Field = 101,
	Tree_Field = 102,
	None = 255
}
