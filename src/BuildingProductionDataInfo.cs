/*
 * Static data for a production building: timing values, produced item stacks, input requirements
 * and flags, plus helpers that turn the timing into per-day rate text and numbers for display.
 * Output and input rates both start from processTime, swapped for displayProcessTime when that is
 * positive, add additionalTime and divide by a stack quantity or requirement amount before
 * converting to a game-day rate. Rate results are memoised per item or category in private
 * dictionaries. Serialise writes the fields in a fixed order then defers to the base; Deserialise
 * reads the same order, skipping fields newer than the loaded bundle version.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

using I2.Loc;

public class BuildingProductionDataInfo : EntityDataComponentInfo {

	public float processTime;
	/// <summary>
	/// At zero or less the output display helpers show a single figure; a positive value adds a
	/// second figure after a dash, computed the same way from this time.
	/// </summary>
	public float minProcessTime = -1f;
	public float additionalTime;
	/// <summary>
	/// The JsonIgnore fields are left out of Newtonsoft JSON but are still written and read by the
	/// binary Serialise and Deserialise.
	/// </summary>
	[JsonIgnore]
	public int zzz_workerUnitCount;
	/// <summary>
	/// Starts empty, so the loops in GetItemTypesProduced and GetItemStack can run before anything
	/// is loaded.
	/// </summary>
	public List< ItemStackGroup> itemStackGroupsProduced = new List< ItemStackGroup>();
	public Game.MiscellaneousCategory miscCatProduced = Game.MiscellaneousCategory._NONE;
	public List< BuildingProductionRequirement> itemRequirements = new List< BuildingProductionRequirement>();
	public int defaultProductionBalance = 50;
	[JsonIgnore]
	public bool zzz_isStaggered;
	[JsonIgnore]
	public bool zzz_doesAnimate;
	public bool isClearanceModeAvailable;
	/// <summary>
	/// Replaces processTime in the display helpers only when positive; the default -1 leaves
	/// processTime in charge.
	/// </summary>
	public float displayProcessTime = -1f;
	public float workerProductionSpeedBoostFactor = 1f;
	public EntityDirtyType activeDirtyType;
	/// <summary>
	/// Not part of the binary encoding below; having no JsonIgnore, it is included by Newtonsoft
	/// JSON.
	/// </summary>
	public List< BuildingProductionDataInfoStorageHeightChange> storageHeightChanges;
	public bool isRatioControlAvailable = true;

	// For caching
	Dictionary< ItemID, string> cachedRateDict = new Dictionary< ItemID, string>(new ItemIDComparer());
	/// <summary>
	/// These rate caches, like the string cache above them, are never cleared, so a rate computed
	/// once for a key stays fixed even if the timing fields change afterwards.
	/// </summary>
	Dictionary< ItemID, float> cachedInputItemRateDict = new Dictionary<ItemID, float>( new ItemIDComparer());
	Dictionary< Item.Category, float> cachedInputCategoryRateDict = new Dictionary<Item.Category, float>( new ItemCategoryComparer());

	// Methods

	public BuildingProductionDataInfo () : base () {
		this.typeId = EntityDataComponent.TypeID.Building_Production;
	}

	/// <summary>
	/// Flattens every stack of every produced group into one list of item ids in group order; an id
	/// appearing in several stacks is listed once per stack.
	/// </summary>
	public List< ItemID> GetItemTypesProduced () {
		List< ItemID> outputItemIds = new List< ItemID>();

		for ( int i1 = 0, i1Count = this.itemStackGroupsProduced.Count; i1 < i1Count; i1++) {
			ItemStackGroup stackGroup = this.itemStackGroupsProduced[i1];
			for ( int i2 = 0, i2Count = stackGroup.stacks.Count; i2 < i2Count; i2++) {
				outputItemIds.Add( stackGroup.stacks[i2].itemTypeId);
			}
		}
		return outputItemIds;
	}

	public ItemStack GetItemStack (
		ItemID itemTypeId
	)
	{
		// Scans groups and stacks from the end, so when the same item id appears more than once
		// the last stack wins; returns null when no stack matches.
		for ( int i1 = this.itemStackGroupsProduced.Count-1; i1 >= 0; i1--) {
			for ( int i2 = this.itemStackGroupsProduced[i1].stacks.Count-1; i2 >= 0; i2--) {
				if ( this.itemStackGroupsProduced[i1].stacks[i2].itemTypeId == itemTypeId) {
					return this.itemStackGroupsProduced[i1].stacks[i2];
				}
			}
		}
		return null;
	}

	public string GetOutputDisplayRate (
		ItemID itemTypeId
	)
	{
		// A cache hit returns the stored text straight away, skipping the timing check below.
		if ( !this.cachedRateDict.TryGetValue( itemTypeId, out string displayText)) {
			ItemStack itemStack = this.GetItemStack( itemTypeId);

			// A non-positive processTime yields "-" and is not cached, so such items are evaluated
			// again on every call.
			if ( this.processTime > 0) {
				float processTime = this.processTime;
				if ( this.displayProcessTime > 0) {
					processTime = this.displayProcessTime;
				}

				// Example: processTime 60, additionalTime 10 and stack quantity 2 give 35 seconds
				// per item passed to ToGameDayRateFromSeconds; with minProcessTime 40 a second
				// figure from (40+10)/2 = 25 follows a dash, and the localised per-day suffix ends
				// the text.
				displayText = (
					(
						(
							(processTime + this.additionalTime) / itemStack.quantity
						).ToGameDayRateFromSeconds()
					).ToString( "0.0")
					+ (this.minProcessTime > 0 ? "-" + (( (this.minProcessTime + this.additionalTime) / itemStack.quantity).ToGameDayRateFromSeconds()).ToString( "0.0") : "")
					+ LocalizationManager.GetTranslation( "PerDayShort")
				);

				this.cachedRateDict[ itemTypeId] = displayText;
			}
			else {
				displayText = "-";
			}
		}

		return displayText;
	}

	public string GetUncachedOutputDisplayRate(
		ItemID itemTypeId,
		float factor
	) {
		string displayText;
		ItemStack itemStack = this.GetItemStack(itemTypeId);
		// The factor scales only processTime, e.g. 60 with factor 2 gives 30; a positive
		// displayProcessTime still replaces the scaled value, and minProcessTime and
		// additionalTime are used unscaled.
		float processTime = this.processTime / factor;
		
		if (processTime > 0)
		{
			float displayProcessTime = processTime;
			if (this.displayProcessTime > 0)
			{
				displayProcessTime = this.displayProcessTime;
			}

			displayText = (
				(
					(
						(displayProcessTime + this.additionalTime) / itemStack.quantity
					).ToGameDayRateFromSeconds()
				).ToString("0.0")

				+ (this.minProcessTime > 0
					? "-" + ((
							(this.minProcessTime + this.additionalTime) / itemStack.quantity).ToGameDayRateFromSeconds()
						).ToString("0.0")
					: "")
				
				+ LocalizationManager.GetTranslation("PerDayShort")
			);
		}
		else
		{
			displayText = "-";
		}

		return displayText;
	}

	/// <summary>
	/// Returns the amount of the first requirement whose item id matches, or 1 when none does, so
	/// GetInputDisplayRate still has a divisor for unlisted items.
	/// </summary>
	public int GetInputItemAmount ( ItemID itemTypeId) {
		foreach ( var r in this.itemRequirements) {
			if ( r.itemTypeId == itemTypeId) {
				return r.amount;
			}
		}
		return 1;
	}
	/// <summary>
	/// Same lookup keyed on the requirement's category instead of its item id.
	/// </summary>
	public int GetInputItemAmount ( Item.Category itemCategory) {
		foreach ( var r in this.itemRequirements) {
			if ( r.itemCategory == itemCategory) {
				return r.amount;
			}
		}
		return 1;
	}

	public float GetInputDisplayRate ( ItemID itemTypeId) {
		// Unlike the output rate, no processTime check is made, so a zero or negative time is
		// still converted and cached. Example: processTime 60, additionalTime 0 and amount 3 give
		// 20 seconds per item before conversion.
		if ( !this.cachedInputItemRateDict.TryGetValue( itemTypeId, out float displayRate)) {
			int itemAmount = this.GetInputItemAmount( itemTypeId);

			float processTime = this.processTime;
			if ( this.displayProcessTime > 0) {
				processTime = this.displayProcessTime;
			}

			displayRate = ( (processTime + this.additionalTime) / itemAmount).ToGameDayRateFromSeconds();
			this.cachedInputItemRateDict[ itemTypeId] = displayRate;
		}

		return displayRate;
	}

	public float GetInputDisplayRate ( Item.Category itemCategory) {
		if ( !this.cachedInputCategoryRateDict.TryGetValue( itemCategory, out float displayRate)) {
			int itemAmount = this.GetInputItemAmount( itemCategory);

			float processTime = this.processTime;
			if ( this.displayProcessTime > 0) {
				processTime = this.displayProcessTime;
			}

			displayRate = ( (processTime + this.additionalTime) / itemAmount).ToGameDayRateFromSeconds();
			this.cachedInputCategoryRateDict[ itemCategory] = displayRate;
		}

		return displayRate;
	}

	public override int Serialise (
		byte[] buffer, int offset
	)
	{
		// The write order is the wire format: Deserialise must read these fields in this exact
		// sequence, and the base fields follow all of them.
		offset = DataEncoder.Encode( this.processTime, buffer, offset);
		offset = DataEncoder.Encode( this.minProcessTime, buffer, offset);
		offset = DataEncoder.Encode( this.additionalTime, buffer, offset);
		offset = DataEncoder.Encode( this.zzz_workerUnitCount, buffer, offset);
		offset = DataEncoder.EncodeList< ItemStackGroup>( this.itemStackGroupsProduced, buffer, offset);
		offset = DataEncoder.Encode( this.miscCatProduced, buffer, offset);
		offset = DataEncoder.EncodeList< BuildingProductionRequirement>( this.itemRequirements, buffer, offset);
		offset = DataEncoder.Encode( this.defaultProductionBalance, buffer, offset);
		offset = DataEncoder.Encode( this.zzz_isStaggered, buffer, offset);
		offset = DataEncoder.Encode( this.zzz_doesAnimate, buffer, offset);
		offset = DataEncoder.Encode( this.isClearanceModeAvailable, buffer, offset);
		offset = DataEncoder.Encode( this.displayProcessTime, buffer, offset);
		offset = DataEncoder.Encode( this.workerProductionSpeedBoostFactor, buffer, offset);
		offset = DataEncoder.Encode( this.activeDirtyType, buffer, offset);
		offset = DataEncoder.Encode( this.isRatioControlAvailable, buffer, offset);
		return base.Serialise( buffer, offset);
	}

	public override int Deserialise (
		byte[] buffer, int offset
	)
	{
		offset = DataEncoder.Decode( out this.processTime, buffer, offset);
		offset = DataEncoder.Decode( out this.minProcessTime, buffer, offset);
		offset = DataEncoder.Decode( out this.additionalTime, buffer, offset);
		// Each version check keeps older bundles readable: a field added later is read only when
		// the loaded bundle version is at least the given number, otherwise it keeps its initial
		// value, such as workerProductionSpeedBoostFactor 1 or isRatioControlAvailable true.
		if ( Game.instance.currentBundleVersion >= 161) {
			offset = DataEncoder.Decode( out this.zzz_workerUnitCount, buffer, offset);
		}
		offset = DataEncoder.DecodeList< ItemStackGroup>( out this.itemStackGroupsProduced, buffer, offset);
		if ( Game.instance.currentBundleVersion >= 92) {
			offset = DataEncoder.Decode( out this.miscCatProduced, buffer, offset);
		}
		offset = DataEncoder.DecodeList< BuildingProductionRequirement>( out this.itemRequirements, buffer, offset);
		offset = DataEncoder.Decode( out this.defaultProductionBalance, buffer, offset);
		offset = DataEncoder.Decode( out this.zzz_isStaggered, buffer, offset);
		offset = DataEncoder.Decode( out this.zzz_doesAnimate, buffer, offset);
		if ( Game.instance.currentBundleVersion >= 932) {
			offset = DataEncoder.Decode( out this.isClearanceModeAvailable, buffer, offset);
		}

		if ( Game.instance.currentBundleVersion >= 939) {
			offset = DataEncoder.Decode( out this.displayProcessTime, buffer, offset);
		}

		if ( Game.instance.currentBundleVersion >= 941) {
			offset = DataEncoder.Decode( out this.workerProductionSpeedBoostFactor, buffer, offset);
		}

		if ( Game.instance.currentBundleVersion >= 1079) {
			offset = DataEncoder.Decode( out this.activeDirtyType, buffer, offset);
		}

		if ( Game.instance.currentBundleVersion >= 1316) {
			offset = DataEncoder.Decode( out this.isRatioControlAvailable, buffer, offset);
		}

		return base.Deserialise( buffer, offset);
	}

}
