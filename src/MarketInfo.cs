/*
 * Holds market settings: per-item starting price and availability, a count for each age, the
 * commission and reputation rates, reputation thresholds and a contract template for each trader
 * reputation level. The constructor fills the age and template dictionaries and the two rates.
 * Init must then be called once to add item prices and reputation levels. Export and
 * GenerateSchema work through Newtonsoft JSON, which skips JsonIgnore fields, while Serialise and
 * Deserialise handle the binary form.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;

public class MarketInfo : ISerialisable
{
  /// <summary>
  /// Keyed with ItemIDComparer; stays empty until Init adds 13 items.
  /// </summary>
  public Dictionary<ItemID, MarketItemInfo> itemInfoDict;
  /// <summary>
  /// Rises by one per age, from 2 at LEVEL_1 to 6 at LEVEL_5; left out of JSON but written in
  /// binary.
  /// </summary>
  [JsonIgnore]
  public Dictionary<Age, int> activeContractAmountAgeDict;
  public float defaultCommissionPercent;
  /// <summary>
  /// Set by the constructor; the binary form does not include it.
  /// </summary>
  public float reputationPerDollar;
  /// <summary>
  /// Null until Init builds it.
  /// </summary>
  public List<TraderReputationLevelInfo> reputationLevels;
  /// <summary>
  /// Contract templates keyed by trader reputation; left out of JSON but written in binary.
  /// </summary>
  [JsonIgnore]
  public Dictionary<TraderReputation, TraderReputationMarketContractInfo> contractItemsTraderReputationDict;

  /// <summary>
  /// Builds everything except item prices and reputation levels, so a newly constructed instance
  /// has an empty itemInfoDict and a null reputationLevels.
  /// </summary>
  public MarketInfo()
  {
    this.itemInfoDict = new Dictionary<ItemID, MarketItemInfo>(ItemIDComparer.instance);
    this.activeContractAmountAgeDict = new Dictionary<Age, int>(new AgeComparer())
    {
      {
        Age.LEVEL_1,
        2
      },
      {
        Age.LEVEL_2,
        3
      },
      {
        Age.LEVEL_3,
        4
      },
      {
        Age.LEVEL_4,
        5
      },
      {
        Age.LEVEL_5,
        6
      }
    };
    this.defaultCommissionPercent = 0.5f;
    this.reputationPerDollar = 0.25f;
    // Each template lists item types and gives minimum and maximum difficulty, amount and length
    // plus a reward factor. The ranges climb with level: difficulty goes from 1 to 5 at LEVEL_1 up
    // to 60 to 100 at LEVEL_4. LEVEL_3 and LEVEL_4 set no length bounds, so those keep the type's
    // defaults, and templates exist only for LEVEL_1 to LEVEL_4.
    this.contractItemsTraderReputationDict = new Dictionary<TraderReputation, TraderReputationMarketContractInfo>(new TraderReputationComparer())
    {
      {
        TraderReputation.LEVEL_1,
        new TraderReputationMarketContractInfo()
        {
          itemTypeIds = new List<ItemID>()
          {
            ItemID.LOGS,
            ItemID.FISH,
            ItemID.STONE,
            ItemID.PLANKS
          },
          minDifficulty = 1,
          maxDifficulty = 5,
          minAmount = 5,
          maxAmount = 20,
          minLength = 8,
          maxLength = 12,
          reputationRewardFactor = 2
        }
      },
      {
        TraderReputation.LEVEL_2,
        new TraderReputationMarketContractInfo()
        {
          itemTypeIds = new List<ItemID>()
          {
            ItemID.IRON,
            ItemID.LEATHER_GARMENTS,
            ItemID.TOOLS,
            ItemID.BOOKS,
            ItemID.ARROWS,
            ItemID.BREAD
          },
          minDifficulty = 10,
          maxDifficulty = 25,
          minAmount = 20,
          maxAmount = 40,
          minLength = 8,
          maxLength = 14,
          reputationRewardFactor = 3
        }
      },
      {
        TraderReputation.LEVEL_3,
        new TraderReputationMarketContractInfo()
        {
          itemTypeIds = new List<ItemID>()
          {
            ItemID.BEER,
            ItemID.CANNONBALLS,
            ItemID.STEEL,
          },
          minDifficulty = 30,
          maxDifficulty = 50,
          minAmount = 20,
          maxAmount = 60,
          reputationRewardFactor = 4
        }
      },
      {
        TraderReputation.LEVEL_4,
        new TraderReputationMarketContractInfo()
        {
          itemTypeIds = new List<ItemID>()
          {
            ItemID.GOLD,
            ItemID.BEER,
            ItemID.CANNONBALLS,
            ItemID.STEEL
          },
          minDifficulty = 60,
          maxDifficulty = 100,
          minAmount = 70,
          maxAmount = 100,
          reputationRewardFactor = 5
        }
      }
    };
  }

  /// <summary>
  /// Adds starting prices for 13 items and builds five reputation levels. Dictionary.Add rejects
  /// duplicate keys, so a second call on the same instance throws on BOOKS, the first item it adds.
  /// </summary>
  public void Init()
  {
    this.itemInfoDict.Add(ItemID.BOOKS, new MarketItemInfo(){ startingPrice = 14f });
    this.itemInfoDict.Add(ItemID.CLAY, new MarketItemInfo(){ startingPrice = 4f });
    this.itemInfoDict.Add(ItemID.COAL, new MarketItemInfo(){ startingPrice = 4f });
    this.itemInfoDict.Add(ItemID.GLASS, new MarketItemInfo(){ startingPrice = 18f });
    this.itemInfoDict.Add(ItemID.GOLD, new MarketItemInfo(){ startingPrice = 8f });
    this.itemInfoDict.Add(ItemID.IRON, new MarketItemInfo(){ startingPrice = 6f });
    this.itemInfoDict.Add(ItemID.IRON_ORE, new MarketItemInfo(){ startingPrice = 4f });
    // LOGS are the cheapest at 0.2, and GLASS is the dearest at 18.
    this.itemInfoDict.Add(ItemID.LOGS, new MarketItemInfo(){ startingPrice = 0.2f });
    this.itemInfoDict.Add(ItemID.QUARTZ, new MarketItemInfo(){ startingPrice = 8f });
    this.itemInfoDict.Add(ItemID.SALT, new MarketItemInfo(){ startingPrice = 8f });
    this.itemInfoDict.Add(ItemID.STEEL, new MarketItemInfo(){ startingPrice = 16f });
    this.itemInfoDict.Add(ItemID.STONE, new MarketItemInfo(){ startingPrice = 1f });
    this.itemInfoDict.Add(ItemID.TOOLS, new MarketItemInfo(){ startingPrice = 8f });
    // Thresholds are 0, 100, 1100, 11100 and 111100, so each gap is ten times the one before (100,
    // 1000, 10000, 100000). LEVEL_1 sets no allowance increase or description, and each higher
    // level sets tradeTerminalAllowanceIncrease to 1 and the same description key.
    this.reputationLevels = new List<TraderReputationLevelInfo>()
    {
      new TraderReputationLevelInfo(){ reputation = TraderReputation.LEVEL_1, amount = 0 },
      new TraderReputationLevelInfo(){ reputation = TraderReputation.LEVEL_2, amount = 100, tradeTerminalAllowanceIncrease = 1, benefitDescrStr = "TraderReputationReward" },
      new TraderReputationLevelInfo(){ reputation = TraderReputation.LEVEL_3, amount = 1100, tradeTerminalAllowanceIncrease = 1, benefitDescrStr = "TraderReputationReward" },
      new TraderReputationLevelInfo(){ reputation = TraderReputation.LEVEL_4, amount = 11100, tradeTerminalAllowanceIncrease = 1, benefitDescrStr = "TraderReputationReward" },
      new TraderReputationLevelInfo(){ reputation = TraderReputation.LEVEL_5, amount = 111100, tradeTerminalAllowanceIncrease = 1, benefitDescrStr = "TraderReputationReward" }
    };
  }

  /// <summary>
  /// Produces indented JSON of the public fields not marked JsonIgnore, so the age counts and
  /// contract templates are left out.
  /// </summary>
  public string Export()
  {
    return JsonConvert.SerializeObject(this, Formatting.Indented);
  }

  /// <summary>
  /// Derives the schema from the MarketInfo type itself, not from this instance's values.
  /// </summary>
  public JSchema GenerateSchema()
  {
    return new Newtonsoft.Json.Schema.Generation.JSchemaGenerator().Generate(typeof (MarketInfo));
  }

  /// <summary>
  /// Writes item prices, commission, reputation levels, contract templates and age counts, in the
  /// order Deserialise reads them; reputationLevels is null until Init runs.
  /// </summary>
  public int Serialise(byte[] buffer, int offset)
  {
    offset = DataEncoder.Encode<MarketItemInfo>(this.itemInfoDict, buffer, offset);
    offset = DataEncoder.Encode(this.defaultCommissionPercent, buffer, offset);
    offset = DataEncoder.EncodeList<TraderReputationLevelInfo>(this.reputationLevels, buffer, offset);
    offset = DataEncoder.Encode<TraderReputationMarketContractInfo>(this.contractItemsTraderReputationDict, buffer, offset);
    offset = DataEncoder.Encode(this.activeContractAmountAgeDict, buffer, offset);
    return offset;
  }

  /// <summary>
  /// Replaces each dictionary and the list with decoded ones and checks no bundle version, so this
  /// layout must match Serialise field for field.
  /// </summary>
  public int Deserialise(byte[] buffer, int offset)
  {
    offset = DataEncoder.Decode<MarketItemInfo>(out this.itemInfoDict, buffer, offset);
    offset = DataEncoder.Decode(out this.defaultCommissionPercent, buffer, offset);
    offset = DataEncoder.DecodeList<TraderReputationLevelInfo>(out this.reputationLevels, buffer, offset);
    offset = DataEncoder.Decode<TraderReputationMarketContractInfo>(out this.contractItemsTraderReputationDict, buffer, offset);
    offset = DataEncoder.Decode(out this.activeContractAmountAgeDict, buffer, offset);
    return offset;
  }
}
