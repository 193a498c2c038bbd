/*
 * A mountain that holds a natural resource and can be linked to one shaft mine by uid. On creation
 * it lowers the land under its FLATTEN offsets and records those coordinates so OnDestroy can
 * reset them. It then lets Mountain and Flora claim the footprint and stores the rotated mineable
 * coordinates. Assigning or unassigning the shaft raises an event with 1 or 0. Placement validity
 * raises an event only when it actually changes. Serialise adds its fields ahead of the Mountain
 * ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MountainNaturalResourceMine : Mountain 
{
   public int amount = 450;
   public NaturalResourceID naturalResourceTypeId;

   public event Action onAmountChanged;
   
   public List<FloorIntVector2> mineableLayerCoords = new List<FloorIntVector2>();
   private List<FloorIntVector2> affectedLandLayerCoords = new List<FloorIntVector2>();

   public MountainNaturalResourceMineInfo GetInfo() { return GetInfo<MountainNaturalResourceMineInfo>(); }

   /// <summary>
   /// -1 means no shaft mine is linked; HasMountainMine treats any uid of zero or more as linked.
   /// </summary>
   public int shaftMineUId = -1;

   public override void OnCreation(FloorTileLayer mainBaseLayer, FloorIntVector2 rotation, Vector3 subPosition = new Vector3(), float presetRotation = 0f, float presetScale = 1f, Color presetColor1 = new Color(), float presetColour2Factor = 1f, Color presetColor2 = new Color())
   {
      //lower the ground all around the base
      List<BuildingBaseOffset> offsets = GetInfo<MountainNaturalResourceMineInfo>().baseOffsets;
      // Only FLATTEN offsets are changed. All four corners drop to the layer's low height, with
      // corner indices shifted by the rotation, and offsets outside the land are skipped.
      for (int i = offsets.Count; i-- > 0;)
      {
         BuildingBaseOffset baseOffset = offsets[i];
         if (baseOffset.autoAdjustType == BuildingBaseOffset.AutoAdjustType.FLATTEN)
         {
            FloorIntVector2 rotatedPos = FloorIntVector2.Rotate(baseOffset.coord, rotation);
            FloorTileLayer layer = Game.instance.floorData.GetLandLayer(mainBaseLayer.coord + rotatedPos);
            if (layer != null)
            {
               layer.SetCoreCornerHeight(FloorIntVector2.AdvanceCornerIndex(0, rotation.ToRotationInt()), layer.lowHeight, true, false);
               layer.SetCoreCornerHeight(FloorIntVector2.AdvanceCornerIndex(1, rotation.ToRotationInt()), layer.lowHeight, true, false);
               layer.SetCoreCornerHeight(FloorIntVector2.AdvanceCornerIndex(2, rotation.ToRotationInt()), layer.lowHeight, false, false);
               layer.SetCoreCornerHeight(FloorIntVector2.AdvanceCornerIndex(3, rotation.ToRotationInt()), layer.lowHeight, false, false);
               // Kept so OnDestroy resets exactly the layers flattened here.
               affectedLandLayerCoords.Add(layer.coord);
            }
         }
      }

      base.OnCreation(mainBaseLayer, rotation, subPosition, presetRotation, presetScale, presetColor1, presetColour2Factor, presetColor2);
      
      // This runs after base OnCreation because it reads occupierData's main layer and rotation,
      // which SetOccupier fills in.
      List<FloorIntVector2> matchBuildingOffsets = GetInfo<MountainNaturalResourceMineInfo>().matchBuildingOffsets;
      for (int i = matchBuildingOffsets.Count; i-- > 0;)
      {
         mineableLayerCoords.Add(occupierData.mainBaseLayer.coord + FloorIntVector2.Rotate(matchBuildingOffsets[i], occupierData.rotation));
      }

      amount = -999;
   }

   public override void OnPostDeserialise()
   {
      base.OnPostDeserialise();
      amount = -999;
   }

   protected override void OnDestroy()
   {
      base.OnDestroy();

      Debug.Log("OnDestroy----affectedLandLayerCoords:" + ArrayExtensions.PrintList(affectedLandLayerCoords));
      // Each flattened layer is asked to reset; the list is walked from the end.
      for (int i = affectedLandLayerCoords.Count; i-- > 0; ) {
         Game.instance.floorData.GetLandLayer(affectedLandLayerCoords[i]).TryResetFull();
      }
   }

   public void AssignMountainMine(int mountainMineUId)
   {
      shaftMineUId = mountainMineUId;
      AddEvent(EntityEvent.Type.NaturalResourceMineBuildingChanged, 1);
   }

   public void UnassignMountainMine()
   {
      shaftMineUId = -1;
      AddEvent(EntityEvent.Type.NaturalResourceMineBuildingChanged, 0);
   }

   public bool HasMountainMine()
   {
      return shaftMineUId > -1;
   }

   public void SetNaturalResource(NaturalResourceID naturalResourceTypeId)
   {
      this.naturalResourceTypeId = naturalResourceTypeId;
   }

   public void ChangeAmount(int change)
   {
      if (onAmountChanged != null)
      {
         onAmountChanged();
      }
   }

   private bool isInvalidPlacement = false;
   public void SetInvalidity(bool isInvalid)
   {
      // The event fires only when validity flips, with 1 for invalid and 0 for valid.
      if(isInvalid != isInvalidPlacement)
      {
         isInvalidPlacement = isInvalid;
         AddEvent(EntityEvent.Type.NaturalResourceMineValidityChange, isInvalidPlacement ? 1 : 0);
      }
   }

   public override string GetDescription()
   {
       // The <natres> placeholder in the type description becomes the resource's name.
       return base.GetDescription().Replace("<natres>", naturalResourceTypeId.ToName());
   }

   /// <summary>
   /// Layout is resource id, amount, mineable coordinate list, shaft uid, then the Mountain fields.
   /// </summary>
   public override int Serialise(byte[] buffer, int offset)
   {
      offset = DataEncoder.Encode(naturalResourceTypeId, buffer, offset);
      offset = DataEncoder.Encode(amount, buffer, offset);
      offset = DataEncoder.EncodeList(mineableLayerCoords, buffer, offset);
      offset = DataEncoder.Encode(shaftMineUId, buffer, offset);
      return base.Serialise(buffer, offset);
   }

   public override int Deserialise(byte[] buffer, int offset)
   {
      offset = DataEncoder.Decode(out naturalResourceTypeId, buffer, offset);
      offset = DataEncoder.Decode(out amount, buffer, offset);
      offset = DataEncoder.DecodeList(out mineableLayerCoords, buffer, offset);
      // The shaft uid is present only from bundle version 238; older saves keep the current value,
      // which starts at -1.
      if (Game.instance.currentBundleVersion >= 238)
      {
         offset = DataEncoder.Decode(out this.shaftMineUId, buffer, offset);
      }
      return base.Deserialise(buffer, offset);
   }
}
