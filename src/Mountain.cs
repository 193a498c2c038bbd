/*
 * Mountain is flora with a second colour and a blend factor. Both are taken from the presets on
 * creation and serialised ahead of the Flora fields.
 */
using UnityEngine;

public class Mountain : Flora 
{
   public Color colour2;
   public float colour2Factor;

   public override void OnCreation(FloorTileLayer mainBaseLayer, FloorIntVector2 rotation, Vector3 subPosition = new Vector3(), float presetRotation = 0f, float presetScale = 1f, Color presetColor1 = new Color(), float presetColour2Factor = 1f, Color presetColor2 = new Color())
   {
      colour2 = presetColor2;
      colour2Factor = presetColour2Factor;
      base.OnCreation(mainBaseLayer, rotation, subPosition, presetRotation, presetScale, presetColor1, presetColour2Factor, presetColor2);
   }

   /// <summary>
   /// colour2 and then colour2Factor; Deserialise reads them in this order.
   /// </summary>
   public override int Serialise(byte[] buffer, int offset)
   {
      offset = DataEncoder.Encode(colour2, buffer, offset);
      offset = DataEncoder.Encode(colour2Factor, buffer, offset);
      return base.Serialise(buffer, offset);
   }

   public override int Deserialise(byte[] buffer, int offset)
   {
      offset = DataEncoder.Decode(out colour2, buffer, offset);
      // colour2Factor is present only in saves newer than bundle version 232; older saves leave
      // the field unchanged.
      if (Game.instance.currentBundleVersion > 232)
      {
         offset = DataEncoder.Decode(out colour2Factor, buffer, offset);
      }

      return base.Deserialise(buffer, offset);
   }
}
