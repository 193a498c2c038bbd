/*
 * A runestone earns victory points for the one player who owns every tile under its footprint.
 * RecheckControllingPlayer works out that player. RegisterPlayerControl moves the stone between
 * players and schedules a RUNESTONE_REGISTER_POINT timestamp, which ProcessAction turns into
 * points before restarting the cycle. A blessing boost shortens the cycle, and
 * UpdatePointCollection reschedules mid-cycle while keeping progress through the last-registered
 * fields. The controller is saved as a one-byte game id, 255 for none, and resolved in
 * OnPostDeserialise.
 */
using System;
using UnityEngine;

public class Runestone : Flora 
{
   public Player controllingPlayer;
   private byte ppControllingPlayerGameUId = 255;
   /// <summary>
   /// -1 means the current cycle has not been rescheduled since StartPointCollection.
   /// </summary>
   private int lastRegisteredPointStartedTick = -1;
   private int currentPointStartedTick;
   private float lastRegisteredPointProgress;
   /// <summary>
   /// Added to 1 to give the rate factor: a boost of 0.25 makes cycles 1.25 times faster.
   /// </summary>
   private float currentBlessingBoost;

   public RunestoneInfo GetInfo() { return GetInfo<RunestoneInfo>(); }
   
   public override void OnPostDeserialise()
   {
      if (ppControllingPlayerGameUId != 255)
      {
         controllingPlayer = Game.instance.playerManager.GetPlayerByGameId(ppControllingPlayerGameUId);
      }

      if (controllingPlayer != null)
      {
         SetDirty(EntityDirtyType.ANIMATION);
      }

      base.OnPostDeserialise();
   }

   public void ClearOverlappingEntities()
   {
      foreach (FloorTileLayer layer in occupierData.additionalBaseLayers)
      {
         // Any other occupier on a footprint layer is destroyed, and the runestone takes that
         // layer as a hard occupier.
         if(layer.occupier != null && layer.occupier != this)
         {
            Game.instance.DestroyEntity(layer.occupier);
            layer.AddOccupier(this, FloorTileLayer.OccupierType.HARD);
         }
      }

      RecheckControllingPlayer();
   }

   public void RecheckControllingPlayer()
   {
      // Control needs every footprint layer owned by the same real player; an unowned tile,
      // Player.noone or a second owner gives null, and so does an empty footprint.
      Player controller = null;
      foreach (FloorTileLayer layer in occupierData.additionalBaseLayers)
      {
         if (layer.parentTile.owner == null ||
            layer.parentTile.owner == Player.noone)
         {
            controller = null;
            break;
         }
         else if(controller != null &&
                 layer.parentTile.owner != controller)
         {
            controller = null;
            break;
         }

         controller = layer.parentTile.owner;
      }

      RegisterPlayerControl(controller);
   }

   public void RegisterPlayerControl(Player player)
   {
      // Nothing happens when control does not change, so repeated rechecks raise no events.
      if (controllingPlayer == player)
         return;

      // The old controller loses the stone and its pending point is cancelled before the switch.
      if (controllingPlayer != null)
      {
         controllingPlayer.victoryPointData.LoseRunestone(this);
         timestampData.RemoveNextTimestamp(TimestampAction.RUNESTONE_REGISTER_POINT);
         AddEvent(EntityEvent.Type.RunestoneUncontrolled);
      }

      controllingPlayer = player;

      if (controllingPlayer == null)
      {
         GameEventAggregator.Emit("runestoneControlChanged", this);
         UnsetDirty(EntityDirtyType.ANIMATION);
      }
      else
      {
         // Every player in the list gets the notification, the new controller included.
         foreach (Player otherPlayer in Game.instance.playerManager.players)
         {
            otherPlayer.CreateRunestoneGainedNotification(player, this);
         }

         controllingPlayer.victoryPointData.GainRunestone(this);

         // Timestamp data must exist before StartPointCollection schedules on it.
         CreateTimestampData();
         StartPointCollection();
         SetDirty(EntityDirtyType.ANIMATION);
         AddEvent(EntityEvent.Type.RunestoneControlled);
         GameEventAggregator.Emit("runestoneControlChanged", this);
      }
   }

   private void RegisterPoint()
   {
      controllingPlayer.victoryPointData.EarnPoints(GetInfo().pointsPerCycle, this);
      StartPointCollection();
   }

   private float GetBoostFactor() {
      return 1f + currentBlessingBoost;
   }

   private void StartPointCollection()
   {
      currentPointStartedTick = Game.instance.gameTick;
      lastRegisteredPointStartedTick = -1;
      lastRegisteredPointProgress = 0f;
      // Cycle length is day ticks × daysPerPoint ÷ (1 + boost), floored: 1000 × 2 ÷ 1.25 = 1600
      // ticks.
      var tickTime = Mathf.FloorToInt(NumberExtensions.dayTicks * GetInfo().daysPerPoint / GetBoostFactor());
      timestampData.MarkNextTimestamp(TimestampAction.RUNESTONE_REGISTER_POINT, tickTime);
   }

   /// <summary>
   /// This freezes current progress and schedules only the rest at the new rate. With progress 0.5,
   /// 1000 day ticks, 2 days and a boost of 1, that is 2000 ÷ 2 × 0.5 = 500 ticks.
   /// </summary>
   private void UpdatePointCollection() {
      lastRegisteredPointProgress = GetPointProgress();
      lastRegisteredPointStartedTick = Game.instance.gameTick;
      var tickTime = Mathf.FloorToInt(NumberExtensions.dayTicks * GetInfo().daysPerPoint / GetBoostFactor() * (1 - lastRegisteredPointProgress));
      timestampData.ReplaceNextTimestamp(TimestampAction.RUNESTONE_REGISTER_POINT, tickTime);
   }

   public float GetPointProgress()
   {
      if (controllingPlayer != null)
      {
         int nextTimestamp;
         if (timestampData.actionTimestampDict.TryGetValue((int)TimestampAction.RUNESTONE_REGISTER_POINT, out nextTimestamp)) {
            // After a reschedule, progress goes on from the frozen value over the new span. Frozen
            // 0.5, rescheduled at tick 1000 to fire at 1500, now 1250 gives 0.5 + 0.5 × 0.5 =
            // 0.75. Equal endpoints return 1 so nothing is divided by zero.
            if (lastRegisteredPointStartedTick >= 0) {
               if (nextTimestamp == lastRegisteredPointStartedTick) {
                  return 1;
               }
               else {
                  return lastRegisteredPointProgress + (1 - lastRegisteredPointProgress) * ((Game.instance.gameTick - lastRegisteredPointStartedTick) / (float)(nextTimestamp - lastRegisteredPointStartedTick));
               }
            }
            else {
               if (nextTimestamp == currentPointStartedTick) {
                  return 1;
               }
               return (Game.instance.gameTick - currentPointStartedTick) / (float)(nextTimestamp - currentPointStartedTick);
            }
         }
      }
      // No controller or no scheduled point gives 0.
      return 0;
   }

   public void SetBlessingBoost(float newBlessingBoost) {
      currentBlessingBoost = newBlessingBoost;
      // Only a controlled stone reschedules; otherwise the boost takes effect at the next
      // StartPointCollection.
      if (controllingPlayer != null)
         UpdatePointCollection();
      AddEvent(EntityEvent.Type.BuildingBlessingChanged);
   }

   public override bool ProcessAction(int action)
   {
      bool ret = base.ProcessAction(action);
      switch ((TimestampAction)action)
      {
         case TimestampAction.RUNESTONE_REGISTER_POINT:
            RegisterPoint();
            return true;
      }
      return ret;
   }

   public override string GetStatus()
   {
      if (controllingPlayer == null)
      {
         return "";
      }

      int pointsPerCycle = GetInfo().pointsPerCycle;
      // One point per cycle uses the singular text, otherwise the count is formatted in; the
      // percentage is floored.
      string victoryPointsText = pointsPerCycle == 1
                                       ? I2.Loc.LocalizationManager.GetTranslation("Runestone_GeneratingVictoryPoint")
                                       : I2.Loc.LocalizationManager.GetTranslation("Runestone_GeneratingVictoryPoints").FormatString(pointsPerCycle);
        return "{0} - {1}%".FormatString(
            victoryPointsText, Mathf.FloorToInt(GetPointProgress() * 100));
    }

   public override int Serialise(byte[] buffer, int offset)
   {
      offset = DataEncoder.Encode(controllingPlayer != null ? controllingPlayer.gameId : (byte)255, buffer, offset);
      offset = DataEncoder.Encode(currentPointStartedTick, buffer, offset);
      offset = DataEncoder.Encode(currentBlessingBoost, buffer, offset);
      offset = DataEncoder.Encode(lastRegisteredPointStartedTick, buffer, offset);
      offset = DataEncoder.Encode(lastRegisteredPointProgress, buffer, offset);
      return base.Serialise(buffer, offset);
   }

   /// <summary>
   /// Fields added in bundle versions 1474, 1601 and 1667 are read only from saves at least that
   /// new, in Serialise's order.
   /// </summary>
   public override int Deserialise(byte[] buffer, int offset)
   {
      offset = DataEncoder.Decode(out ppControllingPlayerGameUId, buffer, offset);
      if (Game.instance.currentBundleVersion >= 1474)
         offset = DataEncoder.Decode(out currentPointStartedTick, buffer, offset);
      if (Game.instance.currentBundleVersion >= 1601)
         offset = DataEncoder.Decode(out currentBlessingBoost, buffer, offset);
      if (Game.instance.currentBundleVersion >= 1667) {
         offset = DataEncoder.Decode(out lastRegisteredPointStartedTick, buffer, offset);
         offset = DataEncoder.Decode(out lastRegisteredPointProgress, buffer, offset);
      }

      return base.Deserialise(buffer, offset);
   }
}
