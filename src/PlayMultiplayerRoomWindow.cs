/*
 * Keeps the room's seat layout in a local settings copy read from the room and draws the seat rows
 * from it. Only the host changes seats. It seats players on connect, frees their seats on
 * disconnect, applies seat requests and toggles AI on empty seats. After each change it
 * republishes the settings, which clients reread through the room change event. Seats are either a
 * flat player list or players grouped in teams. The static helpers treat both as one seat list,
 * where actor number -1 marks an empty seat.
 */
using System;
using System.Collections.Generic;
using MiroRix.Network;
using MiroRix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

/// <summary>
/// The room of a new multiplayer game, for the host and the joined players. The seats come from the
/// room's "Settings" property; the host seats the players who join, sets free seats to AI and starts
/// the game. A player asks the host for another seat through the "SeatRequest" player property.
/// </summary>
public class PlayMultiplayerRoomWindow : ProjectRomeWindow
{
    /// <summary>
    /// Holds "team,player" as written by OnSwitchTo and read by TryParseSeat; without teams the
    /// team part is 0.
    /// </summary>
    public const string SEAT_REQUEST_PROPERTY = "SeatRequest";

    public TextMeshProUGUI scenarioNameLbl;
    public TextMeshProUGUI gameCodeLbl;
    public Transform playerRowHolder;
    public Button startBtn;
    public GameObject waitingForHostGrp;

    /// <summary>
    /// Null until the host has written settings into the room. While it is null, the handlers do
    /// nothing and Draw leaves start disabled.
    /// </summary>
    private MultiplayerGameSettings settings;

    protected override System.Collections.IEnumerator ProcessOpen(WindowParams parameters)
    {
        // Settings are read and drawn before the base open sequence runs.
        ReadSettings();
        Draw();

        yield return base.ProcessOpen(parameters);
    }

    protected override void Enable()
    {
        base.Enable();

        // Removed again in Disable, so every enable adds exactly one listener of each.
        GameNetworkManager.instance.onRoomChange.AddListener(OnRoomChange);
        GameNetworkManager.instance.onPlayerConnectionChange.AddListener(OnPlayerConnectionChange);
        GameNetworkManager.instance.onPlayerProfileChange.AddListener(OnPlayerProfileChange);

        // Players who came in while the window was opening are seated now.
        if (GameNetworkManager.instance.IsHost() && settings != null && SeatRoomPlayers(settings))
        {
            // Published only when SeatRoomPlayers reports that a seat changed.
            PublishSettings(settings);
        }
    }

    protected override void Disable()
    {
        base.Disable();

        GameNetworkManager.instance.onRoomChange.RemoveListener(OnRoomChange);
        GameNetworkManager.instance.onPlayerConnectionChange.RemoveListener(OnPlayerConnectionChange);
        GameNetworkManager.instance.onPlayerProfileChange.RemoveListener(OnPlayerProfileChange);
    }

    public override void FinaliseDestroy()
    {
        ClearRows();
        base.FinaliseDestroy();
    }

    protected override void OnRightClick()
    {
        ClickLeave();
    }

    private void ReadSettings()
    {
        settings = ReadRoomSettings();
    }

    private void OnRoomChange(IDictionary<string, string> changes)
    {
        // Any room change redraws, but the settings are decoded again only when the "Settings" key
        // changed.
        if (changes.ContainsKey("Settings"))
        {
            ReadSettings();
        }

        Draw();
    }

    private void OnPlayerConnectionChange(int actorNumber, PlayerConnectionChange change)
    {
        if (settings == null)
        {
            return;
        }

        if (GameNetworkManager.instance.IsHost())
        {
            if (change == PlayerConnectionChange.Connected)
            {
                AssignSeat(settings, actorNumber, GameNetworkManager.instance.GetPlayerName(actorNumber));
            }
            else if (change == PlayerConnectionChange.Disconnected)
            {
                ReleaseSeat(settings, actorNumber);
            }

            // The host publishes after every connect or disconnect, even when no seat changed,
            // which also updates the active player count.
            PublishSettings(settings);
        }

        Draw();
    }

    private void OnPlayerProfileChange(int actorNumber, IDictionary<string, string> changes)
    {
        if (settings == null || !GameNetworkManager.instance.IsHost())
        {
            return;
        }

        // Malformed requests, anything other than two comma-separated integers, are ignored. Valid
        // ones succeed only if the target is a free human seat.
        if (changes.TryGetValue(SEAT_REQUEST_PROPERTY, out string seatRequest) && TryParseSeat(seatRequest, out int teamIndex, out int playerIndex))
        {
            if (MoveToSeat(settings, actorNumber, teamIndex, playerIndex))
            {
                PublishSettings(settings);
                Draw();
            }
        }
    }

    private void ClearRows()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<PlayMultiplayerRoomPlayerRowUI>();
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<PlayMultiplayerRoomPlayerRowSepUI>();
    }

    private void Draw()
    {
        ClearRows();

        bool amIHost = GameNetworkManager.instance.IsHost();

        startBtn.gameObject.SetActive(amIHost);
        waitingForHostGrp.SetActive(!amIHost);

        if (settings == null)
        {
            startBtn.interactable = false;
            return;
        }

        scenarioNameLbl.text = settings.GetScenarioName();
        gameCodeLbl.text = settings.gameId;

        if (settings.teamSpecs.Count > 0)
        {
            // Colours run across teams in seat order: two teams of two get colours 0, 1 and then
            // 2, 3. A separator row precedes every team but the first.
            int colourIndex = 0;
            for (int t = 0; t < settings.teamSpecs.Count; t++)
            {
                if (t > 0)
                {
                    ResourceSingleton<AssetPoolManager>.Instance.Get<PlayMultiplayerRoomPlayerRowSepUI>().Activate(playerRowHolder);
                }

                List<MultiplayerPlayerSpec> playerSpecs = settings.teamSpecs[t].playerSpecs;
                for (int p = 0; p < playerSpecs.Count; p++)
                {
                    AddRow(t, p, playerSpecs[p], amIHost, (PlayerColourId)colourIndex++);
                }
            }
        }
        else
        {
            for (int p = 0; p < settings.playerSpecs.Count; p++)
            {
                // Without teams, each row is reported as team 0 and coloured by its position.
                AddRow(0, p, settings.playerSpecs[p], amIHost, (PlayerColourId)p);
            }
        }

        startBtn.interactable = amIHost && AreAllSeatsFilled(settings);
    }

    private void AddRow(int teamIndex, int playerIndex, MultiplayerPlayerSpec playerSpec, bool amIHost, PlayerColourId playerColourId)
    {
        PlayMultiplayerRoomPlayerRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<PlayMultiplayerRoomPlayerRowUI>();

        // An empty seat shows the name of its last holder instead of a live player name.
        bool hasPlayer = playerSpec.actorNumber != -1;
        row.Init(teamIndex, playerIndex, hasPlayer ? GameNetworkManager.instance.GetPlayerName(playerSpec.actorNumber) : playerSpec.lastPlayerName, hasPlayer, playerSpec.isAI, hasPlayer && playerSpec.isHost, amIHost, playerColourId, settings.scenarioId);
        row.onSetAI += OnSetAI;
        row.onUnsetAI += OnUnsetAI;
        row.onSwitchTo += OnSwitchTo;
        row.Activate(playerRowHolder);
    }

    private void OnSetAI(int teamIndex, int playerIndex)
    {
        SetAI(teamIndex, playerIndex, true);
    }

    private void OnUnsetAI(int teamIndex, int playerIndex)
    {
        SetAI(teamIndex, playerIndex, false);
    }

    private void SetAI(int teamIndex, int playerIndex, bool isAI)
    {
        if (settings == null || !GameNetworkManager.instance.IsHost())
        {
            return;
        }

        // Only empty seats switch AI. Draw runs even if nothing changed, rebuilding the clicked
        // row.
        MultiplayerPlayerSpec playerSpec = GetSeat(settings, teamIndex, playerIndex);
        if (playerSpec != null && playerSpec.actorNumber == -1)
        {
            playerSpec.isAI = isAI;
            PublishSettings(settings);
        }

        Draw();
    }

    private void OnSwitchTo(int teamIndex, int playerIndex)
    {
        if (settings == null)
        {
            return;
        }

        if (GameNetworkManager.instance.IsHost())
        {
            // The host moves itself directly. Clients cannot write settings, so they ask the host
            // through a player property.
            if (MoveToSeat(settings, GameNetworkManager.instance.LocalClientID, teamIndex, playerIndex))
            {
                PublishSettings(settings);
                Draw();
            }
        }
        else
        {
            // Team 1, seat 2 is sent as "1,2".
            GameNetworkManager.instance.SetPlayerProperty(SEAT_REQUEST_PROPERTY, ReusableData.FormatString("{0},{1}", teamIndex, playerIndex));
        }
    }

    public void ClickStart()
    {
        // The same conditions that make the start button interactable.
        if (settings == null || !GameNetworkManager.instance.IsHost() || !AreAllSeatsFilled(settings))
        {
            return;
        }

        // The final seat layout is written to the room before the game setup is sent.
        PublishSettings(settings);

        GameNetworkManager.instance.SendGameSetup(false);
        CoreManager.instance.PlayMultiplayerScenarioHost(settings.scenarioGameType);
    }

    public void ClickLeave()
    {
        GameNetworkManager.instance.Disconnect();
        WindowManager.instance.OpenWindow<MultiplayerMenuWindow>();
    }

    // ----------------------------------------------------------------------
    // Seats, shared with ContinueMultiplayerRoomWindow and the uploading windows.
    // ----------------------------------------------------------------------

    /// <summary>
    /// The settings the host last wrote to the room, or null when the room has none yet.
    /// </summary>
    public static MultiplayerGameSettings ReadRoomSettings()
    {
        // A missing or empty value means no settings. Otherwise the value is Base64 of the
        // serialised settings, decoded from offset 0.
        if (!GameNetworkManager.instance.GetRoomProperties().TryGetValue("Settings", out string settingsStr) || string.IsNullOrEmpty(settingsStr))
        {
            return null;
        }

        MultiplayerGameSettings roomSettings = new MultiplayerGameSettings();
        roomSettings.Deserialise(Convert.FromBase64String(settingsStr), 0);
        return roomSettings;
    }

    public static void PublishSettings(MultiplayerGameSettings settings)
    {
        GameNetworkManager.instance.SetRoomProperty("Settings", settings.GetSerialisationStr());
        // The connected player count goes out with every settings write.
        GameNetworkManager.instance.SetRoomProperty("ActivePlayerCount", GameNetworkManager.instance.ConnectedPlayerCount.ToString());
    }

    /// <summary>
    /// Fills the caller's list with the same spec objects the settings hold, so editing a seat
    /// edits the settings. When any team exists, the flat player list is ignored.
    /// </summary>
    public static void GetSeats(MultiplayerGameSettings settings, List<MultiplayerPlayerSpec> seats)
    {
        seats.Clear();
        if (settings.teamSpecs.Count > 0)
        {
            foreach (MultiplayerTeamSpec teamSpec in settings.teamSpecs)
            {
                seats.AddRange(teamSpec.playerSpecs);
            }
        }
        else
        {
            seats.AddRange(settings.playerSpecs);
        }
    }

    public static MultiplayerPlayerSpec GetSeat(MultiplayerGameSettings settings, int teamIndex, int playerIndex)
    {
        // With teams, teamIndex must be in range; without teams it is ignored.
        List<MultiplayerPlayerSpec> playerSpecs = settings.teamSpecs.Count > 0
            ? (teamIndex >= 0 && teamIndex < settings.teamSpecs.Count ? settings.teamSpecs[teamIndex].playerSpecs : null)
            : settings.playerSpecs;

        if (playerSpecs == null || playerIndex < 0 || playerIndex >= playerSpecs.Count)
        {
            return null;
        }

        return playerSpecs[playerIndex];
    }

    /// <summary>
    /// Gives the actor a free human seat: the one that last held a player of that name if there is
    /// one, else the first. Returns false if the actor is already seated or no seat is free.
    /// </summary>
    public static bool AssignSeat(MultiplayerGameSettings settings, int actorNumber, string playerName, bool isHost = false)
    {
        List<MultiplayerPlayerSpec> seats = new List<MultiplayerPlayerSpec>();
        GetSeats(settings, seats);

        MultiplayerPlayerSpec freeSeat = null;
        foreach (MultiplayerPlayerSpec seat in seats)
        {
            if (seat.actorNumber == actorNumber)
            {
                // Stops as soon as the actor is found seated, even if a free seat was already
                // picked.
                return false;
            }

            if (seat.actorNumber == -1 && !seat.isAI)
            {
                // The first free human seat is taken, then replaced once by a seat whose last name
                // matches. With free seats last named X and Y, joining as Y picks the X seat first
                // and then switches to the Y seat; later matches do not displace it.
                if (freeSeat == null || (!string.IsNullOrEmpty(playerName) && string.Equals(seat.lastPlayerName, playerName) && !string.Equals(freeSeat.lastPlayerName, playerName)))
                {
                    freeSeat = seat;
                }
            }
        }

        if (freeSeat == null)
        {
            return false;
        }

        freeSeat.actorNumber = actorNumber;
        freeSeat.isHost = isHost;
        // Storing the name makes a rejoin under the same name prefer this seat.
        freeSeat.lastPlayerName = playerName;
        return true;
    }

    public static void ReleaseSeat(MultiplayerGameSettings settings, int actorNumber)
    {
        List<MultiplayerPlayerSpec> seats = new List<MultiplayerPlayerSpec>();
        GetSeats(settings, seats);

        foreach (MultiplayerPlayerSpec seat in seats)
        {
            // Clears every seat the actor holds but keeps lastPlayerName, so a reconnect can find
            // the seat again.
            if (seat.actorNumber == actorNumber)
            {
                seat.actorNumber = -1;
                seat.isHost = false;
            }
        }
    }

    /// <summary>
    /// Moves the actor to a free human seat, keeping its host mark.
    /// </summary>
    public static bool MoveToSeat(MultiplayerGameSettings settings, int actorNumber, int teamIndex, int playerIndex)
    {
        MultiplayerPlayerSpec target = GetSeat(settings, teamIndex, playerIndex);
        // The target must exist, be empty and not be AI. A move onto the actor's own seat fails
        // because that seat is not empty.
        if (target == null || target.actorNumber != -1 || target.isAI)
        {
            return false;
        }

        List<MultiplayerPlayerSpec> seats = new List<MultiplayerPlayerSpec>();
        GetSeats(settings, seats);

        bool isHost = false;
        // The network name is used only when the actor holds no seat; otherwise the seat's stored
        // name carries over.
        string playerName = GameNetworkManager.instance.GetPlayerName(actorNumber);
        foreach (MultiplayerPlayerSpec seat in seats)
        {
            if (seat.actorNumber == actorNumber)
            {
                isHost = seat.isHost;
                playerName = seat.lastPlayerName;
                seat.actorNumber = -1;
                seat.isHost = false;
            }
        }

        target.actorNumber = actorNumber;
        target.isHost = isHost;
        target.lastPlayerName = playerName;
        return true;
    }

    /// <summary>
    /// Seats every player in the room who has no seat yet. Returns true if any seat changed.
    /// </summary>
    public static bool SeatRoomPlayers(MultiplayerGameSettings settings)
    {
        List<RoomPlayer> roomPlayers = new List<RoomPlayer>();
        GameNetworkManager.instance.GetPlayers(ref roomPlayers);

        bool isChanged = false;
        foreach (RoomPlayer roomPlayer in roomPlayers)
        {
            // Only the host calls this here, so the local actor is marked as host.
            bool isHost = roomPlayer.actorNumber == GameNetworkManager.instance.LocalClientID;
            // Every player is tried; one successful assignment is enough to report a change.
            isChanged |= AssignSeat(settings, roomPlayer.actorNumber, roomPlayer.name, isHost);
        }

        return isChanged;
    }

    /// <summary>
    /// True when every seat is played by AI or held by a player in the room.
    /// </summary>
    public static bool AreAllSeatsFilled(MultiplayerGameSettings settings)
    {
        List<MultiplayerPlayerSpec> seats = new List<MultiplayerPlayerSpec>();
        GetSeats(settings, seats);

        foreach (MultiplayerPlayerSpec seat in seats)
        {
            if (!seat.isAI && seat.actorNumber == -1)
            {
                return false;
            }
        }

        // A layout with no seats counts as unfilled, so start stays disabled.
        return seats.Count > 0;
    }

    private static bool TryParseSeat(string seatStr, out int teamIndex, out int playerIndex)
    {
        teamIndex = playerIndex = -1;
        string[] parts = seatStr.Split(',');
        // "1,2" gives team 1 and seat 2. "1" or "a,2" returns false.
        return parts.Length == 2 && int.TryParse(parts[0], out teamIndex) && int.TryParse(parts[1], out playerIndex);
    }
}
