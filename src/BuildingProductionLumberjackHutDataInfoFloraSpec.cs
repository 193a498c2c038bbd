/*
 * Pairs a flora type id with the item stacks it yields, using the non-nullable list encoding for
 * the stacks, unlike the nullable lists in the forestry specs.
 */
using System.Collections.Generic;

public class BuildingProductionLumberjackHutDataInfoFloraSpec : ISerialisable {

	public FloraID floraTypeId;
	public List<ItemStack> outputItemStacks;

	public int Serialise (byte[] buffer, int offset) {
		offset = DataEncoder.Encode( this.floraTypeId, buffer, offset);
		offset = DataEncoder.EncodeList<ItemStack>( this.outputItemStacks, buffer, offset);
		return offset;
	}

	public int Deserialise (byte[] buffer, int offset) {
		offset = DataEncoder.Decode( out this.floraTypeId, buffer, offset);
		offset = DataEncoder.DecodeList<ItemStack>( out this.outputItemStacks, buffer, offset);
		return offset;
	}

}
