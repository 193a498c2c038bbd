/*
 * Records which player recovered a crashed colony ship and saves that player as a one-byte game
 * id, with 255 meaning none. Deserialise stores only the raw id. OnPostDeserialise turns it back
 * into a Player before the base post-load step runs.
 */
using System;
using UnityEngine;

public class CrashedColonyShip : Flora 
{
   public Player recoveringPlayer;
   private byte ppRecoveringPlayerGameUId = 255;

   public override void OnPostDeserialise()
   {
      if (ppRecoveringPlayerGameUId != 255)
      {
         recoveringPlayer = Game.instance.playerManager.GetPlayerByGameId(ppRecoveringPlayerGameUId);
      }

      base.OnPostDeserialise();
   }

   public void OnRecovered(Player player)
   {
      recoveringPlayer = player;
      if (player.IsMe())
         GameEventAggregator.Emit("meCrashedColonyShipRecovered");

      AddEvent(EntityEvent.Type.CrashedColonyShipRecovered);
   }

   public override int Serialise(byte[] buffer, int offset)
   {
      // The id is written ahead of the Flora fields, so Deserialise must read it at the same
      // position.
      offset = DataEncoder.Encode(recoveringPlayer != null ? recoveringPlayer.gameId : (byte)255, buffer, offset);
      return base.Serialise(buffer, offset);
   }

   public override int Deserialise(byte[] buffer, int offset)
   {
      if (Game.instance.currentBundleVersion >= 1412)
         offset = DataEncoder.Decode(out ppRecoveringPlayerGameUId, buffer, offset);
      return base.Deserialise(buffer, offset);
   }
}
