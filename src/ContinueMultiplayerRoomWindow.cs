/*
 * Runs the host's seating room for a continued multiplayer game. Its settings come either from the
 * running game or from the room, and it seats players as they connect, leave or ask for a seat.
 * After each change it publishes the settings and redraws. The settings field is the shared state
 * that every handler edits; while it is null, every handler returns at once and Continue stays
 * disabled. Network listeners are added in Enable and removed in Disable. Continue only proceeds
 * once every seat is filled.
 */
using System.Collections.Generic;
using MiroRix.Network;
using MiroRix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's room for a saved multiplayer game that is being continued, or (isLiveGame) for a
/// running game that lost a player. Players who join are seated in the free human seats; when every
/// seat is filled the host continues: a saved game is loaded by everyone, a live game sends the
/// setup to the new players and resumes.
/// </summary>
public class ContinueMultiplayerRoomWindow : ProjectRomeWindow
{
    public class Params : WindowParams
    {
        public bool isLiveGame;
    }

    public TextMeshProUGUI scenarioNameLbl;
    public TextMeshProUGUI gameCodeLbl;
    public Transform playerRowHolder;
    public Button continueBtn;

    private bool isLiveGame;
    private MultiplayerGameSettings settings;

    protected override System.Collections.IEnumerator ProcessOpen(WindowParams parameters)
    {
        Params param = parameters as Params;
        isLiveGame = param != null && param.isLiveGame;

        // A live game uses the running game's settings. A saved game, or a live one with no
        // Game.instance, reads the settings from the room instead.
        settings = isLiveGame && Game.instance != null
            ? Game.instance.multiplayerGameSettings
            : PlayMultiplayerRoomWindow.ReadRoomSettings();

        Draw();

        yield return base.ProcessOpen(parameters);
    }

    protected override void Enable()
    {
        base.Enable();

        GameNetworkManager.instance.onPlayerConnectionChange.AddListener(OnPlayerConnectionChange);
        GameNetworkManager.instance.onPlayerProfileChange.AddListener(OnPlayerProfileChange);

        // Seats the players who are already in the room when the window is enabled. The settings
        // are published and redrawn only when SeatRoomPlayers reports a change.
        if (settings != null && PlayMultiplayerRoomWindow.SeatRoomPlayers(settings))
        {
            PlayMultiplayerRoomWindow.PublishSettings(settings);
            Draw();
        }
    }

    protected override void Disable()
    {
        base.Disable();

        GameNetworkManager.instance.onPlayerConnectionChange.RemoveListener(OnPlayerConnectionChange);
        GameNetworkManager.instance.onPlayerProfileChange.RemoveListener(OnPlayerProfileChange);
    }

    public override void FinaliseDestroy()
    {
        // Hands every player row of this type back to the pool before the window is destroyed.
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ContinueMultiplayerRoomPlayerRowUI>();
        base.FinaliseDestroy();
    }

    protected override void OnRightClick()
    {
        ClickReturnToMainMenu();
    }

    private void OnPlayerConnectionChange(int actorNumber, PlayerConnectionChange change)
    {
        if (settings == null)
        {
            return;
        }

        // A connecting player gets a seat under their network name, and a leaving player frees
        // theirs. Any other change value still republishes and redraws.
        if (change == PlayerConnectionChange.Connected)
        {
            PlayMultiplayerRoomWindow.AssignSeat(settings, actorNumber, GameNetworkManager.instance.GetPlayerName(actorNumber));
        }
        else if (change == PlayerConnectionChange.Disconnected)
        {
            PlayMultiplayerRoomWindow.ReleaseSeat(settings, actorNumber);
        }

        PlayMultiplayerRoomWindow.PublishSettings(settings);
        Draw();
    }

    private void OnPlayerProfileChange(int actorNumber, IDictionary<string, string> changes)
    {
        if (settings == null || !changes.TryGetValue(PlayMultiplayerRoomWindow.SEAT_REQUEST_PROPERTY, out string seatRequest))
        {
            return;
        }

        // The request must read "team,player", so "1,0" asks for team 1, seat 0. Any other shape,
        // a failed parse or a refused move leaves the settings unpublished and the rows undrawn.
        string[] parts = seatRequest.Split(',');
        if (parts.Length == 2 && int.TryParse(parts[0], out int teamIndex) && int.TryParse(parts[1], out int playerIndex)
            && PlayMultiplayerRoomWindow.MoveToSeat(settings, actorNumber, teamIndex, playerIndex))
        {
            PlayMultiplayerRoomWindow.PublishSettings(settings);
            Draw();
        }
    }

    private void Draw()
    {
        // Clears all rows first, so a redraw never stacks new rows on top of old ones.
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ContinueMultiplayerRoomPlayerRowUI>();

        if (settings == null)
        {
            continueBtn.interactable = false;
            return;
        }

        scenarioNameLbl.text = settings.GetScenarioName();
        gameCodeLbl.text = settings.gameId;

        if (settings.teamSpecs.Count > 0)
        {
            // Colours keep counting across teams: two teams of two players get colours 0, 1, 2 and
            // 3.
            int colourIndex = 0;
            for (int t = 0; t < settings.teamSpecs.Count; t++)
            {
                List<MultiplayerPlayerSpec> playerSpecs = settings.teamSpecs[t].playerSpecs;
                for (int p = 0; p < playerSpecs.Count; p++)
                {
                    AddRow(t, p, playerSpecs[p], (PlayerColourId)colourIndex++);
                }
            }
        }
        else
        {
            for (int p = 0; p < settings.playerSpecs.Count; p++)
            {
                // Without teams, every row is team 0 and its colour is the player's index.
                AddRow(0, p, settings.playerSpecs[p], (PlayerColourId)p);
            }
        }

        continueBtn.interactable = PlayMultiplayerRoomWindow.AreAllSeatsFilled(settings);
    }

    private void AddRow(int teamIndex, int playerIndex, MultiplayerPlayerSpec playerSpec, PlayerColourId playerColourId)
    {
        ContinueMultiplayerRoomPlayerRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<ContinueMultiplayerRoomPlayerRowUI>();

        // An actorNumber of -1 marks an empty seat. That row shows the name of the player who last
        // held the seat.
        bool hasPlayer = playerSpec.actorNumber != -1;
        // The host flag is set only on the row that belongs to the local client.
        bool isPlayerHost = hasPlayer && playerSpec.actorNumber == GameNetworkManager.instance.LocalClientID;
        row.Init(teamIndex, playerIndex, playerSpec.actorNumber, hasPlayer ? GameNetworkManager.instance.GetPlayerName(playerSpec.actorNumber) : playerSpec.lastPlayerName, hasPlayer, playerSpec.isAI, isPlayerHost, true, playerColourId);
        row.onSwitchTo += OnSwitchTo;
        row.Activate(playerRowHolder);
    }

    private void OnSwitchTo(int teamIndex, int playerIndex)
    {
        // Moves the local client. Only a successful move is published and drawn.
        if (settings != null && PlayMultiplayerRoomWindow.MoveToSeat(settings, GameNetworkManager.instance.LocalClientID, teamIndex, playerIndex))
        {
            PlayMultiplayerRoomWindow.PublishSettings(settings);
            Draw();
        }
    }

    public void ClickContinue()
    {
        // The seats are checked again here because the button's state only reflects the last Draw.
        if (settings == null || !PlayMultiplayerRoomWindow.AreAllSeatsFilled(settings))
        {
            return;
        }

        // The final settings go out before either path continues.
        PlayMultiplayerRoomWindow.PublishSettings(settings);

        // A live game waits for the new players to load. A saved game sends the setup and then
        // loads the save as host.
        if (isLiveGame)
        {
            WindowManager.instance.OpenWindow<WaitingForMultiplayerPlayersToLoadWindow>();
        }
        else
        {
            GameNetworkManager.instance.SendGameSetup(true);
            CoreManager.instance.LoadMultiplayerSaveGameHost();
        }
    }

    public void ClickReturnToMainMenu()
    {
        // A live game is quit through the unloading window. A saved-game room only needs its
        // network connection dropped before the main menu opens.
        if (isLiveGame)
        {
            CoreManager.instance.QuitGame(UnloadingGameWindow.Mode.ReturnToMainMenu);
        }
        else
        {
            GameNetworkManager.instance.Disconnect();
            WindowManager.instance.OpenWindow<MainMenuWindow>();
        }
    }
}
