/*
 * Tracks which train entities occupy a signal block and keeps a first-in, first-out queue of
 * trains waiting to enter it. A train counts as blocked when any occupant belongs to a different
 * train. Each removal of an occupant releases one waiting train through OnTrackOpened. On load,
 * Deserialise keeps only the entity uids, and OnPostDeserialise must run once those entities exist
 * so it can turn the uids back into objects; any uid that does not resolve is dropped.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrainSignalBlock : ISerialisable
{
    private HashSet<TrainEntity> occupyingTrainEntities = new HashSet<TrainEntity>();
    private Queue<Train> blockedTrainQueue = new Queue<Train>();
    public int uid;

    // Used only in deserialisation, storing this until we have got the actual full reference
    private HashSet<int> ppOccupyingTrainEntityUIds;
    private Queue<int> ppBlockedTrainQueueUIds;

    public void OnCreation(int uid)
    {
        this.uid = uid;
    }

    public void OnPostDeserialise()
    {
        if (ppOccupyingTrainEntityUIds != null)
        {
            foreach (var oeud in ppOccupyingTrainEntityUIds)
            {
                TrainEntity trainEntity = Game.instance.GetEntityByUId<TrainEntity>(oeud);
                if (trainEntity != null)
                {
                    occupyingTrainEntities.Add(trainEntity);
                }
            }
        }

        if (ppBlockedTrainQueueUIds != null)
        {
            foreach (var obtqud in ppBlockedTrainQueueUIds)
            {
                Train blockedTrain = Game.instance.GetEntityByUId<Train>(obtqud);
                if (blockedTrain != null)
                {
                    blockedTrainQueue.Enqueue(blockedTrain);
                }
            }
        }
    }

    /// <summary>
    /// Adds to whatever the block already holds rather than replacing it. Duplicate occupants
    /// collapse in the HashSet, but a train already in the queue is queued a second time.
    /// </summary>
    public void PostDeserialiseProcessTrainSignalBlock(HashSet<TrainEntity> presetOccupyingTrainEntities, Queue<Train> presetBlockedTrainQueue)
    {
        foreach (var toe in presetOccupyingTrainEntities)
        {
            occupyingTrainEntities.Add(toe);
        }
        foreach (var btq in presetBlockedTrainQueue)
        {
            blockedTrainQueue.Enqueue(btq);
        }
    }

    public void AddOccupyingTrainEntity(TrainEntity trainEntity)
    {
        occupyingTrainEntities.Add(trainEntity);
    }

    public void RemoveOccupyingTrainEntity(TrainEntity trainEntity)
    {
        occupyingTrainEntities.Remove(trainEntity);
        // Only one waiting train is dequeued per removal, and this happens even if the removed
        // entity was not an occupant or other occupants remain. A destroyed train is still taken
        // off the queue but is not notified.
        if (blockedTrainQueue != null && blockedTrainQueue.Count > 0)
        {
            var train = blockedTrainQueue.Dequeue();
            if(!train.isDestroyed)
            {
                train.OnTrackOpened();
            }
        }
    }

    public void QueueBlockedTrain(Train train)
    {
        if (blockedTrainQueue == null)
        {
            blockedTrainQueue = new Queue<Train>();
        }
        blockedTrainQueue.Enqueue(train);
    }

    /// <summary>
    /// An empty block is never blocked. Example: if the occupants belong to train A, A gets false
    /// and train B gets true.
    /// </summary>
    public bool IsBlocked(Train checkTrain)
    {
        foreach (var og in occupyingTrainEntities)
        {
            // We are only blocked if the occupying train isn't one we belong to.  We should always be able to enter the blockage of a train that is directly in front of us
            if (og.parentTrain != checkTrain)
            {
                return true;
            }
        }

        return false;
    }

    public override string ToString()
    {
        return ReusableData.FormatString(
            "TrainSignal - occupyingTrainEntities:{0}",
            occupyingTrainEntities.PrintList()
             );
    }

    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(uid, buffer, offset);
        offset = DataEncoder.EncodeEntities<TrainEntity>(this.occupyingTrainEntities, buffer, offset);
        offset = DataEncoder.EncodeEntities<Train>(this.blockedTrainQueue, buffer, offset);
        return offset;
    }

    /// <summary>
    /// The reads must follow the order Serialise writes: uid, then occupants, then the queue.
    /// </summary>
    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out uid, buffer, offset);
        offset = DataEncoder.DecodeEntities(out this.ppOccupyingTrainEntityUIds, buffer, offset);
        offset = DataEncoder.DecodeEntities(out this.ppBlockedTrainQueueUIds, buffer, offset);
        return offset;
    }
}
