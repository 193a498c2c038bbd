/*
 * Records unit positions and item storage ticks so that a replay can detect divergence. During
 * replay it compares those values with the running game and logs the first difference found in
 * each list. It has no effect in live play. Each field is a nullable array, and Deserialise
 * chooses between three wire layouts depending on the bundle version of the data.
 */
using System;
using UnityEngine;

public class SyncCheckUserCommand : UserCommand
{
    /// <summary>
    /// The getter always reports Sync_Check and the setter discards assignments, so this command's
    /// type cannot be changed through byteTypeId.
    /// </summary>
    public override byte byteTypeId {
		get => (byte)UserCommand.Type.Sync_Check;
		set { }
	}

    /// <summary>
    /// These are parallel arrays. Index i of unitUIds pairs with index i of unitPosXs and
    /// unitPosYs, and index i of itemUIds pairs with index i of itemLastCurrentStorageAddedTicks.
    /// An id of -1 is skipped.
    /// </summary>
    int[] unitUIds;
    int[] unitPosXs;
    int[] unitPosYs;
    int[] itemUIds;
    int[] itemLastCurrentStorageAddedTicks;

    public SyncCheckUserCommand() { }
    public SyncCheckUserCommand(int[] unitUIds, int[] unitPosXs, int[] unitPosYs, int[] itemUIds, int[] itemLastCurrentStorageAddedTicks)
    {
        this.unitUIds = unitUIds;
        this.unitPosXs = unitPosXs;
        this.unitPosYs = unitPosYs;
        this.itemUIds = itemUIds;
        this.itemLastCurrentStorageAddedTicks = itemLastCurrentStorageAddedTicks;
    }

    /// <summary>
    /// Reports success without touching the game, because the comparison happens only in
    /// ProcessReplay.
    /// </summary>
    public override bool Process()
    {
        return true;
    }

    public override void ProcessReplay()
    {

		// Positions are compared after flooring, so a recorded 12 matches a current x of 12.7 but
		// not 13.0, and -0.3 floors to -1. The first missing or moved unit is logged and ends the
		// unit scan, but the item scan still runs.
		for (int i = 0; unitUIds != null && i < unitUIds.Length; i++)
		{
			var uid = unitUIds[i];
			if (uid != -1)
			{

				var entity = Game.instance.GetEntityByUId<Unit>(uid);

				if (entity == null)
				{
					Debug.LogErrorFormat("DESYNC!!! [{0}] Unit ID is not unit: {1}", Game.instance.gameTick, uid);
					break;
				}

				if (Mathf.FloorToInt(entity.locomotorData.pos2.x) != unitPosXs[i] || Mathf.FloorToInt(entity.locomotorData.pos2.y) != unitPosYs[i])
				{
					Debug.LogErrorFormat("DESYNC!!! [{0}] Unit is not at same position, now: {1}, recorded: {2}, {3}, unit: {4}", Game.instance.gameTick, entity.locomotorData.pos2, unitPosXs[i], unitPosYs[i], entity);
					break;
				}
			}
		}
		// Items are matched on the tick their current storage was last set, and the first mismatch
		// ends this scan. A missing item also logs the whole recorded id list.
		for(int i = 0; itemUIds != null && i < itemUIds.Length; i++)
		{
			var uid = itemUIds[i];
			if (uid != -1)
			{
				var item = Game.instance.GetEntityByUId<Item>(uid);

				if (item == null)
				{
					Debug.LogErrorFormat("DESYNC!!! [{0}] Item ID is not item: {1}", Game.instance.gameTick, uid);
					Debug.LogErrorFormat("DESYNC!!! [{0}] Item IDs: {1}", Game.instance.gameTick, itemUIds.PrintInlineList() );
					break;
				}

				if (item.lastCurrentStorageSetTick != itemLastCurrentStorageAddedTicks[i])
				{
					Debug.LogErrorFormat("DESYNC!!! [{0}] Item does not have same last currentStorageAddedTick, now: {1}, recorded: {2}, item: {3}", Game.instance.gameTick, item.lastCurrentStorageSetTick, itemLastCurrentStorageAddedTicks[i], item);
					break;
				}

			}
		}

	}

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.EncodeNullable(unitUIds, buffer, offset);
        offset = DataEncoder.EncodeNullable(unitPosXs, buffer, offset);
        offset = DataEncoder.EncodeNullable(unitPosYs, buffer, offset);
        offset = DataEncoder.EncodeNullable(itemUIds, buffer, offset);
        offset = DataEncoder.EncodeNullable(itemLastCurrentStorageAddedTicks, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
    	// Data below version 985 holds one string, which is read and dropped; every array stays
    	// null, so ProcessReplay checks nothing. Versions 985 and 986 use the plain array
    	// encoding. Later data uses the nullable form that Serialise writes.
    	if (CoreManager.instance.currentDeserialiseBundleVersion < 985)
    	{
			string val;
			offset = DataEncoder.Decode(out val, buffer, offset);
		}
		else if (CoreManager.instance.currentDeserialiseBundleVersion <= 986)
		{
			offset = DataEncoder.Decode(out unitUIds, buffer, offset);
			offset = DataEncoder.Decode(out unitPosXs, buffer, offset);
			offset = DataEncoder.Decode(out unitPosYs, buffer, offset);
			offset = DataEncoder.Decode(out itemUIds, buffer, offset);
			offset = DataEncoder.Decode(out itemLastCurrentStorageAddedTicks, buffer, offset);
		}
		else
		{
			offset = DataEncoder.DecodeNullable(out unitUIds, buffer, offset);
			offset = DataEncoder.DecodeNullable(out unitPosXs, buffer, offset);
			offset = DataEncoder.DecodeNullable(out unitPosYs, buffer, offset);
			offset = DataEncoder.DecodeNullable(out itemUIds, buffer, offset);
			offset = DataEncoder.DecodeNullable(out itemLastCurrentStorageAddedTicks, buffer, offset);
        }
        return base.Deserialise(buffer, offset);
    }
}
