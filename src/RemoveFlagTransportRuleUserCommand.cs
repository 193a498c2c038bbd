/*
 * Removes a transport rule for one item type from either a flag or a building's outgoing rules.
 * Process chooses the target by which uid is non-negative, checking the flag first, and fails only
 * when the chosen entity can't be found. Deserialise reads the building uid only for bundle
 * versions at or above 436, while Serialise always writes it.
 */
using ProtoBuf;

[ProtoContract(SkipConstructor = true)]
public class RemoveFlagTransportRuleUserCommand : UserCommand
{
    public override byte byteTypeId { get { return 20; } set { } }

    /// <summary>
    /// Both uids use -1 for "not given".
    /// </summary>
    private int flagUId = -1;
    private int zzz_buildingUId = -1;
    private ItemID itemTypeId;
    private TransportRuleType transportRuleType;

    public RemoveFlagTransportRuleUserCommand() { }

    public RemoveFlagTransportRuleUserCommand(Flag flag, Building building, ItemID itemTypeId, TransportRuleType transportRuleType)
    {
        this.flagUId = flag != null ? flag.uid : -1;
        this.zzz_buildingUId = building != null ? building.uid : -1;
        this.itemTypeId = itemTypeId;
        this.transportRuleType = transportRuleType;
    }

    public override bool Process()
    {
        // The flag takes precedence: with flagUId 7 and zzz_buildingUId 12, only flag 7's rule is
        // removed and the building is never looked up.
        if (this.flagUId > -1)
        {
            Flag flag = Game.instance.GetEntityByUId<Flag>(this.flagUId);
            if (flag == null)
            {
                return false;
            }

            flag.RemoveTransportRule(this.itemTypeId, this.transportRuleType);
        }
        else if (this.zzz_buildingUId > -1)
        {
            Building building = Game.instance.GetEntityByUId<Building>(this.zzz_buildingUId);
            if (building == null)
            {
                return false;
            }

            // For a building, the rule is always removed from the outgoing set; no direction is
            // carried by this command.
            building.RemoveOutgoingTransportRule(this.itemTypeId, this.transportRuleType);
        }

        // Also reached when both uids are -1, in which case nothing is removed.
        return true;
    }

    public override string ToString()
    {
        return ReusableData.FormatString(
            "{0} - flagUId: {1}, itemTypeId: {2}, transportRuleType: {3}",
            base.ToString(),
            this.flagUId,
            this.itemTypeId,
            this.transportRuleType);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.flagUId, buffer, offset);
        offset = DataEncoder.Encode(this.zzz_buildingUId, buffer, offset);
        offset = DataEncoder.Encode(this.itemTypeId, buffer, offset);
        offset = DataEncoder.Encode(this.transportRuleType, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.flagUId, buffer, offset);
        // Older buffers don't contain the building uid, so reading must be skipped for them to
        // keep the following fields aligned.
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 436) offset = DataEncoder.Decode(out this.zzz_buildingUId, buffer, offset);
        offset = DataEncoder.Decode(out this.itemTypeId, buffer, offset);
        offset = DataEncoder.Decode(out this.transportRuleType, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
