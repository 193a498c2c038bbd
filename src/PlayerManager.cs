using System;
using System.Collections.Generic;
using System.Linq;
using MiroRix.Network;
using I2.Loc;
using UnityEngine;
using UnityEngine.Serialization;

public class PlayerManager : ISerialisable
{

    ~PlayerManager()
    {
        Debug.Log("#FINALISE# PlayerManager ");
    }


    public List<Player> players = new List<Player>();
    Dictionary<byte, Player> playerDict = new Dictionary<byte, Player>();
    public int playerCount;
    public int aiPlayerCount;
    public bool isGameComplete { get; private set; }

    public List<Team> teams = new List<Team>();
    public bool isTeamMode;


    public PlayerManager()
    {
        Player.noone = new Player { gameId = Player.NO_ONE };
    }

    public void OnPrePostDeserialise()
    {
        var count = players.Count;
        for (var i = 0; i < count; i++)
        {
            var player = players[i];
            player.OnPrePostDeserialise();
            Debug.LogFormat("*** player.gameId: {0}", player.gameId);
            playerDict[player.gameId] = player;
            
            if (Game.instance.networkMode == Game.NetworkMode.LOCAL)
            {
                Debug.Log("----player.uid:" + player.uid + ", player.uid ProjectRomeUser.me.id:" + ProjectRomeUser.me.id);
                if (player.uid >= 0 || player.uid2 == ProjectRomeUser.me.id)
                {
                    player.uid = 0;
                    player.uid2 = ProjectRomeUser.me.id;
                    ChangeActivePlayer(player);
                }
            }
        }

        if (Game.instance.networkMode == Game.NetworkMode.NETWORKED)
        {
            var playerUID = MiroRix.Network.GameNetworkManager.instance.LocalClientID;

            int curGameId = 0;

            var roomPlayers = new List<RoomPlayer>();
            MiroRix.Network.GameNetworkManager.instance.GetPlayers(ref roomPlayers);
            Debug.LogFormat("-- roomPlayers: {0}", roomPlayers.PrintList());

            if (isTeamMode)
            {
                for (int t = 0; t < Game.instance.multiplayerGameSettings.teamSpecs.Count; t++)
                {
                    for (int p = 0; p < Game.instance.multiplayerGameSettings.teamSpecs[t].playerSpecs.Count; p++)
                    {
                        MultiplayerPlayerSpec playerSpec = Game.instance.multiplayerGameSettings.teamSpecs[t].playerSpecs[p];
                        Debug.LogFormat("-- playerUID: {0}, p.actorNumber: {1}", playerUID, playerSpec.actorNumber);
                        var roomPlayer = roomPlayers.Find(_roomPlayer => _roomPlayer.actorNumber == playerSpec.actorNumber);
                        if (!playerSpec.isAI)
                        {
                            var player = players.Find(_player => _player.gameId == curGameId);
                            if (player != null)
                            {
                                player.uid = playerSpec.actorNumber;
                                if (playerSpec.actorNumber == playerUID)
                                {
                                    ChangeActivePlayer(player);
                                }
                            }
                        }

                        playerSpec.lastPlayerName = playerSpec.isAI ? "AI" : (roomPlayer != null ? roomPlayer.name : ReusableData.FormatString("[{0}]", LocalizationManager.GetTranslation("MPPlayerEmpty")));
                        curGameId++;
                    }
                }

                return;
            }

            for (int i = 0; i < Game.instance.multiplayerGameSettings.playerSpecs.Count; i++)
            {
                MultiplayerPlayerSpec playerSpec = Game.instance.multiplayerGameSettings.playerSpecs[i];
                var roomPlayer = roomPlayers.Find(p => p.actorNumber == playerSpec.actorNumber);
                Debug.LogFormat("p.actorNumber: {0}, roomPlayer: {1}", playerSpec.actorNumber, roomPlayer);
                if (!playerSpec.isAI)
                {
                    var player = players.Find(p => p.gameId == curGameId);
                    if (player != null)
                    {
                        player.uid = playerSpec.actorNumber;
                        if (playerSpec.actorNumber == playerUID)
                        {
                            ChangeActivePlayer(player);
                        }
                    }
                }
                playerSpec.lastPlayerName = playerSpec.isAI ? "AI" : (roomPlayer != null ? roomPlayer.name : ReusableData.FormatString("[{0}]", LocalizationManager.GetTranslation("MPPlayerEmpty")));
                curGameId++;
            }
        }
    }

    public void OnPostDeserialise0()
    {
        var i = playerCount = players.Count;
        while (i-- > 0)
        {
            var player = players[i];
            playerDict[player.gameId] = player;
            player.OnPostDeserialise0();
        }
    }

    public void OnPostDeserialise()
    {
        var i = playerCount = players.Count;
        while (i-- > 0)
        {
            players[i].OnPostDeserialise();
            if (players[i].ai2 != null)
                aiPlayerCount++;
        }

        i = teams.Count;
        while (i-- > 0)
        {
            var team = teams[i];
            team.OnPostDeserialise();

            foreach (var player in team.players)
            {
                player.team = team;
            }

        }
    }

    public void OnTempFixTimestamps()
    {
        foreach (var player in players)
        {
            player.OnTempFixTimestamp();
        }
    }

    public void CreateRandomPlayers(List<TerrainGenPlayerData> playerDatas, PlayerOverrideInfo playerOverrideInfo = null, PlayerOverridesInfo playerOverridesInfo = null)
    {
        Debug.LogFormat("playerDatas: {0}", playerDatas.PrintList());

        foreach (var playerData in playerDatas)
        {
            var player = new Player();
            player.InitName(ProjectRomeUser.me.name);
            player.uid2 = ProjectRomeUser.me.id;

            if (playerOverridesInfo?.playerOverrides != null && playerOverridesInfo.playerOverrides.Count > 0)
                playerOverrideInfo = playerOverridesInfo.playerOverrides[0];

            if (Game.instance.networkMode == Game.NetworkMode.LOCAL)
            {
                if (playerData.playerId == 0)
                {
                    ChangeActivePlayer(player);

                    PlayerColourId localPlayerColourID = ProjectRomeUser.me.GetDefaultColour();
                    player.SetInitialColour(localPlayerColourID);
                }
            }

            AddPlayer(player, null, playerOverrideInfo);


            var hqLayer = Game.instance.floorData.GetLandLayer(playerData.coord);
            if (hqLayer.IsBelowSeaLevel() == false &&
                Game.instance.IsValidBuildingPosition(player, hqLayer, BuildingID.Colony_Ship, Age.LEVEL_1, playerData.rotation, false, 0, TerritoryOwnershipRequirementType.Any, false, ref ReusableData.tempValidityResult, null, null, false, null, null) == true)
            {
                Game.instance.CreateBuilding(BuildingID.Colony_Ship, Age.LEVEL_1, hqLayer, playerData.rotation, false, 0, player, Building.State.UNDER_CONSTRUCTION, true, false);
            }
            else
            {
                Debug.LogError("#HQ# - Couldn't build HQ! " + ReusableData.tempValidityResult.GetDescription() + ", hqLayer:" + hqLayer + ", playerData.rotation:" + playerData.rotation);
                Debug.Log("hqLayer.occ:" + hqLayer.occupier?.ToString());
            }
        }
    }

    public void CreateScenarioPlayers(ScenarioData scenarioData, bool wasInitiatedAsAI, SandboxGameSettings sandboxGameSettings = null, PlayerOverridesInfo playerOverridesInfo = null)
    {
        aiPlayerCount = 0;

        uint localPlayerId = 0;

        List<ScenarioPlayer> useScenarioPlayers = new List<ScenarioPlayer>();

        if (Game.instance.networkMode == Game.NetworkMode.NETWORKED)
        {
            Debug.LogFormat("scenarioPlayerCountOrder: {0}", Game.instance.multiplayerGameSettings.scenarioPlayerCountOrder.PrintInlineList());

#if !UNITY_INCLUDE_TESTS

            
            var playerUID = MiroRix.Network.GameNetworkManager.instance.LocalClientID;

            Debug.Log("LOCAL CLIENT UID: " + playerUID + " players: " + scenarioData.players.Count);
            List<int> playerRoomIds = new List<int>();
            Debug.LogFormat("playerRoomIds: {0}", playerRoomIds.PrintList());

            var roomPlayers = new List<RoomPlayer>();
            MiroRix.Network.GameNetworkManager.instance.GetPlayers(ref roomPlayers);

            // team mode
            if (Game.instance.multiplayerGameSettings.teamSpecs.Count > 0)
            {
                isTeamMode = true;
                for (int t = 0; t < Game.instance.multiplayerGameSettings.teamSpecs.Count; t++)
                {
                    for (int p = 0; p < Game.instance.multiplayerGameSettings.teamSpecs[t].playerSpecs.Count; p++)
                    {
                        MultiplayerPlayerSpec playerSpec = Game.instance.multiplayerGameSettings.teamSpecs[t].playerSpecs[p];
                        var roomPlayer = roomPlayers.Find(_roomPlayer => _roomPlayer.actorNumber == playerSpec.actorNumber);
                        scenarioData.teams[t].players[p].isPlayer = playerUID == playerSpec.actorNumber;
                        Debug.LogFormat("scenarioData.players[i].isPlayer: {0}, playerSpec.actorNumber: {1}, playerSpec.isAI: {2}",
                            scenarioData.teams[t].players[p].isPlayer,
                            playerSpec.actorNumber,
                            playerSpec.isAI);

                        scenarioData.teams[t].players[p].networkPlayerID = playerSpec.actorNumber;
                        scenarioData.teams[t].players[p].aiConfig = playerSpec.isAI ? new ScenarioPlayerAIConfig() : null;
                        scenarioData.teams[t].players[p].teamId = t;
                        playerSpec.lastPlayerName = scenarioData.teams[t].players[p].name = playerSpec.isAI ? "AI" : (roomPlayer != null ? roomPlayer.name : ReusableData.FormatString("[{0}]", LocalizationManager.GetTranslation("MPPlayerEmpty")));
                        useScenarioPlayers.Add(scenarioData.teams[t].players[p]);
                    }
                }
            }
            else
            {

                for (int i = 0; i < Game.instance.multiplayerGameSettings.playerSpecs.Count; i++)
                {
                    MultiplayerPlayerSpec playerSpec = Game.instance.multiplayerGameSettings.playerSpecs[i];
                    var roomPlayer = roomPlayers.Find(p => p.actorNumber == playerSpec.actorNumber);
                    scenarioData.players[i].isPlayer = playerUID == playerSpec.actorNumber;
                    Debug.LogFormat("scenarioData.players[i].isPlayer: {0}, playerSpec.actorNumber: {1}, playerSpec.isAI: {2}",
                        scenarioData.players[i].isPlayer,
                        playerSpec.actorNumber,
                        playerSpec.isAI);

                    scenarioData.players[i].networkPlayerID = playerSpec.actorNumber;
                    scenarioData.players[i].aiConfig = playerSpec.isAI ? new ScenarioPlayerAIConfig() : null;
                    playerSpec.lastPlayerName = scenarioData.players[i].name = playerSpec.isAI ? "AI" : (roomPlayer != null ? roomPlayer.name : ReusableData.FormatString("[{0}]", LocalizationManager.GetTranslation("MPPlayerEmpty")));
                    useScenarioPlayers.Add(scenarioData.players[i]);
                }
            }
#endif
        }

        if (Game.instance.networkMode == Game.NetworkMode.LOCAL)
        {
            Debug.LogFormat("scenarioData.players: {0}", scenarioData.players.PrintList());
            for (int i = 0; i < scenarioData.players.Count; i++)
            {
                ScenarioPlayer scenarioPlayer = scenarioData.players[i];
                if (scenarioPlayer.isPlayer)
                {
                    scenarioData.players.Remove(scenarioPlayer);
                    scenarioData.players.Insert(0, scenarioPlayer);
                    break;
                }
            }

            for (int i = 0; i < scenarioData.players.Count; i++)
            {
                ScenarioPlayer scenarioPlayer = scenarioData.players[i];
                if (scenarioPlayer.isPlayer || sandboxGameSettings == null || sandboxGameSettings.aiSetting != GameSettingAI.OFF)
                    useScenarioPlayers.Add(scenarioPlayer);
            }

        }

        Debug.LogFormat("useScenarioPlayers: {0}", useScenarioPlayers.PrintList());
        for (int i = 0; i < useScenarioPlayers.Count; i++)
        {
            ScenarioPlayer scenarioPlayer = useScenarioPlayers[i];
            var player = new Player();

            if (isTeamMode)
            {
                Team team = teams.Find(t => t.id == scenarioPlayer.teamId);
                if (team == null)
                {
                    team = new Team();
                    team.Init(scenarioPlayer.teamId);
                    teams.Add(team);
                }

                team.players.Add(player);
                player.team = team;
            }

            if (scenarioPlayer.isPlayer)
            {
                if (Game.instance.networkMode == Game.NetworkMode.NETWORKED)
                {
                    player.InitName(scenarioPlayer.name);
                    player.uid = scenarioPlayer.networkPlayerID;
                }
                else
                {
                    player.InitName(ProjectRomeUser.me.name);
                    player.uid = (int)localPlayerId;
                }

                player.uid2 = ProjectRomeUser.me.id;
                ChangeActivePlayer(player);

                if (wasInitiatedAsAI == true)
                {
                    scenarioPlayer.aiConfig.belligerence = 100;
                    player.CreateAI(scenarioPlayer);
                }

                PlayerOverrideInfo playerOverrideInfo = null; 
               if (playerOverridesInfo?.playerOverrides != null && i < playerOverridesInfo.playerOverrides.Count)
               {
                   playerOverrideInfo = playerOverridesInfo.playerOverrides[i];
               }

                AddPlayer(player, sandboxGameSettings, playerOverrideInfo);
                if (Game.instance.networkMode == Game.NetworkMode.LOCAL)
                {
                    PlayerColourId localPlayerColourID = ProjectRomeUser.me.GetDefaultColour();
                    player.SetInitialColour(localPlayerColourID);
                }

            }
            else
            {
                bool isValidAI = true;
                if (sandboxGameSettings != null && sandboxGameSettings.aiSetting == GameSettingAI.OFF)
                    isValidAI = false;
                Debug.LogFormat("***isValid: {0}, scenarioPlayer.aiConfig: {1}, Game.instance.settings.seed: {2}", isValidAI, scenarioPlayer.aiConfig, Game.instance.settings.seed);
                if (isValidAI)
                {
                    if (Game.instance.networkMode == Game.NetworkMode.NETWORKED && scenarioPlayer.aiConfig == null)
                    {
                        player.InitName(GameNetworkManager.instance.GetPlayerName(scenarioPlayer.networkPlayerID));
                        player.uid = scenarioPlayer.networkPlayerID;
                        player.uid2 = "_REMOTE" + scenarioPlayer.networkPlayerID.ToString();

                        AddPlayer(player, null, null);
                    }
                    else
                    {
                        player.InitName(ReusableData.FormatString(LocalizationManager.GetTranslation("MP_AI_Player_Name"), ResourceSingleton<NameGenerator>.Instance.GetAIName(player, Game.instance.settings.seed + aiPlayerCount)));
                        player.uid = -100 + i;
                        player.uid2 = "_AI" + i.ToString();
                        player.CreateAI(scenarioPlayer);

                        AddPlayer(player, null, null);

                        aiPlayerCount++;
                    }
                }
            }
        }



        for (int i = 0; i < useScenarioPlayers.Count; i++)
        {
            var scenarioPlayer = useScenarioPlayers[i];
            var player = players[i];

            var colourClash = false;

            foreach (var p in players)
            {
                if (p == player)
                    continue;
                if (p.colourId != scenarioPlayer.colourId)
                    continue;

                colourClash = true;
                break;
            }
            if (colourClash == true)
            {
                PlayerColourId newColourId = PlayerColourId.Blue;

                foreach (var possibleColourId in EnumUtil.GetValueList<PlayerColourId>())
                {
                    var colourAlreadyUsed = false;
                    foreach (var _player in players)
                    {
                        if (_player.colourId != possibleColourId)
                            continue;

                        colourAlreadyUsed = true;
                        break;
                    }
                    if (colourAlreadyUsed)
                        continue;

                    newColourId = possibleColourId;
                    break;
                }

                player.SetInitialColour(newColourId);
            }

            if (player.IsMe())
            {
                foreach (var _victoryConditionInfo in Game.instance.victoryData.victoryConditions)
                {
                    if (_victoryConditionInfo.timeLimitTicks <= -1)
                        continue;

                    Game.instance.MarkNextPlayerTimestamp(player, _victoryConditionInfo.timeLimitTicks, 4);
                }
            }


            var hqLayer = Game.instance.floorData.GetFloorTileLayerByRef(scenarioPlayer.hqStartingLayerRef);

            if (hqLayer.IsBelowSeaLevel() == false &&
                Game.instance.IsValidBuildingPosition(player, hqLayer, BuildingID.Colony_Ship, Age.LEVEL_1, scenarioPlayer.hqRotation, false, 0, TerritoryOwnershipRequirementType.Any, false, ref ReusableData.tempValidityResult, null, null, false, null, null) == true)
            {
                Game.instance.CreateBuilding(BuildingID.Colony_Ship, Age.LEVEL_1, hqLayer, scenarioPlayer.hqRotation, false, 0, player, Building.State.UNDER_CONSTRUCTION, true, false);
            }
            else
            {
                Debug.LogError("#HQ# - Couldn't build HQ! " + ReusableData.tempValidityResult.GetDescription());
            }

        }

        if (isTeamMode)
        {
            foreach (var team in teams)
            {
                foreach (var player in team.players)
                {
                    player.SetInitialColour(team.colourId);
                }
            }
        }

        if (Player.me == null)
        {
            Debug.LogError("PLAYER.ME WAS NULL!");
            ChangeActivePlayer(players[0]);
        }


        Debug.Log("CREATED SCENARIO PLAYERS: " + aiPlayerCount);
    }

    public void ReplaceNetworkPlayerWithAI(int playerNumber)
    {
        players[playerNumber].uid2 = "_AI" + playerNumber.ToString();
        players[playerNumber].CreateAI(null);

        players[playerNumber].InitName(ReusableData.FormatString(LocalizationManager.GetTranslation("AI_Player_Name"), aiPlayerCount + 1));
        aiPlayerCount++;
    }

    public void AddNewAIPlayer()
    {
        var player = new Player() { name = "Player " + (players.Count+1) };
        AddPlayer(player);
    }

    public void AddPlayer(Player player, SandboxGameSettings sandboxGameSettings = null, PlayerOverrideInfo playerOverrideInfo = null)
    {
        player.OnCreation(players, sandboxGameSettings, playerOverrideInfo);

        var i = players.Count;
        while (i-- > 0)
        {
            var _player = players[i];
            _player.AddRelationship(player);
        }
        players.Add(player);
        playerDict.Add(player.gameId, player);
        playerCount = players.Count;

        Game.instance.environmentVariables.SetPlayerTerritoryVisibility(player, player == Player.me);

        GameEventAggregator.Emit<Player>("playerAdded", player);
    }

    /// <summary>
    /// Creates the player for the Map Editor user
    /// </summary>
    public void CreateMapEditorPlayer()
    {
        var newPlayer = new Player { gameId = 254 };

        Player.mapEditor = newPlayer;
        Player.me = newPlayer;
    }

    public void RegisterGameComplete(Player player, bool hasWon, Entity finalEntity = null)
    {
        Debug.LogFormat("RegisterGameComplete - player: {0}, hasWon: {1}, finalEntity: {2}", player, hasWon, finalEntity);
        isGameComplete = true;
        if (hasWon)
        {
            player.CompleteGame(1, finalEntity);

            if (Game.instance.networkMode == Game.NetworkMode.NETWORKED)
            {
                if (Game.instance.playerManager.isTeamMode)
                {
                    foreach (var teamPlayer in player.team.players)
                    {
                        if (teamPlayer == player)
                            continue;
                        teamPlayer.CompleteGame(1, finalEntity);
                    }
                }
                else
                {
                    foreach (var defeated in Game.instance.playerManager.players)
                    {
                        if (defeated == player)
                            continue;
                        defeated.RegisterDefeat(finalEntity);
                    }
                }
                
            }
        }
        else
        {
            var otherPlayers = GetOtherPlayers(player);
            player.CompleteGame(2);
            int count = otherPlayers.Count;
            while (count-- > 0)
            {
                Game.instance.victoryData.RecheckVictoryConditions(otherPlayers[count], ScenarioVictoryID.Domination);
                Game.instance.victoryData.RecheckDefaultVictory(otherPlayers[count]);
            }
        }
    }

    public void RegisterTimeUp()
    {
        isGameComplete = true;

        if (players.Count == 1)
        {
            players[0].CompleteGame(1);

            Game.instance.victoryData.RegisterTimeUp(players[0]);
            return;
        }

        var sortedPlayers = new List<Player>(players);

        if (Game.instance.victoryData.victoryConditionGroups.Exists(_g => _g.victoryConditionInfos.Exists(_c => _c.typeId == ScenarioVictoryID.Most_Cash_Money)))
        {
            sortedPlayers.Sort((player1, player2) =>
            {
                float value1 = player1.cashMoneyData.GetAmount();
                float value2 = player2.cashMoneyData.GetAmount();

                if (value1 > value2)
                    return -1;
                if (value1 < value2)
                    return 1;

                return player1.cashMoneyData.GetLastEarnedTick().CompareTo(player2.cashMoneyData.GetLastEarnedTick());
            });

        }

        Debug.LogFormat("sortedPlayers: {0}", sortedPlayers.PrintList());

        Headquarters winningHQ = sortedPlayers[0].headquarters;
        for (int i = 0; i < sortedPlayers.Count; i++)
        {
            sortedPlayers[i].CompleteGame(i + 1, winningHQ);
        }
    }

    public Player GetPlayerByGameId(byte gameId)
    {
        if (playerDict.ContainsKey(gameId) == false)
        {
            Debug.LogError("NOPE - [" + gameId + "](" + playerDict.Count + "):" + (playerDict.ContainsKey(gameId)));
            return null;
        }

        return playerDict[gameId];
    }

    public Player GetPlayerByUId(int uid)
    {
        return players.Find(_player => _player.uid == uid);
    }

    public List<Player> GetOtherPlayers()
    {
        return GetOtherPlayers(Player.me);
    }

    public List<Player> GetOtherPlayers(Player exceptionPlayer)
    {
        var otherPlayers = new List<Player>(players);
        otherPlayers.Remove(exceptionPlayer);
        otherPlayers.Sort((p1, p2) => p1.name.CompareTo(p2.name));

        return otherPlayers;
    }

    public void OnStartGame()
    {
        foreach (Player player in players)
            player.OnStartGame();
    }

    public void ChangeActivePlayer(Player newActivePlayer)
    {
        Debug.Log("#ChangeActivePlayer# ChangeActivePlayer - newActivePlayer:" + newActivePlayer);
        if (newActivePlayer == Player.me)
            return;

        Player.me = newActivePlayer;
        Game.instance.environmentVariables.SetPlayerTerritoryVisibility(Player.me, true);

        GameEventAggregator.Emit<Player>("activePlayerChanged", Player.me);
    }

    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.EncodeList(players, buffer, offset);
        offset = DataEncoder.EncodeList(teams, buffer, offset);
        offset = DataEncoder.Encode(isTeamMode, buffer, offset);
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.DecodeList(out players, buffer, offset);
        if (Game.instance.currentBundleVersion >= 1340)
        {
            offset = DataEncoder.DecodeList(out teams, buffer, offset);
            offset = DataEncoder.Decode(out isTeamMode, buffer, offset);
        }

        return offset;
    }
}
