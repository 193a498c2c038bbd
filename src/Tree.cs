/*
 * A tree is flora with a second colour, a blend factor, a boost value and an optional lumberjack
 * claim by uid. Fir and cypress trees spread influence over nearby land layers. That influence is
 * added when the tree is planted or loaded and taken back when it is destroyed. CanChopDown needs
 * a grown tree with no lumberjack. Its fields are serialised ahead of the Flora fields, with
 * version gates on load.
 */
using System;
using UnityEngine;

public class Tree : Flora {
   public Color colour2;
   public float colour2Factor;
    private float currentBoost;

    public int assignedLumberjackUId = -1;

    public override void OnCreation(FloorTileLayer mainBaseLayer, FloorIntVector2 rotation, Vector3 subPosition = new Vector3(), float presetRotation = 0f, float presetScale = 1f, Color presetColor1 = new Color(), float presetColour2Factor = 1f, Color presetColor2 = new Color())
   {
      this.colour2 = presetColor2;
      this.colour2Factor = presetColour2Factor;
      colour2 = Color.white;
      colour2Factor = mainBaseLayer.GetSnowFactor();
      base.OnCreation(mainBaseLayer, rotation, subPosition, presetRotation, presetScale, presetColor1, presetColour2Factor, presetColor2);
   }

   public override void OnPostDeserialise()
   {
      base.OnPostDeserialise();
      // Influence is added on load and removed on destroy only in GAME mode; Plant adds it in
      // any mode.
      if (Game.instance.mode == Game.Mode.GAME)
         OnAddForestryInfluence(true);
   }

   protected override void OnDestroy() {
      base.OnDestroy();
      if (Game.instance.mode == Game.Mode.GAME)
         OnAddForestryInfluence(false);
   }

   public override void Plant(Unit unit) {
      base.Plant(unit);
      OnAddForestryInfluence(true);
   }

   public bool HasBoost() {
       return this.currentBoost > 0f;
    }

   public void SetBoost(float currentBoost) {
      this.currentBoost = currentBoost;
      // The event carries 1 when the boost is positive, else 0.
      AddEvent(EntityEvent.Type.TreeBoostUpdated, HasBoost() ? 1 : 0);
   }

   /// <summary>
   /// Scans a 9×9 square around the main layer, so reach is at most 4 tiles per axis. Layers closer
   /// than the radius get influence that falls linearly to zero at the radius: radius 4 and max 1
   /// give 0.5 at distance 2. Removal subtracts the same amounts, so it cancels out only with the
   /// same settings and position.
   /// </summary>
   private void OnAddForestryInfluence(bool isAdd) {
      if (typeId != FloraID.FIR_TREE && typeId != FloraID.CYPRESS_TREE) {
         return;
      }

      float radius = AudioManager.instance.treeInfluenceRadius;
      float maxInfluence = AudioManager.instance.treeMaxInfluence;
      for (int x = -4; x <= 4; ++x) {
         for (int y = -4; y <= 4; ++y) {
            FloorIntVector2 tilePos = new FloorIntVector2(occupierData.mainBaseLayer.coord.x + x, occupierData.mainBaseLayer.coord.y + y);
            float distance = FloorIntVector2.Distance(occupierData.mainBaseLayer.coord, tilePos);
            if (distance < radius) {
               FloorTileLayer layer = Game.instance.floorData.GetLandLayer(tilePos);
               if (layer != null) {
                  float influenceAdd = maxInfluence * (1 - (distance / radius));
                  layer.AdjustTreeInfluence(isAdd ? influenceAdd : -influenceAdd);
               }
            }
         }
      }
   }

   public void AssignLumberjack(int uid) {
      assignedLumberjackUId = uid;
   }

   public void UnassignLumberjack(bool shouldTriggerRecheck = false) {
      assignedLumberjackUId = -1;
   }

   public bool CanChopDown() {
      // Only a grown tree with no lumberjack (uid -1) can be chopped.
      return assignedLumberjackUId == -1 && state == Flora.State.GROWN;
   }

   public override string GetDescription()
   {
      return Lexicon.GetLocalizedText("Flora_Tree_Description", false).ParseGameText();
   }

   /// <summary>
   /// Order is colour2, colour2Factor, lumberjack uid, boost, then the Flora fields.
   /// </summary>
   public override int Serialise(byte[] buffer, int offset)
   {
      offset = DataEncoder.Encode(colour2, buffer, offset);
      offset = DataEncoder.Encode(colour2Factor, buffer, offset);
      offset = DataEncoder.Encode(assignedLumberjackUId, buffer, offset);
      offset = DataEncoder.Encode(currentBoost, buffer, offset);
      return base.Serialise(buffer, offset);
   }

   public override int Deserialise(byte[] buffer, int offset)
   {
      // Colour fields exist only after bundle version 232 and the boost from 753; the lumberjack
      // uid is always read.
      if (Game.instance.currentBundleVersion > 232)
      {
         offset = DataEncoder.Decode(out colour2, buffer, offset);
         offset = DataEncoder.Decode(out colour2Factor, buffer, offset);
      }

      offset = DataEncoder.Decode(out assignedLumberjackUId, buffer, offset);
        if (Game.instance.currentBundleVersion >= 753){
            offset = DataEncoder.Decode(out currentBoost, buffer, offset);
        }
        return base.Deserialise(buffer, offset);
   }
}
