
/// <summary>
/// Holds an item's market starting price and availability type and moves them through a byte
/// buffer. The zzz_ integer fields only take older data: Deserialise fills them when
/// currentBundleVersion is below 213 and copies the old integer price into startingPrice. The
/// ShouldSerialize methods keep those fields out of Newtonsoft JSON.
/// </summary>
public class MarketItemInfo : ISerialisable
{
  public float startingPrice;
  public int zzz_startingPrice;
  public int zzz_purchasePrice;
  public MarketItemInfo.AvailabilityType availabilityType;

  public bool ShouldSerializezzz_startingPrice()
  {
    return false;
  }

  public bool ShouldSerializezzz_purchasePrice()
  {
    return false;
  }

  public int Serialise(byte[] buffer, int offset)
  {
    offset = DataEncoder.Encode(this.startingPrice, buffer, offset);
    offset = DataEncoder.Encode(this.availabilityType, buffer, offset);
    return offset;
  }

  public int Deserialise(byte[] buffer, int offset)
  {
    // Example: at version 200 two ints are read and an old price of 8 becomes startingPrice 8.0;
    // below 1151 availabilityType stays at its default, Buy_Sell.
    if (Game.instance.currentBundleVersion < 213)
    {
      offset = DataEncoder.Decode(out this.zzz_startingPrice, buffer, offset);
      this.startingPrice = zzz_startingPrice;
      offset = DataEncoder.Decode(out this.zzz_purchasePrice, buffer, offset);
    }
    else
      offset = DataEncoder.Decode(out this.startingPrice, buffer, offset);
    if (Game.instance.currentBundleVersion >= 1151)
      offset = DataEncoder.Decode(out this.availabilityType, buffer, offset);
    return offset;
  }

  public enum AvailabilityType
  {
    Buy_Sell,
    Buy_Only,
    Sell_Only,
  }
}
