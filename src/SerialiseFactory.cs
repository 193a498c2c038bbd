/*
 * Turns a one-byte type code stored with a serialised object into a new instance of the right
 * concrete class. The main table is keyed first by the requested base type and then by the code,
 * and the static constructor fills it once. Create<T>(byte) looks the code up under T, falls back
 * to T itself when nothing matches, and stamps the code on the new object. A second table pairs
 * five structure info classes with the class built from them; Create<T>(EntityInfo) and
 * AddCustomInfo both read it. AddCustom and AddCustomInfo extend or overwrite the first table at
 * run time, and they affect only objects created after the call.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Holds no instance state. Every member is static, so both tables are shared by every caller of
/// the factory.
/// </summary>
public class SerialiseFactory
{
  /// <summary>
  /// The outer key is the exact type passed as T to Create&lt;T&gt;(byte). The inner key is the
  /// byte code, and its value is the concrete class to instantiate. Several codes may share one
  /// class, and a code may map to the base type itself. Because the keys are bytes, each table can
  /// hold at most 256 codes, 0 through 255.
  /// </summary>
  private static Dictionary<Type, Dictionary<byte, Type>> dict;
  /// <summary>
  /// Maps the exact runtime class of an info object to the class that Create&lt;T&gt;(EntityInfo)
  /// builds from it. AddCustomInfo checks this table before it registers anything. Only the static
  /// constructor writes to it.
  /// </summary>
  private static Dictionary<Type, Type> infoTypeDict;

  /// <summary>
  /// Runs once, before any static member is first used, so later AddCustom calls always see the
  /// built-in entries and can overwrite them. Collection initialisers call Add, so a code listed
  /// twice in one table, or a base type added twice, throws during type initialisation and leaves
  /// the whole factory unusable. Keep each code unique within its table when editing. Insertion
  /// order inside a table has no effect on lookups, which is why many codes appear out of numeric
  /// order.
  /// </summary>
  static SerialiseFactory()
  {
    dict = new Dictionary<Type, Dictionary<byte, Type>>();
    infoTypeDict = new Dictionary<Type, Type>();
    // Code 0 builds a Sheep and code 2 builds a Cow. Any other code, for example 1, falls back to
    // Animal itself, which works only if Animal can be instantiated through a public parameterless
    // constructor.
    dict.Add(typeof (Animal), new Dictionary<byte, Type>()
    {
      {
        0,
        typeof (Sheep)
      },
      {
        2,
        typeof (Cow)
      }
    });
    // Codes 1 to 3 and the whole run 200 to 240 build a TransportBoat, which is 44 codes in all,
    // and code 4 builds a FishingBoat. Codes 0, 5 to 199 and 241 to 255 have no entry, so
    // Create<Boat>(0) returns a plain Boat whose byteTypeId is 0. A new transport code outside
    // these runs needs an entry here, or an AddCustom call, to produce a TransportBoat.
    dict.Add(typeof (Boat), new Dictionary<byte, Type>()
    {
      {
        1,
        typeof (TransportBoat)
      },
      {
        2,
        typeof (TransportBoat)
      },
      {
        3,
        typeof (TransportBoat)
      },
      {
        4,
        typeof (FishingBoat)
      },
      {
        200,
        typeof (TransportBoat)
      },
      {
        201,
        typeof (TransportBoat)
      },
      {
        202,
        typeof (TransportBoat)
      },
      {
        203,
        typeof (TransportBoat)
      },
      {
        204,
        typeof (TransportBoat)
      },
      {
        205,
        typeof (TransportBoat)
      },
      {
        206,
        typeof (TransportBoat)
      },
      {
        207,
        typeof (TransportBoat)
      },
      {
        208,
        typeof (TransportBoat)
      },
      {
        209,
        typeof (TransportBoat)
      },
      {
        210,
        typeof (TransportBoat)
      },
      {
        211,
        typeof (TransportBoat)
      },
      {
        212,
        typeof (TransportBoat)
      },
      {
        213,
        typeof (TransportBoat)
      },
      {
        214,
        typeof (TransportBoat)
      },
      {
        215,
        typeof (TransportBoat)
      },
      {
        216,
        typeof (TransportBoat)
      },
      {
        217,
        typeof (TransportBoat)
      },
      {
        218,
        typeof (TransportBoat)
      },
      {
        219,
        typeof (TransportBoat)
      },
      {
        220,
        typeof (TransportBoat)
      },
      {
        221,
        typeof (TransportBoat)
      },
      {
        222,
        typeof (TransportBoat)
      },
      {
        223,
        typeof (TransportBoat)
      },
      {
        224,
        typeof (TransportBoat)
      },
      {
        225,
        typeof (TransportBoat)
      },
      {
        226,
        typeof (TransportBoat)
      },
      {
        227,
        typeof (TransportBoat)
      },
      {
        228,
        typeof (TransportBoat)
      },
      {
        229,
        typeof (TransportBoat)
      },
      {
        230,
        typeof (TransportBoat)
      },
      {
        231,
        typeof (TransportBoat)
      },
      {
        232,
        typeof (TransportBoat)
      },
      {
        233,
        typeof (TransportBoat)
      },
      {
        234,
        typeof (TransportBoat)
      },
      {
        235,
        typeof (TransportBoat)
      },
      {
        236,
        typeof (TransportBoat)
      },
      {
        237,
        typeof (TransportBoat)
      },
      {
        238,
        typeof (TransportBoat)
      },
      {
        239,
        typeof (TransportBoat)
      },
      {
        240,
        typeof (TransportBoat)
      }
    });
    // Only code 32 (BaseBoatYard) and code 0 (Headquarters) have their own classes. Every other
    // building code yields a plain Building that still carries its code in byteTypeId.
    dict.Add(typeof (Building), new Dictionary<byte, Type>()
    {
      {
        32,
        typeof (BaseBoatYard)
      },
      {
        0,
        typeof (Headquarters)
      }
    });
    // Several codes share a class: 3, 4 and 100 build an AnimalField, 1, 2, 20 and 101 a
    // PlantableField, and 7, 9 and 102 a TreeField. The instance keeps its own code, so two
    // AnimalFields built from codes 3 and 4 differ only in byteTypeId. The StructureInfo table
    // further down has no entries for 3, 4, 101 or 102.
    dict.Add(typeof (Structure), new Dictionary<byte, Type>()
    {
      {
        1,
        typeof (PlantableField)
      },
      {
        0,
        typeof (TrainPlatformLayer)
      },
      {
        3,
        typeof (AnimalField)
      },
      {
        4,
        typeof (AnimalField)
      },
      {
        5,
        typeof (Pier)
      },
      {
        7,
        typeof (TreeField)
      },
      {
        2,
        typeof (PlantableField)
      },
      {
        9,
        typeof (TreeField)
      },
      {
        20,
        typeof (PlantableField)
      },
      {
        100,
        typeof (AnimalField)
      },
      {
        101,
        typeof (PlantableField)
      },
      {
        102,
        typeof (TreeField)
      }
    });
    // The codes fall into groups. Tree takes 2, 7, 8, 11 and 12; TreeStump takes 3, 14, 15, 16 and
    // 19; Mountain takes 40 to 44, 60 and 65. Single codes go to Snowman (66),
    // MountainNaturalResourceMine (100) and CrashedColonyShip (120), and Runestone takes both 121
    // and 122. Unlisted codes such as 1 give a plain Flora. Of these codes, only 100, 120, 121 and
    // 122 also appear in the FloraInfo table.
    dict.Add(typeof (Flora), new Dictionary<byte, Type>()
    {
      {
        2,
        typeof (Tree)
      },
      {
        3,
        typeof (TreeStump)
      },
      {
        7,
        typeof (Tree)
      },
      {
        8,
        typeof (Tree)
      },
      {
        11,
        typeof (Tree)
      },
      {
        12,
        typeof (Tree)
      },
      {
        14,
        typeof (TreeStump)
      },
      {
        15,
        typeof (TreeStump)
      },
      {
        16,
        typeof (TreeStump)
      },
      {
        19,
        typeof (TreeStump)
      },
      {
        40,
        typeof (Mountain)
      },
      {
        41,
        typeof (Mountain)
      },
      {
        42,
        typeof (Mountain)
      },
      {
        43,
        typeof (Mountain)
      },
      {
        44,
        typeof (Mountain)
      },
      {
        60,
        typeof (Mountain)
      },
      {
        65,
        typeof (Mountain)
      },
      {
        66,
        typeof (Snowman)
      },
      {
        100,
        typeof (MountainNaturalResourceMine)
      },
      {
        120,
        typeof (CrashedColonyShip)
      },
      {
        121,
        typeof (Runestone)
      },
      {
        122,
        typeof (Runestone)
      }
    });
    // Codes 1, 3 and 5 map to LandRoute itself, and unlisted codes fall back to LandRoute too.
    // Create<LandRoute> therefore returns a LandRoute for every code, and only byteTypeId varies.
    dict.Add(typeof (LandRoute), new Dictionary<byte, Type>()
    {
      {
        1,
        typeof (LandRoute)
      },
      {
        3,
        typeof (LandRoute)
      },
      {
        5,
        typeof (LandRoute)
      }
    });
    // Codes 0 and 1 both map to Projectile, the same class the fallback gives, so only the stored
    // code tells the two apart.
    dict.Add(typeof (Projectile), new Dictionary<byte, Type>()
    {
      {
        0,
        typeof (Projectile)
      },
      {
        1,
        typeof (Projectile)
      }
    });
    // The single entry maps code 0 to Train itself, so every code yields a Train.
    dict.Add(typeof (Train), new Dictionary<byte, Type>()
    {
      {
        0,
        typeof (Train)
      }
    });
    // Code 0 builds a TrainEngineCoal, and any other code gives a plain TrainEngine. The
    // TrainEngineInfo table below maps the same code 0 to CoalTrainEngineInfo.
    dict.Add(typeof (TrainEngine), new Dictionary<byte, Type>()
    {
      {
        0,
        typeof (TrainEngineCoal)
      }
    });
    // As with Train, the only entry maps code 0 to the base class, so every code yields a
    // TrainHopper.
    dict.Add(typeof (TrainHopper), new Dictionary<byte, Type>()
    {
      {
        0,
        typeof (TrainHopper)
      }
    });
    // Holds 28 codes between 0 and 29. Codes 4, 12, 15, 16 and 26 map explicitly to plain Unit,
    // and 11 and 13 have no entry, so they fall back to the same class. For example,
    // Create<Unit>(9) finds 9 and builds a FisherUnit with byteTypeId 9, while Create<Unit>(11)
    // finds nothing and builds a Unit with byteTypeId 11.
    dict.Add(typeof (Unit), new Dictionary<byte, Type>()
    {
      {
        0,
        typeof (CarrierUnit)
      },
      {
        1,
        typeof (UtilityUnit)
      },
      {
        2,
        typeof (BuilderUnit)
      },
      {
        3,
        typeof (ResidentUnit)
      },
      {
        14,
        typeof (PriestUnit)
      },
      {
        4,
        typeof (Unit)
      },
      {
        5,
        typeof (LumberjackUnit)
      },
      {
        6,
        typeof (ResourceCollectorUnit)
      },
      {
        7,
        typeof (BoatBuilderUnit)
      },
      {
        8,
        typeof (ForesterUnit)
      },
      {
        9,
        typeof (FisherUnit)
      },
      {
        15,
        typeof (Unit)
      },
      {
        10,
        typeof (SoldierUnit)
      },
      {
        12,
        typeof (Unit)
      },
      {
        16,
        typeof (Unit)
      },
      {
        17,
        typeof (OrchardPickerUnit)
      },
      {
        18,
        typeof (BoatCaptainUnit)
      },
      {
        19,
        typeof (WheatFarmerUnit)
      },
      {
        20,
        typeof (MountainMinerUnit)
      },
      {
        21,
        typeof (BakerUnit)
      },
      {
        22,
        typeof (BlacksmithUnit)
      },
      {
        23,
        typeof (TrainDriverUnit)
      },
      {
        24,
        typeof (VegetableFarmerUnit)
      },
      {
        25,
        typeof (CocoaFarmPickerUnit)
      },
      {
        26,
        typeof (Unit)
      },
      {
        27,
        typeof (RoadBridgeBuilderUnit)
      },
      {
        28,
        typeof (FishingBoatCaptainUnit)
      },
      {
        29,
        typeof (PreacherUnit)
      }
    });
    // Code 0 is the base class, and codes 1 to 5 each build a distinct subclass; 4
    // (BuildingConnection) is listed after 5, which does not matter. Codes above 5 give the base
    // class.
    dict.Add(typeof (TransportConnection), new Dictionary<byte, Type>()
    {
      {
        0,
        typeof (TransportConnection)
      },
      {
        1,
        typeof (RoadConnection)
      },
      {
        2,
        typeof (TrackConnection)
      },
      {
        3,
        typeof (SeaConnection)
      },
      {
        5,
        typeof (BuildingFlagConnection)
      },
      {
        4,
        typeof (BuildingConnection)
      }
    });
    // Code 0 builds the base class, 1 builds ItemDemand and 2 builds ItemCategoryDemand. Any other
    // code also gives ItemDemandBase.
    dict.Add(typeof (ItemDemandBase), new Dictionary<byte, Type>()
    {
      {
        0,
        typeof (ItemDemandBase)
      },
      {
        1,
        typeof (ItemDemand)
      },
      {
        2,
        typeof (ItemCategoryDemand)
      }
    });
    // byte.MaxValue, that is 255, maps to the base AI2Job, and codes 0, 1 and 10 to 28 map to
    // specific jobs. Codes 2 to 9 are unlisted and so also yield AI2Job, the same result as 255.
    // The AI2BuildingPlacementSpec, AI2CheckResourceEntry and Notification2 tables below follow
    // the same 255-for-base pattern.
    dict.Add(typeof (AI2Job), new Dictionary<byte, Type>()
    {
      {
        byte.MaxValue,
        typeof (AI2Job)
      },
      {
        0,
        typeof (AI2InitialProcessJob)
      },
      {
        1,
        typeof (AI2BuildInitialRoadsJob)
      },
      {
        10,
        typeof (AI2CheckFishingJob)
      },
      {
        12,
        typeof (AI2CheckTreesJob)
      },
      {
        13,
        typeof (AI2CheckMilitaryJob)
      },
      {
        11,
        typeof (AI2CheckMountainMineJob)
      },
      {
        14,
        typeof (AI2CheckResourceBalanceJob)
      },
      {
        15,
        typeof (AI2ProcessNewTerritoryJob)
      },
      {
        16,
        typeof (AI2CheckFarmLocationsJob)
      },
      {
        17,
        typeof (AI2CheckResearchJob)
      },
      {
        18,
        typeof (AI2CheckNaturalResourcesJob)
      },
      {
        19,
        typeof (AI2CheckRedundantPathsJob)
      },
      {
        20,
        typeof (AI2CheckBuildingFlagsJob)
      },
      {
        21,
        typeof (AI2CheckBuildingPrioritiesJob)
      },
      {
        22,
        typeof (AI2CheckFarmFieldsJob)
      },
      {
        23,
        typeof (AI2CheckBuildingEfficiencyJob)
      },
      {
        24,
        typeof (AI2CheckRoadLayerJob)
      },
      {
        25,
        typeof (AI2CheckSculptingJob)
      },
      {
        26,
        typeof (AI2CheckFlagConnectivityJob)
      },
      {
        27,
        typeof (AI2CheckBoatBuildingsJob)
      },
      {
        28,
        typeof (AI2CheckSpacePortJob)
      }
    });
    // Code 255 gives the base spec, and codes 0 to 6 give one subclass each. Code 2 is listed
    // before 1, with no effect on lookup.
    dict.Add(typeof (AI2BuildingPlacementSpec), new Dictionary<byte, Type>()
    {
      {
        byte.MaxValue,
        typeof (AI2BuildingPlacementSpec)
      },
      {
        0,
        typeof (AI2FishingHutPlacementSpec)
      },
      {
        2,
        typeof (AI2SheepFarmPlacementSpec)
      },
      {
        1,
        typeof (AI2MountainMinePlacementSpec)
      },
      {
        3,
        typeof (AI2OrchardPlacementSpec)
      },
      {
        4,
        typeof (AI2WheatFarmPlacementSpec)
      },
      {
        5,
        typeof (AI2CowFarmPlacementSpec)
      },
      {
        6,
        typeof (AI2HarbourPlacementSpec)
      }
    });
    // Has only two entries: 255 for the base and 100 for the alcohol variant. Every other code,
    // for example 0, also gives the base entry.
    dict.Add(typeof (AI2CheckResourceEntry), new Dictionary<byte, Type>()
    {
      {
        byte.MaxValue,
        typeof (AI2CheckResourceEntry)
      },
      {
        100,
        typeof (AI2CheckResourceAlcoholEntry)
      }
    });
    // Code 255 is the base; codes 0 to 5, 11 and 13 to 37 each have their own subclass. Codes 6 to
    // 10 and 12 have no entry and come back as a plain Notification2 carrying that code. A new
    // notification code needs an entry here before Create<Notification2> will build its subclass.
    dict.Add(typeof (Notification2), new Dictionary<byte, Type>()
    {
      {
        byte.MaxValue,
        typeof (Notification2)
      },
      {
        0,
        typeof (Notification2BuildingConstructionComplete)
      },
      {
        2,
        typeof (Notification2BuildingUpgradeComplete)
      },
      {
        1,
        typeof (Notification2TechResearchComplete)
      },
      {
        3,
        typeof (Notification2BoatConstructionComplete)
      },
      {
        4,
        typeof (Notification2ColonyBoatProvisionsReady)
      },
      {
        5,
        typeof (Notification2ColonyBoatProvisionsLoaded)
      },
      {
        11,
        typeof (Notification2MilitaryBuildingOccupied)
      },
      {
        13,
        typeof (Notification2TradeContractNew)
      },
      {
        14,
        typeof (Notification2TradeContractComplete)
      },
      {
        15,
        typeof (Notification2MountainNaturalResourceMineVisible)
      },
      {
        16,
        typeof (Notification2MountainNaturalResourceMineAvailable)
      },
      {
        17,
        typeof (Notification2NaturalResourceGroupVisible)
      },
      {
        18,
        typeof (Notification2NaturalResourceGroupAvailable)
      },
      {
        20,
        typeof (Notification2PlayerFriendlyDiscovered)
      },
      {
        19,
        typeof (Notification2PlayerHostileDiscovered)
      },
      {
        22,
        typeof (Notification2PlayerPeaceDeclared)
      },
      {
        21,
        typeof (Notification2PlayerWarDeclared)
      },
      {
        23,
        typeof (Notification2LandMassDiscovered)
      },
      {
        24,
        typeof (Notification2FirstResourceGenerated)
      },
      {
        25,
        typeof (Notification2TerritoryLost)
      },
      {
        26,
        typeof (Notification2WatchtowerCaptured)
      },
      {
        27,
        typeof (Notification2WatchtowerLost)
      },
      {
        28,
        typeof (Notification2TraderReputationIncreased)
      },
      {
        29,
        typeof (Notification2BuildingDismantled)
      },
      {
        30,
        typeof (Notification2RoadBridgeCompleted)
      },
      {
        31,
        typeof (Notification2TeamStorageContribution)
      },
      {
        32,
        typeof (Notification2RecoveredCrashedColonyShip)
      },
      {
        33,
        typeof (Notification2WaterContentVisible)
      },
      {
        34,
        typeof (Notification2WaterContentGroupVisible)
      },
      {
        35,
        typeof (Notification2PlayerGainedRunestone)
      },
      {
        36,
        typeof (Notification2SharedStoragePlacedNextToTerritory)
      },
      {
        37,
        typeof (Notification2SharedStorageMatchBuildingConstructed)
      }
    });
    // There is no code 0, so Create<EntityDataComponent>(0) yields the base type. Some classes
    // answer to several codes: 24, 45 and 46 all build BuildingStorageData, 116 and 118 build
    // BuildingProductionPlantableFarmData, and 115 and 119 build BuildingProductionTreeFarmData.
    // The info table for this family reuses most of these codes, but there 45 and 46 build
    // trade-ship sale and purchase info rather than plain storage data.
    dict.Add(typeof (EntityDataComponent), new Dictionary<byte, Type>()
    {
      {
        1,
        typeof (EntityOwnerData)
      },
      {
        2,
        typeof (EntityCustomMetaData)
      },
      {
        3,
        typeof (EntityStorageData)
      },
      {
        4,
        typeof (EntityOccupierData)
      },
      {
        5,
        typeof (EntityTimestampData)
      },
      {
        6,
        typeof (EntityLocomotorData)
      },
      {
        7,
        typeof (EntityEnergyConsumptionData)
      },
      {
        8,
        typeof (EntityDirectLocomotorData)
      },
      {
        9,
        typeof (EntityLifetimeStatsData)
      },
      {
        20,
        typeof (BuildingStructuresData)
      },
      {
        21,
        typeof (BuildingProductionData)
      },
      {
        112,
        typeof (BuildingProductionFishingHutData)
      },
      {
        113,
        typeof (BuildingProductionForestryData)
      },
      {
        110,
        typeof (BuildingProductionLumberjackData)
      },
      {
        114,
        typeof (BuildingProductionMountainMineData)
      },
      {
        115,
        typeof (BuildingProductionTreeFarmData)
      },
      {
        111,
        typeof (BuildingProductionResourceCollectorData)
      },
      {
        117,
        typeof (BuildingProductionRoadImproverData)
      },
      {
        123,
        typeof (BuildingProductionRoadBridgeConstructionDepotData)
      },
      {
        120,
        typeof (BuildingProductionBlessingBestowerData)
      },
      {
        121,
        typeof (BuildingBlessingReceiverData)
      },
      {
        116,
        typeof (BuildingProductionPlantableFarmData)
      },
      {
        118,
        typeof (BuildingProductionPlantableFarmData)
      },
      {
        119,
        typeof (BuildingProductionTreeFarmData)
      },
      {
        22,
        typeof (BuildingActiveNeedsData)
      },
      {
        23,
        typeof (BuildingLifetimeStatsData)
      },
      {
        24,
        typeof (BuildingStorageData)
      },
      {
        26,
        typeof (BuildingStorageOutgoingData)
      },
      {
        25,
        typeof (BuildingStorageIncomingData)
      },
      {
        34,
        typeof (BuildingStorageSpecialData)
      },
      {
        27,
        typeof (BuildingAcreageData)
      },
      {
        29,
        typeof (BuildingConstructionData)
      },
      {
        28,
        typeof (BuildingTechResearchData)
      },
      {
        30,
        typeof (BuildingFuelConsumptionData)
      },
      {
        31,
        typeof (BuildingMilitaryData)
      },
      {
        32,
        typeof (BuildingPortExpeditionData)
      },
      {
        33,
        typeof (BuildingPierData)
      },
      {
        53,
        typeof (BuildingPortData)
      },
      {
        54,
        typeof (BuildingTrainStationData)
      },
      {
        35,
        typeof (BuildingTradeTerminalData)
      },
      {
        36,
        typeof (BuildingPriorityLayersData)
      },
      {
        43,
        typeof (BuildingPriorityEntitiesData)
      },
      {
        37,
        typeof (BuildingStorageProductionData)
      },
      {
        40,
        typeof (BuildingStorageProductionIncomingData)
      },
      {
        38,
        typeof (BuildingStorageConstructionData)
      },
      {
        42,
        typeof (BuildingStorageConstructionIncomingData)
      },
      {
        39,
        typeof (BuildingStorageTemporaryData)
      },
      {
        41,
        typeof (BuildingProximityBoostData)
      },
      {
        45,
        typeof (BuildingStorageData)
      },
      {
        46,
        typeof (BuildingStorageData)
      },
      {
        47,
        typeof (BuildingBotCreationData)
      },
      {
        48,
        typeof (BuildingBotCreationSpecialData)
      },
      {
        18,
        typeof (BuildingStorageTransportOutgoingData)
      },
      {
        19,
        typeof (BuildingStorageTransportIncomingData)
      },
      {
        17,
        typeof (BuildingStorageHarbourExpeditionData)
      },
      {
        16,
        typeof (BuildingStorageTransportBufferData)
      },
      {
        49,
        typeof (BuildingProximityBoostTargetData)
      },
      {
        15,
        typeof (BuildingBoatyardDocksData)
      },
      {
        122,
        typeof (BuildingProductionFishingBoatData)
      },
      {
        55,
        typeof (BuildingAlliedTradeTerminalData)
      },
      {
        124,
        typeof (BuildingProximityLimitsData)
      },
      {
        125,
        typeof (BuildingResourceExchangeData)
      },
      {
        126,
        typeof (BuildingSharedStorageData)
      },
      {
        14,
        typeof (BuildingStorageRepairData)
      },
      {
        70,
        typeof (WaterContentFishProviderData)
      },
      {
        71,
        typeof (BuildingStorageRoadBridgeConstructionYardData)
      },
      {
        50,
        typeof (TrainLocomotorData)
      },
      {
        51,
        typeof (BoatLocomotorData)
      },
      {
        52,
        typeof (BuildingDeconstructionData)
      },
      {
        60,
        typeof (TrackPlatformNeighbourData)
      },
      {
        65,
        typeof (FishingBoatCatchData)
      },
      {
        100,
        typeof (UnitLifetimeStatsData)
      },
      {
        105,
        typeof (FlagLifetimeStatsData)
      }
    });
    // Covers codes 0 to 2 and 4 to 7. Code 3 is unlisted and gives the base class.
    dict.Add(typeof (FloorTileLayerDataComponent), new Dictionary<byte, Type>()
    {
      {
        0,
        typeof (FishStockData)
      },
      {
        1,
        typeof (ReservedOccupierData)
      },
      {
        2,
        typeof (BiomeData)
      },
      {
        4,
        typeof (FloorTileLayerBridgeData)
      },
      {
        5,
        typeof (FloorTileLayerAccessibilityData)
      },
      {
        6,
        typeof (FloorTileLayerSubHeightData)
      },
      {
        7,
        typeof (FloorTileLayerLandRouteData)
      }
    });
    // The largest table. Most commands sit between 0 and 149, with 160 for the multiplayer sync
    // check, 190 to 193 for forced processing commands and 200 to 210 for debug commands. Codes in
    // the gaps, such as 8, 12, 16 or 18, have no entry and fall back to UserCommand itself with
    // that code. The boat vehicle-stop confirmation uses 27 and its "2" variant 127; the train
    // pair uses 28 and 128.
    dict.Add(typeof (UserCommand), new Dictionary<byte, Type>()
    {
      {
        0,
        typeof (CreateBuildingUserCommand)
      },
      {
        1,
        typeof (CreateStructureUserCommand)
      },
      {
        2,
        typeof (CreateRoadUserCommand)
      },
      {
        3,
        typeof (CreateTrackUserCommand)
      },
      {
        5,
        typeof (DoSculptUserCommand)
      },
      {
        7,
        typeof (ClearStructuresUserCommand)
      },
      {
        9,
        typeof (DestroyBuildingUserCommand)
      },
      {
        10,
        typeof (DestroyStructureUserCommand)
      },
      {
        11,
        typeof (DestroyFlagUserCommand)
      },
      {
        4,
        typeof (StartTechResearchUserCommand)
      },
      {
        6,
        typeof (ChangeItemTransportPriorityUserCommand)
      },
      {
        13,
        typeof (AddBuildingStorageRuleUserCommand)
      },
      {
        14,
        typeof (ChangeBuildingStorageRuleUserCommand)
      },
      {
        15,
        typeof (RemoveBuildingStorageRuleUserCommand)
      },
      {
        17,
        typeof (ChangeResidenceAutoUpgradeUserCommand)
      },
      {
        19,
        typeof (AddFlagTransportRuleUserCommand)
      },
      {
        20,
        typeof (RemoveFlagTransportRuleUserCommand)
      },
      {
        21,
        typeof (CreateTrainUserCommand)
      },
      {
        22,
        typeof (DestroyItemUserCommand)
      },
      {
        24,
        typeof (RemoveTrainStopUserCommand)
      },
      {
        25,
        typeof (AddVehicleStopTransportRuleUserCommand)
      },
      {
        26,
        typeof (RemoveVehicleStopTransportRuleUserCommand)
      },
      {
        27,
        typeof (ConfirmBoatModifiedVehicleStopsUserCommand)
      },
      {
        28,
        typeof (ConfirmTrainModifiedVehicleStopsUserCommand)
      },
      {
        29,
        typeof (ClearPortCallsUserCommand)
      },
      {
        30,
        typeof (ClearTrainStopsUserCommand)
      },
      {
        31,
        typeof (ChangeTrainControlStateUserCommand)
      },
      {
        32,
        typeof (AdvanceTrainStationUserCommand)
      },
      {
        33,
        typeof (CreateTestTransportBoatUserCommand)
      },
      {
        36,
        typeof (RemovePortCallUserCommand)
      },
      {
        40,
        typeof (AddBuildingImportRuleUserCommand)
      },
      {
        34,
        typeof (RemoveBuildingImportRuleUserCommand)
      },
      {
        41,
        typeof (AddBuildingExportRuleUserCommand)
      },
      {
        42,
        typeof (RemoveBuildingExportRuleUserCommand)
      },
      {
        43,
        typeof (ChangeTransportBoatControlStateUserCommand)
      },
      {
        44,
        typeof (AdvanceTransportBoatPortUserCommand)
      },
      {
        45,
        typeof (StartBoatConstructionUserCommand)
      },
      {
        46,
        typeof (CancelBoatConstructionUserCommand)
      },
      {
        49,
        typeof (AddPlayerUserCommand)
      },
      {
        50,
        typeof (ChangeBuildingMilitaryFireUserCommand)
      },
      {
        51,
        typeof (ChangeBuildingProductionBalanceUserCommand)
      },
      {
        53,
        typeof (DestroyLandRouteUserCommand)
      },
      {
        54,
        typeof (RemoveTrackUserCommand)
      },
      {
        55,
        typeof (DestroyBridgeUserCommand)
      },
      {
        56,
        typeof (SyncCheckUserCommand)
      },
      {
        57,
        typeof (ChangeEntityNameUserCommand)
      },
      {
        201,
        typeof (DebugAddItemUserCommand)
      },
      {
        207,
        typeof (DebugAddBoatItemUserCommand)
      },
      {
        208,
        typeof (DebugAddTrainItemUserCommand)
      },
      {
        200,
        typeof (DebugAddUnitUserCommand)
      },
      {
        209,
        typeof (DebugClearAILogUserCommand)
      },
      {
        210,
        typeof (DebugResearchTechUserCommand)
      },
      {
        58,
        typeof (ChangeBuildingConstructionPriorityUserCommand)
      },
      {
        59,
        typeof (ChangeItemDemandSourceTypePriorityUserCommand)
      },
      {
        61,
        typeof (AssignHarbourExpeditionShipUserCommand)
      },
      {
        62,
        typeof (CancelColonyShipUserCommand)
      },
      {
        63,
        typeof (PrepareColonyShipExpeditionProvisionsUserCommand)
      },
      {
        64,
        typeof (CancelColonyShipProvisionsUserCommand)
      },
      {
        65,
        typeof (NavigateBoatUserCommand)
      },
      {
        66,
        typeof (AssignExpeditionBoatNewHarbourUserCommand)
      },
      {
        67,
        typeof (ChangeTransportBoatNavigationStateUserCommand)
      },
      {
        68,
        typeof (ChangeBuildingMilitaryArmingUserCommand)
      },
      {
        69,
        typeof (ChangeBuildingUpgradeUserCommand)
      },
      {
        70,
        typeof (AddTradeTerminalSellingRuleUserCommand)
      },
      {
        85,
        typeof (AddTradeTerminalSupplyRuleUserCommand)
      },
      {
        71,
        typeof (RemoveTradeTerminalSellingRuleUserCommand)
      },
      {
        60,
        typeof (RemoveTradeTerminalSupplyRuleUserCommand)
      },
      {
        72,
        typeof (AddTradeTerminalPurchaseOrderUserCommand)
      },
      {
        73,
        typeof (RemoveTradeTerminalPurchaseOrderUserCommand)
      },
      {
        74,
        typeof (AddBuildingPriorityLayersUserCommand)
      },
      {
        75,
        typeof (RemoveBuildingPriorityLayersUserCommand)
      },
      {
        76,
        typeof (ChangePlayerRelationshipUserCommand)
      },
      {
        77,
        typeof (SetBuildingMilitaryPriorityBuildingUserCommand)
      },
      {
        78,
        typeof (RemoveBuildingMilitaryPriorityBuildingUserCommand)
      },
      {
        79,
        typeof (DoSculptResetUserCommand)
      },
      {
        101,
        typeof (DoSculptSideResetUserCommand)
      },
      {
        202,
        typeof (DebugAddTimestampUserCommand)
      },
      {
        203,
        typeof (DebugRemoveTimestampUserCommand)
      },
      {
        204,
        typeof (DebugCustomLogCommand)
      },
      {
        205,
        typeof (DebugPlayerCustomLogCommand)
      },
      {
        206,
        typeof (DebugGameCustomLogCommand)
      },
      {
        81,
        typeof (AutoDrawStructuresUserCommand)
      },
      {
        82,
        typeof (CreatePathUserCommand)
      },
      {
        83,
        typeof (DestroyPathTileUserCommand)
      },
      {
        84,
        typeof (IncreaseMilitarySizeUserCommand)
      },
      {
        86,
        typeof (ChangeResourceCollectorNaturalResourceTypeUserCommand)
      },
      {
        87,
        typeof (ClearAllBuildingPriorityLayersUserCommand)
      },
      {
        88,
        typeof (ScoutUserCommand)
      },
      {
        89,
        typeof (CancelTechResearchUserCommand)
      },
      {
        90,
        typeof (ChangeBuildingProductionStateUserCommand)
      },
      {
        91,
        typeof (ChangeTradeTerminalSellingRuleAmountUserCommand)
      },
      {
        92,
        typeof (ChangeTradeTerminalPurchaseOrderAmountUserCommand)
      },
      {
        80,
        typeof (ChangeTradeTerminalSupplyRuleAmountUserCommand)
      },
      {
        93,
        typeof (EngageMarketContractUserCommand)
      },
      {
        94,
        typeof (UnengageMarketContractUserCommand)
      },
      {
        95,
        typeof (RemoveFinishedMarketContractUserCommand)
      },
      {
        96,
        typeof (LoadGameUserCommand)
      },
      {
        97,
        typeof (ChangeColonyNameUserCommand)
      },
      {
        98,
        typeof (DestroyBoatUserCommand)
      },
      {
        99,
        typeof (DestroyTrackUserCommand)
      },
      {
        100,
        typeof (DestroyTrainUserCommand)
      },
      {
        102,
        typeof (CancelExpeditionUserCommand)
      },
      {
        103,
        typeof (ChangeItemDemandSourceTypeBuildingTypePriorityUserCommand)
      },
      {
        104,
        typeof (ChangeBuildingPrioritisationUserCommand)
      },
      {
        105,
        typeof (ChangeBuildingStorageForceExportUserCommand)
      },
      {
        106,
        typeof (ChangeItemCategoryDemandSourceTypeBuildingTypePriorityUserCommand)
      },
      {
        107,
        typeof (ChangeForestryTreeTypeUserCommand)
      },
      {
        108,
        typeof (AddBoatTransportRuleUserCommand)
      },
      {
        109,
        typeof (AddBuildingTransportRuleUserCommand)
      },
      {
        110,
        typeof (RemoveBuildingTransportRuleUserCommand)
      },
      {
        111,
        typeof (ChangeBuildingConstructionStatusUserCommand)
      },
      {
        112,
        typeof (ChangeTrackOneWaySignalUserCommand)
      },
      {
        113,
        typeof (ChangeBuildingUpgradeStatusUserCommand)
      },
      {
        116,
        typeof (ChangeBuildingSettingsUserCommand)
      },
      {
        117,
        typeof (ChangeFlagSettingsUserCommand)
      },
      {
        118,
        typeof (ChangeItemCategoryDemandSourceTypePriorityUserCommand)
      },
      {
        119,
        typeof (CreateResourceUserCommand)
      },
      {
        120,
        typeof (StartBuildingDeconstructionUserCommand)
      },
      {
        121,
        typeof (ClearBuildingExportRulesUserCommand)
      },
      {
        123,
        typeof (ChangeBuildingProductionClearanceModeUserCommand)
      },
      {
        124,
        typeof (ClearStorageYardsResourcesUserCommand)
      },
      {
        125,
        typeof (CreateFlagUserCommand)
      },
      {
        126,
        typeof (ChangeVehicleStopsModificationStateUserCommand)
      },
      {
        127,
        typeof (ConfirmBoatModifiedVehicleStops2UserCommand)
      },
      {
        128,
        typeof (ConfirmTrainModifiedVehicleStops2UserCommand)
      },
      {
        129,
        typeof (CancelBoatExpeditionNewHarbourUserCommand)
      },
      {
        130,
        typeof (CreateRoadBridgeUserCommand)
      },
      {
        131,
        typeof (AssignRoadBridgeConstructionDepotUserCommand)
      },
      {
        132,
        typeof (UnassignRoadBridgeConstructionDepotUserCommand)
      },
      {
        133,
        typeof (RemoveRoadBridgeUserCommand)
      },
      {
        134,
        typeof (ClearAllBuildingPriorityEntitiesUserCommand)
      },
      {
        135,
        typeof (AddBuildingPriorityEntitiesUserCommand)
      },
      {
        136,
        typeof (RemoveBuildingPriorityEntitiesUserCommand)
      },
      {
        137,
        typeof (AddAlliedTradeTerminalContributionRuleUserCommand)
      },
      {
        138,
        typeof (RemoveAlliedTradeTerminalContributionRuleUserCommand)
      },
      {
        139,
        typeof (AddAlliedTradeTerminalWithdrawalOrderUserCommand)
      },
      {
        140,
        typeof (RemoveAlliedTradeTerminalWithdrawalOrderUserCommand)
      },
      {
        141,
        typeof (ChangeAlliedTradeTerminalContributionRuleAmountUserCommand)
      },
      {
        142,
        typeof (ChangeAlliedTradeTerminalWithdrawalOrderAmountUserCommand)
      },
      {
        143,
        typeof (ChangeColonyColourUserCommand)
      },
      {
        144,
        typeof (CreateTunnelUserCommand)
      },
      {
        145,
        typeof (RemoveTunnelUserCommand)
      },
      {
        146,
        typeof (ConcedeGameUserCommand)
      },
      {
        147,
        typeof (AddResourceExchangeRequestUserCommand)
      },
      {
        148,
        typeof (RemoveResourceExchangeRequestUserCommand)
      },
      {
        149,
        typeof (ChangeResourceExchangeRequestAmountUserCommand)
      },
      {
        114,
        typeof (ChangeBuildingResearchStatusUserCommand)
      },
      {
        160,
        typeof (MultiplayerSyncCheckUserCommand)
      },
      {
        190,
        typeof (ForceCompleteWorkerProcessingUserCommand)
      },
      {
        191,
        typeof (ForceReturnToIdleProcessingUserCommand)
      },
      {
        192,
        typeof (ForceVictoryRecheckUserCommand)
      },
      {
        193,
        typeof (ForceCarrierCheckUserCommand)
      }
    });
    // The only entry is code 0, ScenarioPlayerStartMarker. Other codes give a plain Utility.
    dict.Add(typeof (Utility), new Dictionary<byte, Type>()
    {
      {
        0,
        typeof (ScenarioPlayerStartMarker)
      }
    });
    // Code 0 is the only entry and builds SheepInfo. There is no entry for 2, so
    // Create<AnimalInfo>(2) returns a base AnimalInfo even though Create<Animal>(2) returns a Cow.
    dict.Add(typeof (AnimalInfo), new Dictionary<byte, Type>()
    {
      {
        0,
        typeof (SheepInfo)
      }
    });
    // Code 0 builds FishingBoatInfo and 4 builds DeepSeaFishingBoatInfo. These codes do not line
    // up with the Boat table, where 4 is FishingBoat and 0 has no entry, because each table is
    // looked up on its own by its own T.
    dict.Add(typeof (BoatInfo), new Dictionary<byte, Type>()
    {
      {
        0,
        typeof (FishingBoatInfo)
      },
      {
        4,
        typeof (DeepSeaFishingBoatInfo)
      }
    });
    // BuildingInfo is registered with an empty table. Create<BuildingInfo> therefore always takes
    // the table branch yet always builds a BuildingInfo, the same result as the unregistered
    // fallback, until AddCustom puts codes into it.
    dict.Add(typeof (BuildingInfo), new Dictionary<byte, Type>());
    // Only the four special flora codes 100, 120, 121 and 122 have subclasses, with 121 and 122
    // sharing RunestoneInfo. Every tree, stump or mountain code gives a plain FloraInfo.
    dict.Add(typeof (FloraInfo), new Dictionary<byte, Type>()
    {
      {
        100,
        typeof (MountainNaturalResourceMineInfo)
      },
      {
        120,
        typeof (CrashedColonyShipInfo)
      },
      {
        121,
        typeof (RunestoneInfo)
      },
      {
        122,
        typeof (RunestoneInfo)
      }
    });
    // Holds eight codes: 1, 2 and 20 share PlantableFieldInfo, and 7 and 9 share TreeFieldInfo.
    // Codes 3, 4, 101 and 102 build structures in the Structure table but have no entry here, so
    // they give a plain StructureInfo. The five info classes used here are the same five paired in
    // infoTypeDict at the end of the constructor.
    dict.Add(typeof (StructureInfo), new Dictionary<byte, Type>()
    {
      {
        0,
        typeof (TrainPlatformInfo)
      },
      {
        1,
        typeof (PlantableFieldInfo)
      },
      {
        2,
        typeof (PlantableFieldInfo)
      },
      {
        5,
        typeof (PierInfo)
      },
      {
        7,
        typeof (TreeFieldInfo)
      },
      {
        100,
        typeof (AnimalFieldInfo)
      },
      {
        9,
        typeof (TreeFieldInfo)
      },
      {
        20,
        typeof (PlantableFieldInfo)
      }
    });
    // The single entry maps code 0 to CoalTrainEngineInfo; any other code gives a plain
    // TrainEngineInfo.
    dict.Add(typeof (TrainEngineInfo), new Dictionary<byte, Type>()
    {
      {
        0,
        typeof (CoalTrainEngineInfo)
      }
    });
    // Codes come in short runs per class, for example 20 to 22 for ArrowDamageTechInfo, 40 to 42
    // for MiningTechInfo and 43 to 45 for MiningSpeedTechInfo. AgricultureTechInfo covers nine
    // scattered codes: 15 to 17, 105 to 108, 110 and 111. ConstructionTechInfo takes 50, 51, 52
    // and 54 but not 53, so Create<TechInfo>(53) returns a plain TechInfo. OpticsTechInfo at 9 is
    // listed between 51 and 52, which has no effect.
    dict.Add(typeof (TechInfo), new Dictionary<byte, Type>()
    {
      {
        110,
        typeof (AgricultureTechInfo)
      },
      {
        111,
        typeof (AgricultureTechInfo)
      },
      {
        15,
        typeof (AgricultureTechInfo)
      },
      {
        16,
        typeof (AgricultureTechInfo)
      },
      {
        17,
        typeof (AgricultureTechInfo)
      },
      {
        105,
        typeof (AgricultureTechInfo)
      },
      {
        106,
        typeof (AgricultureTechInfo)
      },
      {
        107,
        typeof (AgricultureTechInfo)
      },
      {
        108,
        typeof (AgricultureTechInfo)
      },
      {
        20,
        typeof (ArrowDamageTechInfo)
      },
      {
        21,
        typeof (ArrowDamageTechInfo)
      },
      {
        22,
        typeof (ArrowDamageTechInfo)
      },
      {
        30,
        typeof (ArmourTechInfo)
      },
      {
        31,
        typeof (ArmourTechInfo)
      },
      {
        32,
        typeof (ArmourTechInfo)
      },
      {
        35,
        typeof (MilitaryRepairTechInfo)
      },
      {
        36,
        typeof (MilitaryRepairTechInfo)
      },
      {
        37,
        typeof (MilitaryRepairTechInfo)
      },
      {
        70,
        typeof (AstronomyTechInfo)
      },
      {
        0,
        typeof (CoppicingTechInfo)
      },
      {
        1,
        typeof (CoppicingTechInfo)
      },
      {
        2,
        typeof (CoppicingTechInfo)
      },
      {
        5,
        typeof (ConstructionSpeedTechInfo)
      },
      {
        6,
        typeof (ConstructionSpeedTechInfo)
      },
      {
        7,
        typeof (ConstructionSpeedTechInfo)
      },
      {
        25,
        typeof (CannonballDamageTechInfo)
      },
      {
        26,
        typeof (CannonballDamageTechInfo)
      },
      {
        27,
        typeof (CannonballDamageTechInfo)
      },
      {
        40,
        typeof (MiningTechInfo)
      },
      {
        41,
        typeof (MiningTechInfo)
      },
      {
        42,
        typeof (MiningTechInfo)
      },
      {
        43,
        typeof (MiningSpeedTechInfo)
      },
      {
        44,
        typeof (MiningSpeedTechInfo)
      },
      {
        45,
        typeof (MiningSpeedTechInfo)
      },
      {
        50,
        typeof (ConstructionTechInfo)
      },
      {
        51,
        typeof (ConstructionTechInfo)
      },
      {
        9,
        typeof (OpticsTechInfo)
      },
      {
        52,
        typeof (ConstructionTechInfo)
      },
      {
        54,
        typeof (ConstructionTechInfo)
      },
      {
        71,
        typeof (EngineeringTechInfo)
      },
      {
        72,
        typeof (EngineeringTechInfo)
      },
      {
        80,
        typeof (ResidenceProductionTechInfo)
      },
      {
        81,
        typeof (ResidenceProductionTechInfo)
      },
      {
        85,
        typeof (TradePortsTechInfo)
      },
      {
        86,
        typeof (TradePortsTechInfo)
      },
      {
        87,
        typeof (TradePortsTechInfo)
      },
      {
        90,
        typeof (TradeIntervalTechInfo)
      },
      {
        91,
        typeof (TradeIntervalTechInfo)
      },
      {
        95,
        typeof (TradeCommissionTechInfo)
      },
      {
        96,
        typeof (TradeCommissionTechInfo)
      },
      {
        100,
        typeof (PrintingTechInfo)
      },
      {
        101,
        typeof (PrintingTechInfo)
      },
      {
        102,
        typeof (BuildingProductionSpeedTechInfo)
      },
      {
        103,
        typeof (BuildingProductionSpeedTechInfo)
      },
      {
        115,
        typeof (SteamEngineTechInfo)
      },
      {
        116,
        typeof (SteamEngineTechInfo)
      },
      {
        120,
        typeof (ResearchSpeedTechInfo)
      },
      {
        121,
        typeof (ResearchSpeedTechInfo)
      },
      {
        122,
        typeof (ResearchSpeedTechInfo)
      },
      {
        77,
        typeof (LandRoutesBoostTechInfo)
      },
      {
        67,
        typeof (BoatSpeedBoostTechInfo)
      }
    });
    // Shares most codes with the EntityDataComponent table: for example, 31 builds
    // BuildingMilitaryData there and BuildingMilitaryDataInfo here. This table also has codes the
    // data table lacks (44, 56, 57). It lacks others that the data table has, such as 1, 2, 4, 5,
    // 9, 23, 49 and 52, and those give a plain EntityDataComponentInfo.
    dict.Add(typeof (EntityDataComponentInfo), new Dictionary<byte, Type>()
    {
      {
        3,
        typeof (EntityStorageDataInfo)
      },
      {
        6,
        typeof (EntityLocomotorDataInfo)
      },
      {
        7,
        typeof (EntityEnergyConsumptionDataInfo)
      },
      {
        8,
        typeof (EntityDirectLocomotorDataInfo)
      },
      {
        20,
        typeof (BuildingStructuresDataInfo)
      },
      {
        21,
        typeof (BuildingProductionDataInfo)
      },
      {
        112,
        typeof (BuildingProductionFishingHutDataInfo)
      },
      {
        113,
        typeof (BuildingProductionForestryDataInfo)
      },
      {
        110,
        typeof (BuildingProductionLumberjackDataInfo)
      },
      {
        114,
        typeof (BuildingProductionMountainMineDataInfo)
      },
      {
        115,
        typeof (BuildingProductionTreeFarmDataInfo)
      },
      {
        111,
        typeof (BuildingProductionResourceCollectorDataInfo)
      },
      {
        117,
        typeof (BuildingProductionRoadImproverDataInfo)
      },
      {
        123,
        typeof (BuildingProductionRoadBridgeConstructionDepotDataInfo)
      },
      {
        120,
        typeof (BuildingProductionBlessingBestowerDataInfo)
      },
      {
        121,
        typeof (BuildingBlessingReceiverDataInfo)
      },
      {
        116,
        typeof (BuildingProductionPlantableFarmDataInfo)
      },
      {
        118,
        typeof (BuildingProductionPlantableFarmDataInfo)
      },
      {
        119,
        typeof (BuildingProductionTreeFarmDataInfo)
      },
      {
        22,
        typeof (BuildingActiveNeedsInfo)
      },
      {
        24,
        typeof (BuildingStorageDataInfo)
      },
      {
        25,
        typeof (BuildingStorageIncomingDataInfo)
      },
      {
        26,
        typeof (BuildingStorageOutgoingDataInfo)
      },
      {
        34,
        typeof (BuildingStorageSpecialDataInfo)
      },
      {
        30,
        typeof (BuildingFuelConsumptionDataInfo)
      },
      {
        27,
        typeof (BuildingAcreageDataInfo)
      },
      {
        31,
        typeof (BuildingMilitaryDataInfo)
      },
      {
        33,
        typeof (BuildingPierDataInfo)
      },
      {
        53,
        typeof (BuildingPortDataInfo)
      },
      {
        32,
        typeof (BuildingPortExpeditionDataInfo)
      },
      {
        54,
        typeof (BuildingTrainStationDataInfo)
      },
      {
        35,
        typeof (BuildingTradeTerminalDataInfo)
      },
      {
        36,
        typeof (BuildingPriorityLayersDataInfo)
      },
      {
        43,
        typeof (BuildingPriorityEntitiesDataInfo)
      },
      {
        37,
        typeof (BuildingStorageProductionDataInfo)
      },
      {
        40,
        typeof (BuildingStorageProductionIncomingDataInfo)
      },
      {
        38,
        typeof (BuildingStorageConstructionDataInfo)
      },
      {
        42,
        typeof (BuildingStorageConstructionIncomingDataInfo)
      },
      {
        39,
        typeof (BuildingStorageTemporaryDataInfo)
      },
      {
        41,
        typeof (BuildingProximityBoostDataInfo)
      },
      {
        29,
        typeof (BuildingConstructionDataInfo)
      },
      {
        44,
        typeof (ResourceCollectorProductionAbilitiesDataInfo)
      },
      {
        45,
        typeof (BuildingStorageTradeShipSaleDataInfo)
      },
      {
        46,
        typeof (BuildingStorageTradeShipPurchaseDataInfo)
      },
      {
        47,
        typeof (BuildingBotCreationDataInfo)
      },
      {
        48,
        typeof (BuildingBotCreationSpecialDataInfo)
      },
      {
        28,
        typeof (BuildingTechResearchDataInfo)
      },
      {
        18,
        typeof (BuildingStorageTransportOutgoingDataInfo)
      },
      {
        19,
        typeof (BuildingStorageTransportIncomingDataInfo)
      },
      {
        17,
        typeof (BuildingStorageHarbourExpeditionDataInfo)
      },
      {
        16,
        typeof (BuildingStorageTransportBufferDataInfo)
      },
      {
        15,
        typeof (BuildingBoatyardDocksDataInfo)
      },
      {
        122,
        typeof (BuildingProductionFishingBoatDataInfo)
      },
      {
        55,
        typeof (BuildingAlliedTradeTerminalDataInfo)
      },
      {
        56,
        typeof (BuildingStorageAlliedResourceExchangeIncomingDataInfo)
      },
      {
        57,
        typeof (BuildingStorageAlliedResourceExchangeOutgoingDataInfo)
      },
      {
        124,
        typeof (BuildingProximityLimitsDataInfo)
      },
      {
        125,
        typeof (BuildingResourceExchangeDataInfo)
      },
      {
        126,
        typeof (BuildingSharedStorageDataInfo)
      },
      {
        14,
        typeof (BuildingStorageRepairDataInfo)
      },
      {
        70,
        typeof (WaterContentFishProviderDataInfo)
      },
      {
        71,
        typeof (BuildingStorageRoadBridgeConstructionYardDataInfo)
      },
      {
        50,
        typeof (TrainLocomotorDataInfo)
      },
      {
        51,
        typeof (BoatLocomotorDataInfo)
      },
      {
        65,
        typeof (FishingBoatCatchDataInfo)
      }
    });
    // Holds 16 entries spread over 0 to 15 and 20 to 21. Codes 3 and 6 have no entry inside the
    // low run and give the base info class.
    dict.Add(typeof (ScenarioVictoryConditionInfo), new Dictionary<byte, Type>()
    {
      {
        0,
        typeof (ScenarioVictoryDominationInfo)
      },
      {
        5,
        typeof (ScenarioVictoryCashMoneyBalanceInfo)
      },
      {
        10,
        typeof (ScenarioVictoryConstructBoatsInfo)
      },
      {
        1,
        typeof (ScenarioVictoryConstructBuildingsInfo)
      },
      {
        2,
        typeof (ScenarioVictoryItemHorderInfo)
      },
      {
        7,
        typeof (ScenarioVictoryResearchedTechInfo)
      },
      {
        8,
        typeof (ScenarioVictoryTraderReputationInfo)
      },
      {
        9,
        typeof (ScenarioVictoryTutorialCompleteInfo)
      },
      {
        11,
        typeof (ScenarioVictoryResourceStorageInfo)
      },
      {
        4,
        typeof (ScenarioVictoryHoldEntityInTerritoryInfo)
      },
      {
        12,
        typeof (ScenarioVictoryRecoverCrashedColonyShipInfo)
      },
      {
        13,
        typeof (ScenarioVictoryVictoryPointsInfo)
      },
      {
        14,
        typeof (ScenarioVictoryFulfilSupplyTaskInfo)
      },
      {
        15,
        typeof (ScenarioVictoryBuildLargeSnowbotsInfo)
      },
      {
        20,
        typeof (ScenarioVictoryMostCashMoneyInfo)
      },
      {
        21,
        typeof (ScenarioVictoryMostVictoryPointsInfo)
      }
    });
    // Has only two codes: 0 for the cash-money measurement and 1 for the victory-points
    // measurement.
    dict.Add(typeof (ScenarioVictoryMeasurementInfo), new Dictionary<byte, Type>()
    {
      {
        0,
        typeof (ScenarioVictoryMeasurementCashMoneyInfo)
      },
      {
        1,
        typeof (ScenarioVictoryMeasurementVictoryPointsInfo)
      }
    });
    // These five pairs link each structure info class to the structure it describes, matching the
    // codes in the Structure and StructureInfo tables; for example, 5 builds Pier in one and
    // PierInfo in the other. TrainPlatformInfo pairs with TrainPlatformLayer. AddCustomInfo
    // rejects any subInfoType not listed here, so this list also fixes which info classes it
    // accepts.
    infoTypeDict.Add(typeof (AnimalFieldInfo), typeof (AnimalField));
    infoTypeDict.Add(typeof (PlantableFieldInfo), typeof (PlantableField));
    infoTypeDict.Add(typeof (TreeFieldInfo), typeof (TreeField));
    infoTypeDict.Add(typeof (TrainPlatformInfo), typeof (TrainPlatformLayer));
    infoTypeDict.Add(typeof (PierInfo), typeof (Pier));
  }

  /// <summary>
  /// Builds the object for a serialised byte code under base type T. The chosen class must have a
  /// public parameterless constructor, or Activator.CreateInstance throws. It must also derive from
  /// or implement T, or the (T) cast throws InvalidCastException; AddCustom does not check this.
  /// The returned object always carries typeId, even when the code was unknown, so the code stays
  /// on the object.
  /// </summary>
  public static T Create<T>(byte typeId) where T : IExtSerialisable
  {
    Dictionary<byte, Type> dictionary;
    // T must match a registered key exactly. Create<Cow>(2) finds no table and goes to the
    // fallback, building a Cow with code 2 instead of consulting the Animal table.
    if (dict.TryGetValue(typeof (T), out dictionary))
    {
      // When the code is missing from an existing table, the base type itself is the default. For
      // example, Create<Boat>(0) keeps type as Boat because the Boat table has no entry for 0.
      Type type = typeof (T);
      if (dictionary.ContainsKey(typeId))
        type = dictionary[typeId];
      // Creates the object by reflection on every call. Its constructor runs before byteTypeId is
      // assigned on the next line, so the constructor cannot see the code.
      T instance = (T) Activator.CreateInstance(type);
      // Assigned through the IExtSerialisable member for mapped and unmapped codes alike. For
      // example, Create<Structure>(4) returns an AnimalField whose byteTypeId is 4, which tells it
      // apart from one built with 3.
      instance.byteTypeId = typeId;
      return instance;
    }

    // Handles base types that have no table at all by building T itself, so T must be concrete
    // with a public parameterless constructor or this throws.
    T defaultInstance = (T) Activator.CreateInstance(typeof (T));
    defaultInstance.byteTypeId = typeId;
    return defaultInstance;
  }

  /// <summary>
  /// Chooses the class from an info object instead of a byte code and leaves byteTypeId unset. A
  /// null entityInfo throws a NullReferenceException at the GetType call.
  /// </summary>
  public static T Create<T>(EntityInfo entityInfo) where T : IExtSerialisable
  {
    Type type;
    // The lookup uses the exact runtime class. A PierInfo yields a new Pier, while a subclass of
    // PierInfo, or any info class outside the five pairs, yields a plain Entity. The result is
    // cast to T, so asking for a T more specific than Entity, such as Structure, with an unpaired
    // info throws InvalidCastException.
    return infoTypeDict.TryGetValue(entityInfo.GetType(), out type)
      ? (T) Activator.CreateInstance(type)
      : (T) Activator.CreateInstance(typeof (Entity));
  }

  /// <summary>
  /// Registers or replaces one code under mainType. If mainType has no table yet, an empty one is
  /// created and registered, after which Create&lt;mainType&gt; takes the table branch; unlisted
  /// codes still produce mainType itself. subType is not checked against mainType, so a mismatch
  /// shows up only when Create casts the new instance.
  /// </summary>
  public static void AddCustom(Type mainType, byte byteTypeId, Type subType)
  {
    Dictionary<byte, Type> dictionary;
    if (!dict.TryGetValue(mainType, out dictionary))
    {
      dictionary = new Dictionary<byte, Type>();
      dict.Add(mainType, dictionary);
    }

    // The indexer, unlike Add, overwrites instead of throwing. AddCustom(typeof(Unit), 9, X)
    // replaces FisherUnit for code 9, while AddCustom(typeof(Unit), 11, X) adds a new code that
    // previously fell back to Unit.
    dictionary[byteTypeId] = subType;
    // Logs the table size after the change. Adding code 11 to the 28-entry Unit table logs 29,
    // while overwriting code 9 logs 28 again, so an unchanged count signals a replacement.
    UnityEngine.Debug.LogFormat("#SFACT# AddCustom 2 mainType: {0}, byteTypeId: {1}, subType: {2} ---new count: {3}",
      mainType, byteTypeId, subType, dictionary.Count);
  }

  /// <summary>
  /// Registers a mod info subtype under infoType, provided subInfoType already has a concrete class
  /// paired with it in infoTypeDict. Only the five info types paired at the end of the static
  /// constructor can resolve here. For any other subInfoType the call is logged and then does
  /// nothing, with no error.
  /// </summary>
  public static void AddCustomInfo(Type infoType, byte byteTypeId, Type subInfoType)
  {
    UnityEngine.Debug.LogFormat(
      "#SFACT# AddCustomInfo - mainType: {0}, byteTypeId: {1}, subInfoType: {2}",
      infoType,
      byteTypeId,
      subInfoType);
    Type subType;
    // The lookup is by exact Type, so a class derived from PierInfo is rejected even though
    // PierInfo itself is accepted. For example, AddCustomInfo(typeof(StructureInfo), 50,
    // typeof(PierInfo)) passes and stores 50 mapped to PierInfo, after which
    // Create<StructureInfo>(50) builds a PierInfo. The same call with BoatInfo as subInfoType
    // returns here with nothing stored.
    if (!infoTypeDict.TryGetValue(subInfoType, out subType))
      return;
    // The stored entry maps the code to subInfoType itself, so Create<infoType>(byteTypeId) builds
    // the info subtype.
    SerialiseFactory.AddCustom(infoType, byteTypeId, subInfoType);
  }
}
