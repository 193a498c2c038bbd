/// <summary>
/// Describes one player slot in a multiplayer game (index, team, network actor number, host and AI
/// flags, last name) and writes it to and reads it from a byte buffer, each call taking and
/// returning the running offset.
/// </summary>
public class MultiplayerPlayerSpec : ISerialisable
{
    public int playerIndex = 0;
    public int teamId = 0;
    public int actorNumber = -1;
    public bool isHost = false;
    public bool isAI = false;
    public string lastPlayerName;
    public override string ToString()
    {
        return ReusableData.FormatString("MultiplayerPlayerSpec - playerIndex: {0}, teamId: {1}, actorNumber: {2}", playerIndex, teamId, actorNumber);
    }
    /// <summary>
    /// Field order must match Deserialise: isAI comes before isHost, and the nullable name goes
    /// last.
    /// </summary>
    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(playerIndex, buffer, offset);
        offset = DataEncoder.Encode(teamId, buffer, offset);
        offset = DataEncoder.Encode(actorNumber, buffer, offset);
        offset = DataEncoder.Encode(isAI, buffer, offset);
        offset = DataEncoder.Encode(isHost, buffer, offset);
        offset = DataEncoder.EncodeNullable(lastPlayerName, buffer, offset);
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out playerIndex, buffer, offset);
        offset = DataEncoder.Decode(out teamId, buffer, offset);
        offset = DataEncoder.Decode(out actorNumber, buffer, offset);
        offset = DataEncoder.Decode(out isAI, buffer, offset);
        // isHost is read only from bundle version 1367 and lastPlayerName only from 1366; skipped
        // fields keep their current values, so the offset stays aligned with older data.
        if (MultiplayerGameSettings.currentDeserialiseBundleVersion >= 1367)
        {
            offset = DataEncoder.Decode(out isHost, buffer, offset);
        }

        if (MultiplayerGameSettings.currentDeserialiseBundleVersion >= 1366)
        {
            offset = DataEncoder.DecodeNullable(out lastPlayerName, buffer, offset);
        }

        return offset;
    }
}
