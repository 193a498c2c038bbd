/*
 * Sends four item-type lists for a flag, two blacklists and two whitelists. Process passes all
 * four to the flag's SetTransportRules in a single call. The flag is looked up by uid only when
 * Process or GetFocusLayer runs, and Process returns false if it no longer exists. Serialise
 * writes the uid and then the four sets in a fixed order before the base fields, and Deserialise
 * reads them back in that order.
 */
using System.Collections.Generic;

public class ChangeFlagSettingsUserCommand : UserCommand
{
	/// <summary>
	/// Stays -1 when the constructor receives a null flag.
	/// </summary>
	private int flagUId = -1;
	private HashSet<ItemID> blacklistItemTypeIdHash;
    private HashSet<ItemID> blacklistExcStorageItemTypeIdHash;
	private HashSet<ItemID> whitelistItemTypeIdHash;
	private HashSet<ItemID> whitelistStorageOnlyItemTypeIdHash;

    public override byte byteTypeId { get { return Guid; } set { } } // Do nothing, only a getter is implemented

    public ChangeFlagSettingsUserCommand()
	{
	}

	public ChangeFlagSettingsUserCommand(Flag flag, HashSet<ItemID> blacklistItemTypeIdHash, HashSet<ItemID> blacklistExcStorageItemTypeIdHash, HashSet<ItemID> whitelistItemTypeIdHash, HashSet<ItemID> whitelistStorageOnlyItemTypeIdHash)
	{
		// A null flag is accepted; only the uid is skipped. The four sets must still be non-null,
		// because the HashSet copy constructor throws on null.
		if (flag != null)
		{
			this.flagUId = flag.uid;
		}
		// Copies keep later edits to the caller's sets out of the command.
		this.blacklistItemTypeIdHash = new HashSet<ItemID>(blacklistItemTypeIdHash);
        this.blacklistExcStorageItemTypeIdHash = new HashSet<ItemID>(blacklistExcStorageItemTypeIdHash);
        this.whitelistItemTypeIdHash = new HashSet<ItemID>(whitelistItemTypeIdHash);
        this.whitelistStorageOnlyItemTypeIdHash = new HashSet<ItemID>(whitelistStorageOnlyItemTypeIdHash);
    }

    public override bool Process()
    {
        Flag entity = Game.instance.GetEntityByUId<Flag>(flagUId);

        if (entity == null)
            return false;

        // The command's own set instances are passed, not fresh copies.
        entity.SetTransportRules(this.blacklistItemTypeIdHash, this.blacklistExcStorageItemTypeIdHash, this.whitelistItemTypeIdHash, this.whitelistStorageOnlyItemTypeIdHash);

        return true;
    }

    public override FloorTileLayer GetFocusLayer()
    {
		// Returns null when the flag is gone, instead of throwing.
		return Game.instance.GetEntityByUId<Flag>(this.flagUId)?.occupierData.mainBaseLayer;
    }

    public override string ToString()
    {
         // A null set prints as "-".
         return string.Format("{0} - flagUId: {1}, blacklistItemTypeIdHash: {2}, blacklistExcStorageItemTypeIdHash: {3}, whitelistItemTypeIdHash: {4}, whitelistStorageOnlyItemTypeIdHash: {5}", base.ToString(), flagUId, blacklistItemTypeIdHash != null ? blacklistItemTypeIdHash.PrintInlineList() : "-", blacklistExcStorageItemTypeIdHash != null ? blacklistExcStorageItemTypeIdHash.PrintInlineList() : "-", whitelistItemTypeIdHash != null ? whitelistItemTypeIdHash.PrintInlineList() : "-", whitelistStorageOnlyItemTypeIdHash != null ? whitelistStorageOnlyItemTypeIdHash.PrintInlineList() : "-");
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // Order must match Deserialise, because each call returns the offset for the next one.
        offset = DataEncoder.Encode(flagUId, buffer, offset);
        offset = DataEncoder.Encode(blacklistItemTypeIdHash, buffer, offset);
        offset = DataEncoder.Encode(blacklistExcStorageItemTypeIdHash, buffer, offset);
        offset = DataEncoder.Encode(whitelistItemTypeIdHash, buffer, offset);
		offset = DataEncoder.Encode(whitelistStorageOnlyItemTypeIdHash, buffer, offset);

		// we need this line to base the serialisation of the base class UserCommand as well
		offset = base.Serialise(buffer, offset);
        return offset;
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out flagUId, buffer, offset);
        offset = DataEncoder.Decode(out blacklistItemTypeIdHash, buffer, offset);
        offset = DataEncoder.Decode(out blacklistExcStorageItemTypeIdHash, buffer, offset);
        offset = DataEncoder.Decode(out whitelistItemTypeIdHash, buffer, offset);
        offset = DataEncoder.Decode(out whitelistStorageOnlyItemTypeIdHash, buffer, offset);

        // we need this line to base the serialisation of the base class UserCommand as well
        offset = base.Deserialise(buffer, offset);
        return offset;
    }

    public const byte Guid = 117;
}
