/*
 * Victory condition met when every other player, or every other team, is no longer active. For the
 * final entity it picks the headquarters of the other player most recently defeated without
 * conceding, and otherwise falls back to the base result. Only numPlayersToDefeat is serialised
 * ahead of the base fields.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScenarioVictoryDominationInfo : ScenarioVictoryConditionInfo
{
    public int numPlayersToDefeat = -1;

    public ScenarioVictoryDominationInfo()
    {
        typeId = ScenarioVictoryID.Domination;
    }

    public override ScenarioVictoryConditionInfo Clone()
    {
        var clone = new ScenarioVictoryDominationInfo()
        {
            numPlayersToDefeat = numPlayersToDefeat,
            timeLimitTicks = timeLimitTicks,
        };
        return clone;
    }

    public override bool HasMet(Player player)
    {
        // Any other player still Active blocks the win; with no other players the result is true.
        List<Player> otherPlayers = Game.instance.playerManager.GetOtherPlayers(player);
        for (int i = otherPlayers.Count - 1; i >= 0; i--)
        {
            if (otherPlayers[i].gameplayState == Player.GameplayState.Active)
            {
                return false;
            }
        }
        return true;
    }

    public override bool HasMet(Team team)
    {
        foreach (Team otherTeam in Game.instance.playerManager.teams)
        {
            // The team passed in is excluded by reference, and all remaining teams must be
            // inactive.
            if (otherTeam != team && otherTeam.gameplayState == Team.GameplayState.Active)
            {
                return false;
            }
        }
        return true;
    }

    public override Entity GetFinalEntity(Player player)
    {
        List<Player> otherPlayers = Game.instance.playerManager.GetOtherPlayers(player);
        int i = otherPlayers.Count;
        Player lastDefeatedPlayer = null;
        // Starts at 0 and compares strictly, so a player completing at tick 0 is never chosen, and
        // later ticks replace earlier ones.
        int latestTick = 0;
        while (i-- > 0)
        {
            Player otherPlayer = otherPlayers[i];
            Debug.LogFormat("-----otherPlayer.gameplayState: {0}, didConcede: {1}", otherPlayer.gameplayState, otherPlayer.didConcede);
            // Players who conceded are skipped even when their state is Defeated.
            if (otherPlayer.gameplayState == Player.GameplayState.Defeated && !otherPlayer.didConcede && otherPlayer.gameCompleteData.gameCompleteTick > latestTick)
            {
                latestTick = otherPlayer.gameCompleteData.gameCompleteTick;
                lastDefeatedPlayer = otherPlayer;
            }
        }
        if (lastDefeatedPlayer != null)
        {
            return lastDefeatedPlayer.headquarters;
        }
        // The base returns null when no qualifying defeated player exists.
        return base.GetFinalEntity(player);
    }

    public override string GetDescription(bool useEnglishOverride = false, Dictionary<string, string> fallbackCustomEntityNameDict = null)
    {
        return Lexicon.GetDescription(typeId, useEnglishOverride);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(numPlayersToDefeat, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out numPlayersToDefeat, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
