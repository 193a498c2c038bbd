/// <summary>
/// One sample of the simulation taken for a multiplayer sync check: the sampled units' uids and
/// positions and the sampled items' uids and last storage ticks, in the slot order
/// Game.GetSyncCheckDataV2 fills (player index * count + slot). Host and client compare their
/// samples of the same tick slot by slot.
/// </summary>
public class SyncCheckData
{
    public int[] unitUIds;
    public int[] unitPosXs;
    public int[] unitPosYs;
    public int[] itemUIds;
    public int[] itemLastCurrentStorageAddedTicks;
}
