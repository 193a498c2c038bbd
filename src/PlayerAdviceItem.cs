using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This is one piece of advice shown to a player: its type, the entities it refers to, and a target
/// count. The entities are saved as UIds and linked again after loading.
/// </summary>
public class PlayerAdviceItem : ISerialisable
{
    #region Notes
    // Notes: if you need to fetch info of all current advice items in the game at the same time, then you should create some functions on PlayerAdviceManger utility class that loops and get them

    // Notes: we should try to avoid when some advice items refers to each other
    #endregion

    public event System.Action<PlayerAdviceItem> onUpdated;

    // Serialised attributes
    public AdviceType adviceType; public List<Entity> entities = new List<Entity>(); public int targetCount = -1; private int[] ppEntityUIds;

    /// <summary>
    /// The targetCount parameter is not stored here, so a new item keeps -1 until Update is called.
    /// If entities is null, the existing empty list is kept.
    /// </summary>
    public void OnCreate(AdviceType adviceType, List<Entity> entities = null, int targetCount = -1)
    {
        this.adviceType = adviceType;
        if (entities != null) { this.entities = entities; }
    }

    /// <summary>
    /// Call this only after every entity has been loaded. UIds that do not resolve to an entity are
    /// dropped, so the list can be shorter than the saved one.
    /// </summary>
    public void OnPostDeserialise()
    {
        if (ppEntityUIds != null)
        {
            for (int i = 0; i < ppEntityUIds.Length; i++)
            {
                Entity entity = Game.instance.GetEntityByUId<Entity>(ppEntityUIds[i]);
                if (entity != null) { this.entities.Add(entity); }
            }
        }
    }

    /// <summary>
    /// The given list replaces the current one by reference, so later changes the caller makes to
    /// it show up here. A null list clears the current one instead.
    /// </summary>
    public void Update(List<Entity> entities, int targetCount)
    { // this function might not always update any internal logic as it's not possible to always track the conditions that leads to the need of an update
        if (entities == null) { this.entities.Clear(); }
        else { this.entities = entities; }
        this.targetCount = targetCount;
        // Trigger on update callbacks
        if (onUpdated != null) { onUpdated(this); }
    }

    public override string ToString()
    {
        return "PlayerAdviceItem [" + adviceType.ToString() + "], tC:" + targetCount.ToString() + ", entities:" + entities.PrintInlineList();
    }

    #region Serialisation
    public virtual int Serialise(byte[] buffer, int offset)
    {
        // This order must match Deserialise: type, entity UIds, then target count.
        offset = DataEncoder.Encode(adviceType, buffer, offset);
        offset = DataEncoder.EncodeEntities(entities, buffer, offset);
        offset = DataEncoder.Encode(targetCount, buffer, offset);
        return offset;
    }

    public virtual int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out adviceType, buffer, offset);
        // Entities are read into ppEntityUIds, not into entities, because the referenced objects
        // may not exist yet while loading.
        offset = DataEncoder.DecodeEntities(out ppEntityUIds, buffer, offset);
        offset = DataEncoder.Decode(out targetCount, buffer, offset);
        return offset;
    }
    #endregion
}
