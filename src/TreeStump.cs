/*
 * A stump schedules its own removal after the global treeStumpLifetime when it is created. When
 * that FLORA_TREE_STUMP_REMOVE action fires, it destroys itself through the game.
 */
using UnityEngine;

public class TreeStump : Flora {
   public override void OnCreation(FloorTileLayer mainBaseLayer, FloorIntVector2 rotation, Vector3 subPosition = new Vector3(), float subRotation = 0f, float presetScale = 1f, Color presetColor1 = new Color(), float presetColour2Factor = 1f, Color presetColor2 = new Color()) {
      base.OnCreation(mainBaseLayer, rotation, subPosition, subRotation, presetScale, presetColor1, presetColour2Factor, presetColor2);
      // Timestamp data must exist before the removal can be scheduled on it.
      CreateTimestampData();
      timestampData.MarkNextTimestamp(TimestampAction.FLORA_TREE_STUMP_REMOVE, Game.instance.codex.globalInfo.treeStumpLifetime);
   }

   public override bool ProcessAction(int action) {
      bool ret = base.ProcessAction(action);
      // Removal only happens when the base did not handle the action; otherwise the base result
      // is returned.
      if (!ret) {
         switch ((TimestampAction)action) {
            case TimestampAction.FLORA_TREE_STUMP_REMOVE:
               Game.instance.DestroyFlora(this);
               return true;
         }
      }
      return ret;
   }
}
