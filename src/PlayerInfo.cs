using System.Collections.Generic;

/// <summary>
/// Per-player defaults of the codex: statistics resolution, default priorities and how long a
/// notification stays up. A mod's player.json replaces the whole object.
/// </summary>
public class PlayerInfo : ISerialisable
{
  /// <summary>
  /// Records kept per in-game day for building production and player item statistics.
  /// </summary>
  public int buildingProductionRecordsPerDay = 30;
  public int playerItemRateRecordsPerDay = 30;
  public int playerItemQuantityRecordsPerDay = 30;

  /// <summary>
  /// Seconds a notification stays up; 0 or less keeps it until dismissed.
  /// </summary>
  public float defaultNotificationLength = 20f;

  /// <summary>
  /// The consumer kinds in default priority order, highest first.
  /// </summary>
  public List<ItemDemandBase.SourceType> defaultSourceDemandPriorities = new List<ItemDemandBase.SourceType>()
  {
    ItemDemandBase.SourceType.Construction,
    ItemDemandBase.SourceType.Road_Bridge_Construction,
    ItemDemandBase.SourceType.Repair,
    ItemDemandBase.SourceType.Military,
    ItemDemandBase.SourceType.Residents_Active_Needs,
    ItemDemandBase.SourceType.Production,
    ItemDemandBase.SourceType.Fuel,
    ItemDemandBase.SourceType.Research,
    ItemDemandBase.SourceType.Upgrade,
    ItemDemandBase.SourceType.Boat_Construction,
    ItemDemandBase.SourceType.Expedition,
    ItemDemandBase.SourceType.Train_Construction,
    ItemDemandBase.SourceType.Trade,
    ItemDemandBase.SourceType.Market_Contracts,
    ItemDemandBase.SourceType.Team_Storage,
    ItemDemandBase.SourceType.Resource_Exchange,
    ItemDemandBase.SourceType.Storage,
  };

  /// <summary>
  /// Buildings listed here take the first construction priority ranks; the others follow.
  /// </summary>
  public List<BuildingID> defaultBuildingConstructionPriorities = new List<BuildingID>();

  /// <summary>
  /// Items listed here take the first transport priority ranks; the others follow.
  /// </summary>
  public List<ItemID> defaultResourceTransportPriorities = new List<ItemID>();

  public int Serialise(byte[] buffer, int offset)
  {
    offset = DataEncoder.Encode(this.buildingProductionRecordsPerDay, buffer, offset);
    offset = DataEncoder.Encode(this.playerItemRateRecordsPerDay, buffer, offset);
    offset = DataEncoder.Encode(this.playerItemQuantityRecordsPerDay, buffer, offset);
    offset = DataEncoder.Encode(this.defaultNotificationLength, buffer, offset);
    offset = DataEncoder.Encode(this.defaultSourceDemandPriorities, buffer, offset);
    offset = DataEncoder.Encode(this.defaultBuildingConstructionPriorities, buffer, offset);
    offset = DataEncoder.Encode(this.defaultResourceTransportPriorities, buffer, offset);
    return offset;
  }

  public int Deserialise(byte[] buffer, int offset)
  {
    offset = DataEncoder.Decode(out this.buildingProductionRecordsPerDay, buffer, offset);
    offset = DataEncoder.Decode(out this.playerItemRateRecordsPerDay, buffer, offset);
    offset = DataEncoder.Decode(out this.playerItemQuantityRecordsPerDay, buffer, offset);
    offset = DataEncoder.Decode(out this.defaultNotificationLength, buffer, offset);
    offset = DataEncoder.Decode(out this.defaultSourceDemandPriorities, buffer, offset);
    offset = DataEncoder.Decode(out this.defaultBuildingConstructionPriorities, buffer, offset);
    offset = DataEncoder.Decode(out this.defaultResourceTransportPriorities, buffer, offset);
    return offset;
  }
}
