/// <summary>
/// A span of ticks; the constructor default of -1 for the end marks a span that is still open.
/// </summary>
public struct BuildingIdlePeriod : ISerialisable
{
    #region Variables.
    //Start tick is the tick on which the status began.
    //End tick is the tick on which the status ended.
    //If end tick is -1, then the Status is active.
    public int startTick;
    public int endTick;
    #endregion

    #region Getters / Setters.
    #endregion

    #region Virtual / abstract functions.
    #endregion

    #region Utilities.
    /// <summary>
    /// Being a struct, a plain assignment already copies it; Clone gives the same result.
    /// </summary>
    public BuildingIdlePeriod Clone()
    {
        return new BuildingIdlePeriod()
        {
            startTick = startTick,
            endTick = endTick
        };
    }
    #endregion

    public BuildingIdlePeriod(int startTick, int endTick = -1)
    {
        this.startTick = startTick;
        this.endTick = endTick;
    }

    #region Serialisation / Deserialisation.
    /// <summary>
    /// Encodes the start and then the end, and Deserialise must read them back in that order.
    /// </summary>
    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(startTick, buffer, offset);
        offset = DataEncoder.Encode(endTick, buffer, offset);

        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out startTick, buffer, offset);
        offset = DataEncoder.Decode(out endTick, buffer, offset);

        return offset;
    }
    #endregion
}
