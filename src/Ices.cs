/*
 * Builds a new list on each call, holding one ice entry of the DEFAULT type.
 */
using System.Collections.Generic;

public class Ices
{
  public static List<IceInfo> Get()
  {
    return new List<IceInfo>()
    {
      new IceInfo() { typeId = IceID.DEFAULT }
    };
  }
}
