using System.Collections.Generic;

/// <summary>
/// A team of scenario players; all players of a team share its colour.
/// </summary>
public class ScenarioTeam : ISerialisable
{
    public List<ScenarioPlayer> players = new List<ScenarioPlayer>();

    /// <summary>
    /// Each player rebuilds its start marker from its stored layer ref.
    /// </summary>
    public void OnPostDeserialise() {
        var playerCount = players.Count;
        while (playerCount-- > 0) {
            players[playerCount].OnPostDeserialise();
        }
    }

    public int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.EncodeList(players, buffer, offset);
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.DecodeList(out players, buffer, offset);
        return offset;
    }
}
