using System;

/// <summary>
/// One good a market override puts on the market, with its starting price and availability; a
/// zero or negative price leaves the good off the market.
/// </summary>
[Serializable]
public class MarketOverrideItemInfo : ISerialisable
{
  public ItemID itemTypeId;
  public float startingPrice;
  public MarketItemInfo.AvailabilityType availabilityType;

  public int Serialise(byte[] buffer, int offset)
  {
    offset = DataEncoder.Encode(this.itemTypeId, buffer, offset);
    offset = DataEncoder.Encode(this.startingPrice, buffer, offset);
    offset = DataEncoder.Encode(this.availabilityType, buffer, offset);
    return offset;
  }

  public int Deserialise(byte[] buffer, int offset)
  {
    offset = DataEncoder.Decode(out this.itemTypeId, buffer, offset);
    offset = DataEncoder.Decode(out this.startingPrice, buffer, offset);
    offset = DataEncoder.Decode(out this.availabilityType, buffer, offset);
    return offset;
  }
}
