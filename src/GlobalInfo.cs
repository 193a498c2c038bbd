/*
 * Holds game-wide tuning values, such as check intervals, road, bridge and tunnel limits,
 * destruction time ranges, the list of ages, an AI boost and an item-to-projectile map, and moves
 * them through a byte buffer. Serialise writes every field in one fixed order, passing the offset
 * returned by each DataEncoder call into the next. Deserialise reads that same order, but each
 * field added later is read only when Game.instance.currentBundleVersion reaches its gate, so
 * older data leaves it at its initial value. JsonIgnore keeps a field out of Newtonsoft JSON but
 * not out of the binary form.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;

public class GlobalInfo : ISerialisable
{
  [JsonIgnore]
  public int syncCheckInterval = 1000;
  [JsonIgnore]
  public float zzz_itemDemandRecheckFrequency = 2f;
  [JsonIgnore]
  public float unitDemandRecheckFrequency = 2f;
  [JsonIgnore]
  public float zzz_playersEnergyCheckFrequency = 1f;
  [JsonIgnore]
  public float zzz_playersUnitCapacityCheckFrequency = 1f;
  /// <summary>
  /// Minimum and maximum fixed road length both default to 5; binary data holds them only from
  /// bundle version 130.
  /// </summary>
  [JsonIgnore]
  public int minFixedRoadLength = 5;
  [JsonIgnore]
  public int maxFixedRoadLength = 5;
  /// <summary>
  /// Included in JSON, unlike the ignored fields around it; binary data holds it from version 161.
  /// </summary>
  public int maxPathToFlagLength = 20;
  /// <summary>
  /// Unit destruction time spans 3 to 5 and building destruction time spans 45 to 60; all five
  /// destruction values are read only from version 273.
  /// </summary>
  [JsonIgnore]
  public float minUnitDestructionTime = 3f;
  [JsonIgnore]
  public float maxUnitDestructionTime = 5f;
  [JsonIgnore]
  public float minBuildingDestructionTime = 45f;
  [JsonIgnore]
  public float maxBuildingDestructionTime = 60f;
  [JsonIgnore]
  public float buildingDestructionAgeMultiplier = 1f;
  public float treeStumpLifetime = 480f;
  /// <summary>
  /// The five ages in order; the binary form writes them right after the road lengths, not in
  /// declaration order.
  /// </summary>
  [JsonIgnore]
  public List<Age> gameAges = new List<Age>()
  {
    Age.LEVEL_1,
    Age.LEVEL_2,
    Age.LEVEL_3,
    Age.LEVEL_4,
    Age.LEVEL_5
  };
  public int maxUnsupportedBridgeLength = 8;
  public int maxBridgeSupportHeight = 40;
  public int roadPathHeightLeewayNeeded = 8;
  public int trackHeightLeewayNeeded = 12;
  public float aiHardModeBaseBoost = 0.25f;
  /// <summary>
  /// Keyed with ItemIDComparer; maps ARROWS to ARROW and CANNONBALLS to CANNONBALL.
  /// </summary>
  public Dictionary<ItemID, ProjectileID> resourceProjectileConversionDict = new Dictionary<ItemID, ProjectileID>(ItemIDComparer.instance)
  {
    {
      ItemID.ARROWS,
      ProjectileID.ARROW
    },
    {
      ItemID.CANNONBALLS,
      ProjectileID.CANNONBALL
    }
  };
  public float militaryBuildingMinimumDistanceFixedAmount = 8f;
  public int minTunnelHeight = 20;
  public int maxTunnelLength = 50;
  public float collapsingMilitaryBuildingRepairMultiplier = 2f;

  /// <summary>
  /// Writes every field, JsonIgnore ones included, in exactly the order Deserialise reads them.
  /// Each Encode returns the offset just past what it wrote, which becomes the next call's start
  /// and is finally returned to the caller.
  /// </summary>
  public int Serialise(byte[] buffer, int offset)
  {
    offset = DataEncoder.Encode(this.syncCheckInterval, buffer, offset);
    offset = DataEncoder.Encode(this.zzz_itemDemandRecheckFrequency, buffer, offset);
    offset = DataEncoder.Encode(this.unitDemandRecheckFrequency, buffer, offset);
    offset = DataEncoder.Encode(this.zzz_playersEnergyCheckFrequency, buffer, offset);
    offset = DataEncoder.Encode(this.zzz_playersUnitCapacityCheckFrequency, buffer, offset);
    offset = DataEncoder.Encode(this.minFixedRoadLength, buffer, offset);
    offset = DataEncoder.Encode(this.maxFixedRoadLength, buffer, offset);
    offset = DataEncoder.Encode(this.gameAges, buffer, offset);
    offset = DataEncoder.Encode(this.maxPathToFlagLength, buffer, offset);
    offset = DataEncoder.Encode(this.minUnitDestructionTime, buffer, offset);
    offset = DataEncoder.Encode(this.maxUnitDestructionTime, buffer, offset);
    offset = DataEncoder.Encode(this.minBuildingDestructionTime, buffer, offset);
    offset = DataEncoder.Encode(this.maxBuildingDestructionTime, buffer, offset);
    offset = DataEncoder.Encode(this.buildingDestructionAgeMultiplier, buffer, offset);
    offset = DataEncoder.Encode(this.treeStumpLifetime, buffer, offset);
    offset = DataEncoder.Encode(this.maxUnsupportedBridgeLength, buffer, offset);
    offset = DataEncoder.Encode(this.maxBridgeSupportHeight, buffer, offset);
    offset = DataEncoder.Encode(this.roadPathHeightLeewayNeeded, buffer, offset);
    offset = DataEncoder.Encode(this.trackHeightLeewayNeeded, buffer, offset);
    offset = DataEncoder.Encode(this.aiHardModeBaseBoost, buffer, offset);
    offset = DataEncoder.Encode(this.resourceProjectileConversionDict, buffer, offset);
    offset = DataEncoder.Encode(this.militaryBuildingMinimumDistanceFixedAmount, buffer, offset);
    offset = DataEncoder.Encode(this.minTunnelHeight, buffer, offset);
    offset = DataEncoder.Encode(this.maxTunnelLength, buffer, offset);
    offset = DataEncoder.Encode(this.collapsingMilitaryBuildingRepairMultiplier, buffer, offset);
    return offset;
  }

  /// <summary>
  /// Reading order must match Serialise, and every field the data's bundle version lacks must be
  /// skipped, or all later fields would be decoded from the wrong bytes.
  /// </summary>
  public int Deserialise(byte[] buffer, int offset)
  {
    offset = DataEncoder.Decode(out this.syncCheckInterval, buffer, offset);
    offset = DataEncoder.Decode(out this.zzz_itemDemandRecheckFrequency, buffer, offset);
    offset = DataEncoder.Decode(out this.unitDemandRecheckFrequency, buffer, offset);
    offset = DataEncoder.Decode(out this.zzz_playersEnergyCheckFrequency, buffer, offset);
    offset = DataEncoder.Decode(out this.zzz_playersUnitCapacityCheckFrequency, buffer, offset);
    // Example: at currentBundleVersion 200 the road lengths, gameAges and maxPathToFlagLength are
    // read, while the destruction times and every later field keep their initial values.
    if (Game.instance.currentBundleVersion >= 130) {
      offset = DataEncoder.Decode(out this.minFixedRoadLength, buffer, offset);
      offset = DataEncoder.Decode(out this.maxFixedRoadLength, buffer, offset);
    }
    if (Game.instance.currentBundleVersion >= 152)
      offset = DataEncoder.Decode(out this.gameAges, buffer, offset);
    if (Game.instance.currentBundleVersion >= 161)
      offset = DataEncoder.Decode(out this.maxPathToFlagLength, buffer, offset);
    if (Game.instance.currentBundleVersion >= 273) {
      offset = DataEncoder.Decode(out this.minUnitDestructionTime, buffer, offset);
      offset = DataEncoder.Decode(out this.maxUnitDestructionTime, buffer, offset);
      offset = DataEncoder.Decode(out this.minBuildingDestructionTime, buffer, offset);
      offset = DataEncoder.Decode(out this.maxBuildingDestructionTime, buffer, offset);
      offset = DataEncoder.Decode(out this.buildingDestructionAgeMultiplier, buffer, offset);
    }
    if (Game.instance.currentBundleVersion >= 281)
      offset = DataEncoder.Decode(out this.treeStumpLifetime, buffer, offset);
    if (Game.instance.currentBundleVersion >= 517) {
      offset = DataEncoder.Decode(out this.maxUnsupportedBridgeLength, buffer, offset);
      offset = DataEncoder.Decode(out this.maxBridgeSupportHeight, buffer, offset);
    }
    if (Game.instance.currentBundleVersion >= 520)
      offset = DataEncoder.Decode(out this.roadPathHeightLeewayNeeded, buffer, offset);
    if (Game.instance.currentBundleVersion >= 526)
      offset = DataEncoder.Decode(out this.trackHeightLeewayNeeded, buffer, offset);
    if (Game.instance.currentBundleVersion >= 757)
      offset = DataEncoder.Decode(out this.aiHardModeBaseBoost, buffer, offset);
    // Below 1043 the map keeps what it already held, which for a new instance is the two-entry
    // default.
    if (Game.instance.currentBundleVersion >= 1043)
      offset = DataEncoder.Decode(out this.resourceProjectileConversionDict, buffer, offset);
    if (Game.instance.currentBundleVersion >= 1059)
      offset = DataEncoder.Decode(out this.militaryBuildingMinimumDistanceFixedAmount, buffer, offset);
    if (Game.instance.currentBundleVersion >= 1382) {
      offset = DataEncoder.Decode(out this.minTunnelHeight, buffer, offset);
      offset = DataEncoder.Decode(out this.maxTunnelLength, buffer, offset);
    }
    // Highest gate: data at version 1394 or later carries every field that Serialise writes.
    if (Game.instance.currentBundleVersion >= 1394)
      offset = DataEncoder.Decode(out this.collapsingMilitaryBuildingRepairMultiplier, buffer, offset);
    return offset;
  }
}
