/*
 * Holds a clear flag, true by default, and a list of market override items, and writes both to a
 * byte buffer in the order Deserialise reads them. isNull is not part of the binary form.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;

[Serializable]
public class MarketOverrideInfo : ISerialisable
{
  public bool isClear = true;
  public List<MarketOverrideItemInfo> overrideItems = new List<MarketOverrideItemInfo>();
  public bool isNull;

  public int Serialise(byte[] buffer, int offset)
  {
    offset = DataEncoder.Encode(this.isClear, buffer, offset);
    offset = DataEncoder.EncodeList<MarketOverrideItemInfo>(this.overrideItems, buffer, offset);
    return offset;
  }

  public int Deserialise(byte[] buffer, int offset)
  {
    offset = DataEncoder.Decode(out this.isClear, buffer, offset);
    offset = DataEncoder.DecodeList<MarketOverrideItemInfo>(out this.overrideItems, buffer, offset);
    return offset;
  }
}
