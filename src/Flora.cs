/*
 * Models a placed plant, rock or decoration. OnCreation claims floor layers from its info's base
 * offsets. Plant starts growth by scheduling a FLORA_COMPLETE_GROWTH timestamp, and ProcessAction
 * sends that timestamp to CompleteGrowth, which marks the flora grown. Progress is interpolated
 * between a backdated start tick and the scheduled completion tick. Serialise writes these fields
 * before the base entity's, Deserialise reads them back with version gates, and OnPostDeserialise
 * reapplies state, passability and height occupation from the loaded data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Flora : Entity
{
   public enum State
   {
      GROWN,
      GROWING,
      TEMPORARY
   }

   public State state;

   public FloraID typeId;
    public override byte byteTypeId {
        get { return (byte)typeId; }
        set { typeId = (FloraID)value; } 
    }

   public Category category;

   public bool zzz_isCustom;
   public Vector3 subPosition;
   public Color colour;
   public float scale;
   public float subRotation;
   /// <summary>
   /// Game tick that counts as the start of growth; Plant moves it back so that part of the growth
   /// is treated as already elapsed.
   /// </summary>
   private int startedGrowthTimestamp;

   public enum ColourPaletteCategory {
      None,
      Flora,
      Rock
   }

   public FloraInfo GetInfo() { return GetInfo<FloraInfo>(); }

   public enum Category {
      None,
      Tree,
      Rock,
      Decoration,
      MountainMine,
      Snowman,
      Special
   }

   public virtual void OnCreation(FloorTileLayer mainBaseLayer, FloorIntVector2 rotation, Vector3 subPosition = new Vector3(), float subRotation = 0f, float presetScale = 1f, Color presetColor1 = new Color(), float presetColour2Factor = 1f, Color presetColor2 = new Color())
   {
      this.subPosition = subPosition;
      this.subRotation = subRotation;
      colour = presetColor1;
      scale = presetScale;

      List<FloorTileLayer> additionalBaseLayers = new List<FloorTileLayer>();
      FloraInfo floraInfo = GetInfo<FloraInfo>();
      category = floraInfo.category;
      // Each base offset is rotated to the placement rotation and resolved to a land layer
      // relative to the main layer; occupying offsets join the footprint passed to SetOccupier.
      for (int i = 0, count = floraInfo.baseOffsets.Count; i < count; ++i)
      {
         BuildingBaseOffset offset = floraInfo.baseOffsets[i];
         FloorIntVector2 rotatedPos = FloorIntVector2.Rotate(offset.coord, rotation);
         FloorTileLayer layer = Game.instance.floorData.GetLandLayer(mainBaseLayer.coord + rotatedPos);
         if (offset.isOccupy) {
            additionalBaseLayers.Add(layer);
         }

         // This only ever clears passability; passable offsets leave the layer's current flag as
         // it is.
         if (!offset.isPassable)
            layer.SetIsPassable(offset.isPassable);
      }

      // SetOccupiedHeight reads occupierData, so it must run after SetOccupier has filled it.
      SetOccupier(GetInfo().occupierType, mainBaseLayer, mainBaseLayer.coord, rotation, additionalBaseLayers);
      SetOccupiedHeight();
      base.OnCreation();
   }

   public override void OnPostDeserialise()
   {
      base.OnPostDeserialise();

      // Reapplies the loaded state; old and new are equal, so a GROWN flora raises no FloraGrown
      // event, while GROWING marks animation dirty again.
      SetState(state);

      // If Deserialise read no category, the field stays at its default None and is taken from the
      // info.
      if (category == Category.None)
         category = GetInfo().category;

      // Rocks block their footprint layers again; every other category has its vertical sub-offset
      // zeroed, so only rocks keep a z offset in SetOccupiedHeight.
      if (GetInfo().category == Category.Rock) {
         foreach (FloorTileLayer layer in occupierData.additionalBaseLayers) {
            layer.SetIsPassable(false);
         }
      } else {
         subPosition.z = 0f;
      }
      

      SetOccupiedHeight();

      // A zero scale triggers regeneration of the colour from the game seed and uid, and the
      // custom flag is cleared.
      if (Mathf.Approximately(scale, 0f)) {
         GenerateRandomProperties(false);
         zzz_isCustom = false;
      }
   }

   /// <summary>
   /// Height is info height × scale + z offset, rounded up: 2.5 × 1.2 + 0 = 3. Each other footprint
   /// layer gets that value minus how much higher its surface sits than the main layer, so a layer
   /// 1 higher gets 2 and the top stays level.
   /// </summary>
   private void SetOccupiedHeight()
   {
      int height = occupierData.mainBaseLayer.avgUpperHeight;
      int heightChange = Mathf.CeilToInt(GetInfo().heightOccupation * scale + subPosition.z);
      occupierData.mainBaseLayer.SetHeightOccupation(heightChange);
      foreach (FloorTileLayer layer in occupierData.additionalBaseLayers)
      {
         if (layer != occupierData.mainBaseLayer)
         {
            int heightDiff = (layer.avgUpperHeight - height);
            layer.SetHeightOccupation(heightChange - heightDiff);
         }
      }
   }

   public void OnTempCreation()
   {
      // Temporary uids are offset from UID_TEMP_FLORA by the type byte, so all temporaries of one
      // type share a uid.
      uid = UID_TEMP_FLORA - byteTypeId;
      state = State.TEMPORARY;
   }

   private void SetState(State newState)
   {
      State oldState = state;
      state = newState;
      // GROWN raises its event and clears dirty flags only on a real transition; GROWING marks
      // animation dirty on every call; TEMPORARY only stores the state.
      switch (state)
      {
         case State.GROWN:
            if (state != oldState) {
               ClearDirty();
               AddEvent(EntityEvent.Type.FloraGrown);
            }
            break;
         case State.GROWING:
            SetDirty(EntityDirtyType.ANIMATION);
            break;
      }
   }

   public void GenerateRandomProperties(bool isPlant)
   {
      FloraInfo info = GetInfo();
      // The colour depends only on type, game seed and uid, so the same flora gets the same colour
      // each time it is generated.
      colour = GenerateRandomColour(typeId, (Game.instance.settings.seed + uid));
   }

   /// <summary>
   /// Types without a case here get white.
   /// </summary>
   public static Color32 GenerateRandomColour(FloraID floraTypeId, int seed) {
      switch (floraTypeId) {
         case FloraID.FIR_TREE:
            return ResourceSingleton<GameColours>.Instance.GetRandomFirTree(seed);
         case FloraID.CYPRESS_TREE:
            return ResourceSingleton<GameColours>.Instance.GetRandomCypressTree(seed);
         case FloraID.CACTUS_TREE:
            return ResourceSingleton<GameColours>.Instance.GetRandomCactusTree(seed);
         case FloraID.PALM_TREE:
            return ResourceSingleton<GameColours>.Instance.GetRandomGumTree(seed);
         default:
            return Color.white;
      }
   }

   public override bool ProcessAction(int action)
   {
      // The base action runs first; FLORA_COMPLETE_GROWTH is reported as handled whatever the base
      // returned.
      bool ret = base.ProcessAction(action);
      switch ((TimestampAction)action)
      {
         case TimestampAction.FLORA_COMPLETE_GROWTH:
            CompleteGrowth();
            return true;
      }
      return ret;
   }

   public virtual void Plant(Unit unit)
   { 
      var info = GetInfo<FloraInfo>();
      var growthTime = info.growthTime;
      GenerateRandomProperties(true);
      // A growth time of zero or less makes the flora grown at once.
      if (growthTime > 0f)
      {
         SetState(State.GROWING);
         
         if (unit != null) {
            // The owner's multiplier removes that fraction of the time: 100 with a multiplier of
            // 0.25 becomes 75.
            growthTime -= (growthTime * unit.ownerData.owner.GetFloraGrowthMultiplier());
         }

         if (occupierData.mainBaseLayer.fullTerrainCategory == TerrainCategory.Snow) {
            growthTime *= Game.instance.codex.terrainInfo.snowTreeGrowthTimeFactor;
         }
         // Start tick is backdated by initGrowth × growth time in ticks: 75 s × 0.2 × 30 ticks per
         // second puts it 450 ticks before now, so progress starts above zero.
         startedGrowthTimestamp = Game.instance.gameTick - Mathf.RoundToInt(growthTime * info.initGrowth * CoreManager.ticksPerSecond);

         // Timestamp data is created only when missing, before the completion is scheduled on it.
         if (timestampData == null)
            CreateTimestampData();
         timestampData.MarkNextTimestamp(TimestampAction.FLORA_COMPLETE_GROWTH, growthTime);
      }
      else
      {
         SetState(State.GROWN);
      }
   }

   private void CompleteGrowth()
   {
      SetState(State.GROWN);
      // The cast gives null for flora that are not a Tree, and that null is what the owner
      // receives.
      if (occupierData.mainBaseLayer.parentTile.owner != null) {
         occupierData.mainBaseLayer.parentTile.owner.OnTreeGrown(this as Tree);
      }
   }

   public virtual float GetGrowthProgress()
   {
      switch (state)
      {
         case State.GROWN:
         case State.TEMPORARY:
            return 1f;
         default:
            int startedTimestamp;
            // Elapsed ticks from the backdated start over the span to the scheduled completion:
            // start 100, completion 400, now 250 gives 0.5. With no scheduled entry the result is
            // -1.
            if(timestampData.actionTimestampDict.TryGetValue((int)TimestampAction.FLORA_COMPLETE_GROWTH, out startedTimestamp))
               return (Game.instance.gameTick - startedGrowthTimestamp) / (float)(startedTimestamp - startedGrowthTimestamp);
            break;
      }
      return -1f;
   }

    public Vector3 GetWorldPosition()
    {
        return new Vector3(
            occupierData.mainBaseLayer.coord.x + subPosition.x, 
            0, 
            occupierData.mainBaseLayer.coord.y + subPosition.y
        );
    }

    public virtual string GetDescription()
    {
        return Lexicon.GetDescription(typeId);
    }

    public override string GetStatus()
    {
        switch (state)
        {
            case State.GROWN:
                return I2.Loc.LocalizationManager.GetTranslation("FloraFullyGrown");
            case State.GROWING:
                // Progress is truncated to a whole percent for display.
                return I2.Loc.LocalizationManager.GetTranslation("FloraGrowthProgress", true, 0, true, false, null, null).FormatString((int)(GetGrowthProgress() * 100));
        }
        return "";
    }

   /// <summary>
   /// Field order must match Deserialise; subclasses write their own fields before calling this.
   /// </summary>
   public override int Serialise(byte[] buffer, int offset)
   {
      offset = DataEncoder.Encode((byte)state, buffer, offset);
      offset = DataEncoder.Encode(subPosition, buffer, offset);
      offset = DataEncoder.Encode(colour, buffer, offset);
      offset = DataEncoder.Encode(subRotation, buffer, offset);
      offset = DataEncoder.Encode(scale, buffer, offset);
      offset = DataEncoder.Encode(startedGrowthTimestamp, buffer, offset);
      offset = DataEncoder.Encode(category, buffer, offset);
      return base.Serialise(buffer, offset);
   }

   public override int Deserialise(byte[] buffer, int offset)
   {
      byte stateByte;
      offset = DataEncoder.Decode(out stateByte, buffer, offset);
      state = (State)stateByte;

      // Saves before version 126 carry a custom flag and hold appearance fields only when it is
      // set; later saves always hold them.
      if (Game.instance.currentBundleVersion < 126)
         offset = DataEncoder.Decode(out zzz_isCustom, buffer, offset);
      if (zzz_isCustom || Game.instance.currentBundleVersion >= 126) {
         offset = DataEncoder.Decode(out subPosition, buffer, offset);
         offset = DataEncoder.Decode(out colour, buffer, offset);
         offset = DataEncoder.Decode(out subRotation, buffer, offset);
         offset = DataEncoder.Decode(out scale, buffer, offset);
         offset = DataEncoder.Decode(out startedGrowthTimestamp, buffer, offset);
      }
      // Category is read only from version 1061 on, and not when isWeird1164CustomScenarioBug is
      // set.
      if (Game.instance.currentBundleVersion >= 1061 && !SaveGameManager.isWeird1164CustomScenarioBug)
            offset = DataEncoder.Decode(out category, buffer, offset);

      return base.Deserialise(buffer, offset);
   }
}
