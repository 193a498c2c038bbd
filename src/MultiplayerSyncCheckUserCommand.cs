/*
 * Checks a snapshot of unit UIDs, unit positions and item storage ticks carried by the command
 * against the snapshot stored in Game.instance.multiplayerSyncCheckDataDict under the same tick.
 * The constructor or Deserialise fills tick and the five arrays. Process then takes the stored
 * SyncCheckData out of the dictionary and compares each array in turn, logging every mismatch. On
 * any mismatch it hands both snapshots to GameNetworkManager.RegisterClientDesync. Serialise and
 * Deserialise walk the fields in one fixed order, and the two export methods render a snapshot as
 * comma-separated text.
 */
using System.Text;
using MiroRix.Network;
using UnityEngine;

public class MultiplayerSyncCheckUserCommand : UserCommand
{
    /// <summary>
    /// Game tick the snapshot belongs to; Process uses it as the key for finding the stored
    /// snapshot.
    /// </summary>
    private int tick;

    /// <summary>
    /// unitUIds, unitPosXs and unitPosYs are read together by index: the position mismatch logs and
    /// the export strings pair element i of each position array with unitUIds[i].
    /// </summary>
    private int[] unitUIds;

    private int[] unitPosXs;

    private int[] unitPosYs;

    private int[] itemUIds;
    /// <summary>
    /// Compared against the stored snapshot in its own pass; a difference there is logged as item
    /// mismatch B.
    /// </summary>
    private int[] itemLastCurrentStorageAddedTicks;


    /// <summary>
    /// Serialise never writes this and Deserialise never reads it, so an instance built through
    /// Deserialise keeps false and runs the full comparison; only a locally constructed command
    /// given true skips it.
    /// </summary>
    private bool isHost;

    /// <summary>
    /// Fixed type id 160; the empty setter discards any assignment, so the value can't change.
    /// </summary>
    public override byte byteTypeId { get => 160; set { } }

    /// <summary>
    /// Leaves tick at 0 and every array null until Deserialise fills them.
    /// </summary>
    public MultiplayerSyncCheckUserCommand()
    {
    }

    /// <summary>
    /// Arrays are stored by reference, not copied, so later changes to the caller's arrays show up
    /// in this command.
    /// </summary>
    public MultiplayerSyncCheckUserCommand(int tick, int[] unitUIds, int[] unitPosXs, int[] unitPosYs, int[] itemUIds,
        int[] itemLastCurrentStorageAddedTicks, bool isHost)
    {
        this.tick = tick;
        this.unitUIds = unitUIds;
        this.unitPosXs = unitPosXs;
        this.unitPosYs = unitPosYs;
        this.itemUIds = itemUIds;
        this.itemLastCurrentStorageAddedTicks = itemLastCurrentStorageAddedTicks;
        this.isHost = isHost;
    }

    public override bool Process()
    {
        // A host-flagged command succeeds at once without touching the dictionary, so any entry
        // stored for its tick stays in place.
        if (isHost)
        {
            return true;
        }

        // A local game has no remote snapshot to compare, so the check passes without reading the
        // dictionary.
        if (Game.instance.networkMode == Game.NetworkMode.LOCAL)
        {
            return true;
        }

        // Remove both fetches and deletes the stored snapshot, so each tick is compared at most
        // once; a command whose tick has no stored entry, including a repeat for an already
        // checked tick, makes Process return false.
        if (!Game.instance.multiplayerSyncCheckDataDict.Remove(tick, out SyncCheckData storedSyncCheckData))
        {
            return false;
        }

        // Stays true only if every length and element check below passes; each of the five blocks
        // runs even after an earlier one failed, so one call logs mismatches across all arrays,
        // not just the first.
        var syncPassed = true;

        // On a length difference the element loop is skipped, because indexing by the longer
        // length would run past the end of the shorter array.
        if (storedSyncCheckData.unitUIds.Length != unitUIds.Length)
        {
            Debug.LogFormat("DESYNC!!! [{0}] unitUIds Length don't match! host: {1}, local: {2}", tick,
                storedSyncCheckData.unitUIds.Length, unitUIds.Length);
            syncPassed = false;
        }
        else
        {
            // Stops at the first differing index: for host [4,7,9] and local [4,8,9] only index 1
            // is logged, and index 2 isn't inspected.
            for (var i = 0; i < unitUIds.Length; i++)
            {
                if (unitUIds[i] != storedSyncCheckData.unitUIds[i])
                {
                    syncPassed = false;
                    Debug.LogFormat("DESYNC!!! [{0}] Unit UID[{1}] mismatch, host:{2}, local:{3}", Game.instance.gameTick,
                        i, storedSyncCheckData.unitUIds[i], unitUIds[i]);
                    break;
                }
            }
        }

        // The position checks follow the same pattern, and their logs also print unitUIds[i] so
        // the differing unit can be identified.
        if (storedSyncCheckData.unitPosXs.Length != unitPosXs.Length)
        {
            Debug.LogFormat("DESYNC!!! [{0}] unitPosXs Length don't match! host: {1}, local: {2}", tick,
                storedSyncCheckData.unitPosXs.Length, unitPosXs.Length);
            syncPassed = false;
        }
        else
        {
            for (var i = 0; i < unitPosXs.Length; i++)
            {
                if (unitPosXs[i] != storedSyncCheckData.unitPosXs[i])
                {
                    syncPassed = false;
                    Debug.LogFormat("DESYNC!!! [{0}] Unit PosX[{1}] mismatch, host:{2}, local:{3}, unit uid: {4}",
                        Game.instance.gameTick, i, storedSyncCheckData.unitPosXs[i], unitPosXs[i], unitUIds[i]);
                    break;
                }
            }
        }

        if (storedSyncCheckData.unitPosYs.Length != unitPosYs.Length)
        {
            Debug.LogFormat("DESYNC!!! [{0}] unitPosYs Length don't match! host: {1}, local: {2}", tick,
                storedSyncCheckData.unitPosYs.Length, unitPosYs.Length);
            syncPassed = false;
        }
        else
        {
            for (var i = 0; i < unitPosYs.Length; i++)
            {
                if (unitPosYs[i] != storedSyncCheckData.unitPosYs[i])
                {
                    syncPassed = false;
                    Debug.LogFormat("DESYNC!!! [{0}] Unit PosY[{1}] mismatch, host:{2}, local:{3}, unit uid: {4}",
                        Game.instance.gameTick, i, storedSyncCheckData.unitPosYs[i], unitPosYs[i], unitUIds[i]);
                    break;
                }
            }
        }

        if (storedSyncCheckData.itemUIds.Length != itemUIds.Length)
        {
            Debug.LogFormat("DESYNC!!! [{0}] itemUIds Length don't match! host: {1}, local: {2}", tick,
                storedSyncCheckData.itemUIds.Length, itemUIds.Length);
            syncPassed = false;
        }
        else
        {
            for (var i = 0; i < itemUIds.Length; i++)
            {
                if (itemUIds[i] != storedSyncCheckData.itemUIds[i])
                {
                    syncPassed = false;
                    Debug.LogFormat("DESYNC!!! [{0}] Item UID[{1}] mismatch A, host:{2}, local:{3}", Game.instance.gameTick,
                        i, storedSyncCheckData.itemUIds[i], itemUIds[i]);
                    break;
                }
            }
        }

        if (storedSyncCheckData.itemLastCurrentStorageAddedTicks.Length != itemLastCurrentStorageAddedTicks.Length)
        {
            Debug.LogFormat("DESYNC!!! [{0}] itemLastCurrentStorageAddedTicks Length don't match! host: {1}, local: {2}",
                tick, storedSyncCheckData.itemLastCurrentStorageAddedTicks.Length,
                itemLastCurrentStorageAddedTicks.Length);
            syncPassed = false;
        }
        else
        {
            for (var i = 0; i < itemLastCurrentStorageAddedTicks.Length; i++)
            {
                if (itemLastCurrentStorageAddedTicks[i] != storedSyncCheckData.itemLastCurrentStorageAddedTicks[i])
                {
                    syncPassed = false;
                    Debug.LogFormat("DESYNC!!! [{0}] Item UID[{1}] mismatch B, host:{2}, local:{3}",
                        Game.instance.gameTick, i, storedSyncCheckData.itemLastCurrentStorageAddedTicks[i],
                        itemLastCurrentStorageAddedTicks[i]);
                    break;
                }
            }
        }

        // A pass only logs; the stored dictionary entry was already removed above, and nothing
        // else changes.
        if (syncPassed)
        {
            Debug.LogFormat("#MULTIPLAYER SYNC CHECK# [{0}] Client Has Passed!", Game.instance.gameTick);
        }
        else
        {
            // Repacks the received arrays as a SyncCheckData so RegisterClientDesync gets both
            // snapshots in the same shape, the stored one first and the received one second.
            var clientSyncCheckData = new SyncCheckData();
            clientSyncCheckData.unitUIds = unitUIds;
            clientSyncCheckData.unitPosXs = unitPosXs;
            clientSyncCheckData.unitPosYs = unitPosYs;
            clientSyncCheckData.itemUIds = itemUIds;
            clientSyncCheckData.itemLastCurrentStorageAddedTicks = itemLastCurrentStorageAddedTicks;
            GameNetworkManager.instance.RegisterClientDesync(storedSyncCheckData, clientSyncCheckData);
        }

        // Returns true whenever a stored snapshot was found, whether or not the comparison passed;
        // a desync is reported through RegisterClientDesync, not through the return value.
        return true;
    }

    /// <summary>
    /// Renders the given snapshot rather than this command's fields. Unit UIDs and bracketed
    /// UID:X,Y entries share one line, so UIDs [3,5] with X [10,11] and Y [2,4] give
    /// "3,5,[3]:10,2,[5]:11,4,". Item UIDs and storage ticks each follow under their own heading.
    /// Every value ends in a comma, including the last.
    /// </summary>
    public string GetSyncCheckDataExportStr(SyncCheckData syncCheckData)
    {
        var stringBuilder = new StringBuilder();

        stringBuilder.AppendLine();
        stringBuilder.AppendLine("Units:");
        foreach (var unitId in syncCheckData.unitUIds)
        {
            stringBuilder.Append(unitId);
            stringBuilder.Append(",");
        }

        // Reads unitPosXs and unitPosYs at every index of unitUIds, so both must be at least as
        // long as unitUIds.
        for (var i = 0; i < syncCheckData.unitUIds.Length; i++)
        {
            stringBuilder.AppendFormat("[{0}]:{1},{2}", syncCheckData.unitUIds[i],
                syncCheckData.unitPosXs[i], syncCheckData.unitPosYs[i]);
            stringBuilder.Append(",");
        }

        stringBuilder.AppendLine();
        stringBuilder.AppendLine("Item UIDs:");
        foreach (var itemUId in syncCheckData.itemUIds)
        {
            stringBuilder.Append(itemUId);
            stringBuilder.Append(",");
        }

        stringBuilder.AppendLine();

        stringBuilder.AppendLine("Item LastStorageTicks:");
        foreach (var storageTick in syncCheckData.itemLastCurrentStorageAddedTicks)
        {
            stringBuilder.Append(storageTick);
            stringBuilder.Append(",");
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Same layout as GetSyncCheckDataExportStr, built from this command's own arrays.
    /// </summary>
    public string GetExportStr()
    {
        var stringBuilder = new StringBuilder();

        stringBuilder.AppendLine();

        stringBuilder.AppendLine("Units:");
        foreach (var unitId in unitUIds)
        {
            stringBuilder.Append(unitId);
            stringBuilder.Append(",");
        }

        for (var i = 0; i < unitUIds.Length; i++)
        {
            stringBuilder.AppendFormat("[{0}]:{1},{2}", unitUIds[i], unitPosXs[i], unitPosYs[i]);
            stringBuilder.Append(",");
        }

        stringBuilder.AppendLine();

        stringBuilder.AppendLine("Item UIDs:");
        foreach (var itemUId in itemUIds)
        {
            stringBuilder.Append(itemUId);
            stringBuilder.Append(",");
        }

        stringBuilder.AppendLine();

        stringBuilder.AppendLine("Item LastStorageTicks:");
        foreach (var storageTick in itemLastCurrentStorageAddedTicks)
        {
            stringBuilder.Append(storageTick);
            stringBuilder.Append(",");
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Each encoder returns the offset just past what it wrote, which feeds the next call; the
    /// fields go before the base fields, and Deserialise must read them in exactly this order.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(tick, buffer, offset);
        offset = DataEncoder.EncodeNullable(unitUIds, buffer, offset);
        offset = DataEncoder.EncodeNullable(unitPosXs, buffer, offset);
        offset = DataEncoder.EncodeNullable(unitPosYs, buffer, offset);
        offset = DataEncoder.EncodeNullable(itemUIds, buffer, offset);
        offset = DataEncoder.EncodeNullable(itemLastCurrentStorageAddedTicks, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    /// <summary>
    /// Mirrors Serialise field for field; the returned offset is where the next reader continues.
    /// </summary>
    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out tick, buffer, offset);
        offset = DataEncoder.DecodeNullable(out unitUIds, buffer, offset);
        offset = DataEncoder.DecodeNullable(out unitPosXs, buffer, offset);
        offset = DataEncoder.DecodeNullable(out unitPosYs, buffer, offset);
        offset = DataEncoder.DecodeNullable(out itemUIds, buffer, offset);
        offset = DataEncoder.DecodeNullable(out itemLastCurrentStorageAddedTicks, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
