/*
 * Builds a fresh list on every call, holding one cliff description each for sandstone, granite and
 * desert rock.
 */
using System.Collections.Generic;

public class Cliffs
{
    public static List<CliffInfo> Get()
    {
        var list = new List<CliffInfo>();
        list.Add(new CliffInfo { typeId = CliffID.SANDSTONE });
        list.Add(new CliffInfo { typeId = CliffID.GRANITE });
        list.Add(new CliffInfo { typeId = CliffID.DESERT_ROCK });
        return list;
    }
}
