/*
 * Keeps a per-entity schedule of timed actions, mapping each action id to the absolute game tick
 * it is due, and registers the entries with Game.instance through MarkNextTimestamp and
 * RemoveNextTimestamp. A mark adds an entry only when that action has none, and a replace removes
 * the old entry before marking. ProcessAction drops the local entry once the action runs. On
 * destroy, every entry is unregistered from Game and the dictionary is emptied.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EntityTimestampData : EntityDataComponent {
    // Events
    public event Action<TimestampAction,int> onTimestampAdded;
    public event Action<TimestampAction> onTimestampRemoved;

    // Public Variables
    [UnityEngine.Serialization.FormerlySerializedAs("actionTimestamps")]
    public Dictionary<int, int> actionTimestampDict = new Dictionary<int, int>();

    // Constructor

    public EntityTimestampData() {
        typeId = EntityDataComponent.TypeID.Timestamp;
    }

    // Custom Creation

    public void OnCustomCreation() {

    }

    // Create

    public override void OnCreation(Entity entity) {
        base.OnCreation(entity);
    }

    public override void OnPostDeserialise(Entity entity) {
        base.OnPostDeserialise(entity);
        // For bundles with currentBundleVersion below 260, the loaded entries are registered with
        // Game again here; newer bundles skip this step.
        if (Game.instance.currentBundleVersion < 260) {
            foreach (KeyValuePair<int, int> kvp in actionTimestampDict) {
                Game.instance.MarkNextTimestamp(entity, kvp.Value, kvp.Key);
            }
        }
    }

    // Destroy

    public override void OnDestroy() {
        // Unregisters every scheduled action before the base teardown runs.
        ClearNextTimestamps();
        base.OnDestroy();
    }

    // Carry Over

    public void CarryOverFromOtherTimestampData(EntityTimestampData otherTimestampData) {
        // Copies each due tick unchanged and replaces any entry this component already had for the
        // same action.
        foreach (KeyValuePair<int, int> kvp in otherTimestampData.actionTimestampDict) {
            ReplaceNextTimestampDirect(kvp.Key, kvp.Value);
        }
    }

    // Other

    public int GetActionTimestamp(int action) {
        int timestamp;
        if (actionTimestampDict.TryGetValue(action, out timestamp)) {
            return timestamp;
        }
        // A result of -1 means the action is not scheduled.
        return -1;
    }

    public int GetActionTimestamp(TimestampAction action) {
        return GetActionTimestamp((int)action);
    }

    public bool HasActionTimestamp(TimestampAction action) {
        return actionTimestampDict.ContainsKey((int)action);
    }

    public int MarkNextTimestamp(TimestampAction action, float seconds) {
        return MarkNextTimestamp((int)action, seconds);
    }

    public int MarkNextTimestamp(int actionId, float seconds) {
        if (!actionTimestampDict.ContainsKey(actionId)) {
            // Seconds are converted to ticks with rounding. With ticksPerSecond 20, gameTick 1000
            // and 1.5 seconds, the timestamp is 1030.
            int timestamp = Game.instance.gameTick + Mathf.RoundToInt(seconds * CoreManager.ticksPerSecond);
            actionTimestampDict.Add(actionId, timestamp);
            Game.instance.MarkNextTimestamp(entity, timestamp, actionId);
            return timestamp;
        }
        // A result of -1 means the action was already scheduled and its entry was kept; the ticks
        // overload returns the existing timestamp in that case instead.
        return -1;
    }

    public int MarkNextTimestamp(TimestampAction action, int ticks) {
        return MarkNextTimestamp((int)action, ticks);
    }

    public int MarkNextTimestamp(int actionId, int ticks) {
        if (!actionTimestampDict.ContainsKey(actionId)) {
            int timestamp = Game.instance.gameTick + ticks;
            actionTimestampDict.Add(actionId, timestamp);
            Game.instance.MarkNextTimestamp(entity, timestamp, actionId);
            return timestamp;
        }
        return actionTimestampDict[actionId];
    }

    /// <summary>
    /// Takes an absolute tick rather than a delay, and an existing entry is kept.
    /// </summary>
    public void MarkNextTimestampDirect(int actionId, int timestamp) {
        if (!actionTimestampDict.ContainsKey(actionId)) {
            actionTimestampDict.Add(actionId, timestamp);
            Game.instance.MarkNextTimestamp(entity, timestamp, actionId);
        }
    }

    public int ReplaceNextTimestamp(TimestampAction action, float seconds) {
        // The removal empties the slot first, so the following mark always sets the new due time.
        RemoveNextTimestamp(action);
        return MarkNextTimestamp(action, seconds);
    }

    public void ReplaceNextTimestamp(TimestampAction action, int ticks) {
        RemoveNextTimestamp(action);
        MarkNextTimestamp(action, ticks);
    }

    public void ReplaceNextTimestampDirect(TimestampAction action, int timestamp) {
        ReplaceNextTimestampDirect((int)action, timestamp);
    }

    public void ReplaceNextTimestampDirect(int action, int timestamp) {
        RemoveNextTimestamp(action);
        MarkNextTimestampDirect(action, timestamp);
    }

    public void RemoveNextTimestamp(TimestampAction action) {
        RemoveNextTimestamp((int)action);
    }

    public void RemoveNextTimestamp(int actionId) {
        int timestamp;
        if (actionTimestampDict.TryGetValue(actionId, out timestamp)) {
            actionTimestampDict.Remove(actionId);
            Game.instance.RemoveNextTimestamp(entity, timestamp, actionId);
        }
    }

    public void ClearNextTimestamps() {
        if (entity.type == EntityInfo.Type.UNIT) {
            if ((entity as Unit).typeId == UnitID.MILITARY_REPAIRER) {
                Debug.Log("MILITARY REPAIR CLEAR TIMESTAMPS - ClearNextTimestamps() - unit:" + entity);
            }
        }
        foreach (KeyValuePair<int, int> kvp in actionTimestampDict) {
            Game.instance.RemoveNextTimestamp(entity, kvp.Value, kvp.Key);
        }
        // The dictionary is emptied only after the loop, because each Game call reads the entry's
        // tick.
        actionTimestampDict.Clear();
    }

    public bool ProcessAction(int actionId) {
        // Drops only the local entry and returns false; Game's schedule is not touched here.
        actionTimestampDict.Remove(actionId);
        return false;
    }

    // Interface

    public override string ToString() {
        return base.ToString() + "__TimestampsData";
    }

    public override int Serialise(byte[] buffer, int offset) {
        // The dictionary is written before the base fields, and Deserialise reads them in the same
        // order.
        offset = DataEncoder.EncodeEnumIntDict(actionTimestampDict, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.DecodeEnumIntDict(out actionTimestampDict, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
