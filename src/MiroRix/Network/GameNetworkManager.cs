/*
 * Runs a host-authoritative multiplayer session on top of a connection manager and its message
 * transport: it hosts or joins rooms, exchanges setup and load-ready messages, and starts the game
 * only after every player has reported in. User commands are scheduled by the host on a future
 * tick derived from the worst known ping, must be accepted by every other player, and only then
 * are forwarded and queued; any rejection cancels the command everywhere and reschedules it. The
 * host also paces clients by broadcasting a target tick no further ahead than the slowest client,
 * gathers everyone's ping and FPS, and applies a game speed only when all requested speeds agree.
 * A reported desync starts a resync handshake that pauses the game, reloads it on every machine
 * and resumes at the earlier speed once all players are ready.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiroRix.UI;
using I2.Loc;
using UnityEngine;



namespace MiroRix.Network
{
    /// <summary>
    /// Manages network connection and game procession for a given time period (usually a game).
    /// </summary>
    public class GameNetworkManager : MonoBehaviour
    {
        public const string DEFAULT_LOBBY_REGION = "us";

        /// <summary>
        /// Codes carried with every transport message; OnMessageReceived switches on them, so each
        /// value must be unique and must match on every machine in the room. The values are not
        /// contiguous (11, 14 and 24 are unassigned here), so a new code has to be checked against
        /// the whole list rather than simply taking the next number.
        /// </summary>
        public const byte MESSAGE_GENERIC = 1;
        public const byte MESSAGE_HOST_USER_COMMAND = 2;
        public const byte MESSAGE_CLIENT_COMMAND_NOTIFICATION = 3;
        public const byte MESSAGE_HOST_COMMAND_CONFIRMATION = 4;
        public const byte MESSAGE_CLIENT_USER_COMMAND = 5;
        public const byte MESSAGE_CLIENT_CANCEL_COMMAND = 10;
        public const byte MESSAGE_CLIENT_SETUP = 6;
        public const byte MESSAGE_CLIENT_SETUP_COMPLETE = 7;
        public const byte MESSAGE_CLIENT_TARGET_TICK_SPEED = 8;
        public const byte MESSAGE_HOST_TICK_SPEED_RESPONSE = 9;
        public const byte MESSAGE_SPEED_REQUEST = 12;
        public const byte MESSAGE_SPEED_ALL_UPDATE = 13;
        public const byte MESSAGE_CLIENT_SETUP_LOAD = 15;
        public const byte MESSAGE_CLIENT_SETUP_LOAD_IN_GAME = 16;
        public const byte MESSAGE_CLIENT_GAME_LOADED = 17;
        public const byte MESSAGE_CLIENT_GAME_START = 18;
        public const byte MESSAGE_CLIENT_DESYNC_OCCURRED = 19;
        public const byte MESSAGE_OTHERS_RESYNC_STARTED = 20;
        public const byte MESSAGE_RESYNC_READY_TO_DOWNLOAD = 21;
        public const byte MESSAGE_CLIENT_RESYNC_READY = 22;
        public const byte MESSAGE_RESYNC_PROCEED = 23;
        public const byte MESSAGE_HOST_SAVE_STARTED = 25;
        public const byte MESSAGE_HOST_SAVE_COMPLETE = 26;
        public const byte MESSAGE_HOST_SCORE_SUBMITTED = 27;
        public const byte MESSAGE_CLIENT_CUSTOM_VIEW_SET = 28;

        /// <summary>
        /// Singleton set by the first Awake; any later copy destroys its own GameObject, so this
        /// reference always points at the surviving manager.
        /// </summary>
        public static GameNetworkManager instance;


        /// <summary>
        /// Host-side record of players that have finished setup, keyed by actor number. The host
        /// seeds itself when sending setup, clients are added on MESSAGE_CLIENT_SETUP_COMPLETE, and
        /// a disconnected player is removed; every stored value is true, so SetupPlayerCount can
        /// just count entries.
        /// </summary>
        private Dictionary<int, bool> playerSetupCompleteDict = new Dictionary<int, bool>();
        public bool isGameActive { get; private set; } = false;


        /// <summary>
        /// Host-side set of players that reported the game loaded. When its size reaches
        /// ConnectedPlayerCount the host broadcasts the start message; it is cleared by
        /// SendGameSetup but not by SendGameSetupToPlayersJoiningLiveGame.
        /// </summary>
        private Dictionary<int, bool> gameLoadedCompleteDict = new Dictionary<int, bool>();


        /// <summary>
        /// Host-side timing data per client: the last tick each client reported, used to cap the
        /// broadcast target tick, and the host tick minus that client tick at report time, used
        /// only by GetClientTickDiffs. For example a host at tick 500 receiving 495 stores a diff
        /// of 5.
        /// </summary>
        private Dictionary<int, int> clientLastTickDict = new Dictionary<int, int>();
        private Dictionary<int, int> clientLastTickDiffDict = new Dictionary<int, int>();
        /// <summary>
        /// On the host these hold ping and FPS gathered from client replies plus its own
        /// measurements; on a client they are replaced wholesale by the dictionaries inside each
        /// host timing broadcast.
        /// </summary>
        private Dictionary<int, int> playerPingDict = new Dictionary<int, int>();
        private Dictionary<int, int> playerFPSDict = new Dictionary<int, int>();

        /// <summary>
        /// Requested speed index per actor number. The host owns and broadcasts it; clients
        /// overwrite their copy from setup and speed-update messages, and TryApplyGameSpeedDict
        /// applies a speed only when every entry holds the same value.
        /// </summary>
        private Dictionary<int, int> clientRequestedSpeedDict = new Dictionary<int, int>();


        /// <summary>
        /// Host-side readiness table for a resync: every room id is seeded false when the resync
        /// starts, each player flips to true after reloading, and the resync completes once no
        /// false value remains.
        /// </summary>
        private Dictionary<int, bool> resyncReadyDict = new Dictionary<int, bool>();
        public bool isResyncInProgress { get; private set; } = false;
        public bool isResyncComplete { get; private set; } = false;
        public bool shouldClientDownloadGame { get; private set; } = false;
        /// <summary>
        /// Speed index and camera pose captured when a resync begins so they can be restored
        /// afterwards. The camera pose is captured only in RegisterClientDesync and restored only
        /// in OnResyncProceed.
        /// </summary>
        private int preResyncGameSpeedIndex = 0;
        private Vector3 preResyncCamPosition;
        private Quaternion preResyncCamRotation;


        public bool isHostSaveActive { get; private set; } = false;
        public bool hasHostSubmittedScore { get; private set; } = false;

        /// <summary>
        /// Set from the room's player list when setup is sent or acknowledged; later joins or
        /// disconnects do not change it.
        /// </summary>
        private int _realPlayerCount = 0;
        public int realPlayerCount
        {
            get { return _realPlayerCount; }
        }

        /// <summary>
        /// UnityEvents re-raised from the connection manager callbacks so UI code can subscribe
        /// here instead of to the connection layer.
        /// </summary>
        public PlayerConnectionStatusEvent onPlayerConnectionChange = new PlayerConnectionStatusEvent();
        public PlayerProfileEvent onPlayerProfileChange = new PlayerProfileEvent();
        public RoomChangeEvent onRoomChange = new RoomChangeEvent();
        public JoinGameEvent onJoinGame = new JoinGameEvent();


        /// <summary>
        /// Created in Awake and never replaced. The transport, by contrast, is fetched again after
        /// every successful host or join, because incoming messages are only dispatched once
        /// OnMessageReceived is subscribed there.
        /// </summary>
        private IConnectionManager connectionManager;
        private MessageTransport messageTransport;

        /// <summary>
        /// Last error text from a failed connect, host, join or player disconnect; each failure
        /// overwrites it and nothing here clears it.
        /// </summary>
        private string error;

        /// <summary>
        /// Host-side bookkeeping for commands awaiting agreement: for each command uid, the set of
        /// other players that have not yet accepted it, and the command itself so it can be
        /// forwarded or rescheduled. A command leaves userCommandDict once it is forwarded or
        /// cancelled.
        /// </summary>
        private Dictionary<int, HashSet<int>> userCommandConfirmationDict = new Dictionary<int, HashSet<int>>();
        private Dictionary<int, UserCommand> userCommandDict = new Dictionary<int, UserCommand>();
        private string receivedMessages = "";


        /// <summary>
        /// Awake order matters: the connection component is added to this same GameObject, and all
        /// four listeners are registered before the transport is read. OnMessageReceived is not
        /// subscribed here; that happens in the HostGame and JoinGame callbacks.
        /// </summary>
        void Awake()
        {
            // A second manager, for example from reloading a scene that contains one, destroys
            // itself so that only the first instance stays alive across scenes.
            if (instance)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;

            DontDestroyOnLoad(gameObject);

            // The component type is fixed here, which is what makes the PhotonConnectionManager
            // cast in InitialiseNetwork valid.
            connectionManager = gameObject.AddComponent<PhotonConnectionManager>();
            connectionManager.RegisterPlayerConnectionChangeListener(OnPlayerChange);
            connectionManager.RegisterPlayerPropertyChangeListener(OnPlayerProfileChange);
            connectionManager.RegisterRoomChangeListener(OnRoomChange);
            connectionManager.RegisterJoinGameListener(OnJoinGame);

            messageTransport = connectionManager.GetMessageTransport();
        }


        /// <summary>
        /// Throttle state for SendGameTargetTick. The starting value of -1 differs from any
        /// computed target in normal play, so the first call always broadcasts;
        /// PrepareClientsForCommand also reuses lastTargetTick when it reschedules a command.
        /// </summary>
        private float lastTickSendTime;

        private int lastTargetTick = -1;


        /// <summary>
        /// Returns the live dictionary rather than a copy, so a caller's changes alter shared
        /// state. On clients the reference is replaced whenever a setup or speed message is
        /// decoded, so callers should not keep it.
        /// </summary>
        public Dictionary<int, int> GetRequestedSpeeds()
        {
            return clientRequestedSpeedDict;
        }


        /// <summary>
        /// Falls back to 2, the same index every player is given during setup, when no request has
        /// been recorded for this client yet.
        /// </summary>
        public int GetMyRequestedSpeedIndex()
        {
            int gameSpeedIndex;
            if (clientRequestedSpeedDict.TryGetValue(LocalClientID, out gameSpeedIndex))
            {
                return gameSpeedIndex;
            }

            return 2;
        }


        /// <summary>
        /// Returns the region that the client is connected to the game in.
        /// </summary>
        /// <returns>The current region.</returns>
        public string GetRegion()
        {
            return connectionManager.CurrentRegion;
        }


        /// <summary>
        /// Are we busy during a network operation?
        /// </summary>
        /// <returns>True if busy.</returns>
        public bool IsBusy()
        {
            return connectionManager.IsBusy;
        }

        /// <summary>
        /// Returns true if the Photon Connection Manager has been initialised.
        /// </summary>
        /// <returns>True or false.</returns>
        public bool IsConnectionInitialised()
        {
            return connectionManager.IsInitialised;
        }


        /// <summary>
        /// Returns true if this client is the host.
        /// </summary>
        /// <returns>True or false.</returns>
        public bool IsHost()
        {
            return connectionManager.IsHost;
        }


        /// <summary>
        /// Returns true if connected to a room or lobby.
        /// </summary>
        /// <returns>True or false.</returns>
        public bool IsConnected()
        {
            return connectionManager.IsConnected;
        }


        /// <summary>
        /// Returns the number of players in the current room.
        /// </summary>
        public int ConnectedPlayerCount
        {
            get { return connectionManager.ConnectedPlayerCount; }
        }


        /// <summary>
        /// Returns the local client ID.
        /// </summary>
        public int LocalClientID
        {
            get { return connectionManager.LocalClientID; }
        }
        public string LocalNickName
        {
            get { return connectionManager.LocalNickName; }
        }

        /// <summary>
        /// Returns the number of players in waiting room.
        /// </summary>
        public int SetupPlayerCount
        {
            // Counts entries in the host's setup table, so it is only meaningful on the host after
            // SendGameSetup.
            get { return playerSetupCompleteDict.Count; }
        }


        /// <summary>
        /// Returns a list of public games.
        /// </summary>
        /// <returns>List of game names.</returns>
        public IList<string> GetPublicGames()
        {
            // According to GetPublicRoomProperty's notes, room properties are only current after
            // this list has been fetched.
            return connectionManager.GetPublicGames();
        }


        public bool HasReceivedPublicGames()
        {
            return connectionManager.HasReceivedPublicGames();
        }


        /// <summary>
        /// Returns the value associated with the given room property.
        /// 
        /// Note that this will get the latest information only after GetPublicGames() has been called.
        /// </summary>
        /// <param name="roomName">Name of the game to get custom properties from.</param>
        /// <param name="property">Name of the property to retrieve the value for.</param>
        /// <returns>The value associated with the given property on success else null if unable to find the property.</returns>
        public string GetPublicRoomProperty(string roomName, string property)
        {
            return connectionManager.GetPublicRoomProperty(roomName, property);
        }


        /// <summary>
        /// Returns the name of the room if joined, else null.
        /// </summary>
        /// <returns>Room name.</returns>
        public string GetRoomName()
        {
            return connectionManager.GetRoomName();
        }


        /// <summary>
        /// Returns a string describing an error if there has been any, else null.
        /// </summary>
        /// <returns>Error.</returns>
        public string GetError()
        {
            return error;
        }


        /// <summary>
        /// Returns true if the connection manager is currently joining the lobby.
        /// </summary>
        /// <returns>True or false.</returns>
        public bool IsInLobby()
        {
            return connectionManager.IsInLobby;
        }


        /// <summary>
        /// Returns the player name of the current player.
        /// </summary>
        /// <returns>Player name.</returns>
        public string GetMyName()
        {
            return connectionManager.GetPlayerName(LocalClientID);
        }
        /// <summary>
        /// Returns the player named at the specified index.
        /// </summary>
        /// <param name="playerNumber">Index.</param>
        /// <returns>Player name.</returns>
        public string GetPlayerName(int playerNumber)
        {
            return connectionManager.GetPlayerName(playerNumber);
        }

        /// <summary>
        /// Adds all player names in room to a list provided.
        /// </summary>
        /// <param name="players">list to add to.</param>
        public void GetPlayerNames(ref List<string> players)
        {
            connectionManager.GetPlayerNames(ref players);
        }

        /// <summary>
        /// Adds player room unique ids in the room to a list provided.
        /// </summary>
        /// <param name="playerRoomIds">list to add to.</param>
        public void GetPlayerRoomIds(ref List<int> playerRoomIds)
        {
            connectionManager.GetPlayerRoomIds(ref playerRoomIds);
        }

        /// <summary>
        /// Adds player to a list provided.
        /// </summary>
        /// <param name="players">list to add to.</param>
        public void GetPlayers(ref List<RoomPlayer> players)
        {
            connectionManager.GetPlayers(ref players);
        }


        void OnEnable()
        {
            // Subscribed while the component is enabled; OnCustomViewSet sends the view to the
            // host only from a client during an active game.
            GameEventAggregator.Listen<int>(this, "CUSTOM_VIEW_SET", OnCustomViewSet);
        }

        void OnDisable()
        {
            GameEventAggregator.StopListening(this, "CUSTOM_VIEW_SET");
        }


        /// <summary>
        /// Entry point when a game finishes loading locally. If a resync was in progress the load
        /// counts as the resync reload; otherwise the host records itself as loaded and a client
        /// reports to the host, which starts the game once everyone has. The save and score flags
        /// are cleared for the new game afterwards.
        /// </summary>
        public void OnStartGame()
        {
            Debug.LogFormat("GNM.OnStartGame()");

            isGameActive = true;

            // The resync flags are reset first, so that a resync completed by OnResyncGameLoaded
            // (the host loading last) stays complete.
            bool wasResyncInProgress = isResyncInProgress;
            isResyncInProgress = false;
            isResyncComplete = false;
            shouldClientDownloadGame = false;

            // The pre-reset value decides the branch, because the flags have already been cleared
            // by this point.
            if (wasResyncInProgress)
            {
                OnResyncGameLoaded();
            }
            else
            {
                if (IsHost())
                {
                    //This is called locally, to ensure that the host record goes into the list
                    //(clients send a message directly).
                    OnHostReceiveGameLoaded(LocalClientID);
                }
                else
                {
                    ClientSendGameLoaded();
                }
            }

            isHostSaveActive = false;
            hasHostSubmittedScore = false;
        }


        /// <summary>
        /// Reactivates the game and, on the host only, resets every player's requested speed to 2
        /// and broadcasts it; on a client SendSpeedToAll returns immediately.
        /// </summary>
        public void OnResumeGame()
        {
            Debug.LogFormat("GNM.OnResumeGame()");
            isGameActive = true;
            SendSpeedToAll(2);
        }


        /// <summary>
        /// Record a user command with the network system.
        /// </summary>
        /// <param name="command"></param>
        public void RecordUserCommand(UserCommand command)
        {
            // Throws NetworkException when not connected. The command is not run locally here: the
            // host schedules it directly, while a client sends the serialised command to the host,
            // which decodes it under MESSAGE_HOST_USER_COMMAND and schedules it the same way.
            if (!IsConnected())
            {
                throw new NetworkException("Tried to record user command, but not connected.");
            }

            if (IsHost())
            {
                PrepareClientsForCommand(command);
            }
            else
            {
                byte[] data = command.GetSerialisation();

                // The final flag is true here, as it is when the host forwards an agreed command,
                // whereas most control messages in this class pass false.
                messageTransport.SendMessage(
                    MESSAGE_HOST_USER_COMMAND,
                    MessageTransport.MessageTarget.Host,
                    data,
                    true);
            }
        }


        /// <summary>
        /// Synchronises the network manager with all other clients in the room.
        /// </summary>
        /// <param name="isLoadedGame">If the game is a loaded game.</param>
        public void SendGameSetup(bool isLoadedGame)
        {
            // Host-only; throws NetworkException otherwise. It closes the room, resets the setup,
            // load, tick and speed tables, seeds every room player's speed to 2, and broadcasts
            // the dictionary. Clients react to MESSAGE_CLIENT_SETUP by starting the scenario and
            // to MESSAGE_CLIENT_SETUP_LOAD by loading the save.
            if (!IsConnected())
            {
                throw new NetworkException("Tried to send game setup, but not connected.");
            }

            if (!IsHost())
            {
                throw new NetworkException("Tried to send game setup but not host.");
            }

            //Lock the room, so that other players cannot join once the game has started.
            connectionManager.CloseRoom();

            playerSetupCompleteDict.Clear();
            gameLoadedCompleteDict.Clear();
            // The host marks itself complete here because only clients send
            // MESSAGE_CLIENT_SETUP_COMPLETE.
            playerSetupCompleteDict[LocalClientID] = true;

            clientLastTickDict.Clear();

            clientRequestedSpeedDict.Clear();

            List<int> playerRoomIds = new List<int>();
            GetPlayerRoomIds(ref playerRoomIds);

            foreach (int id in playerRoomIds)
            {
                // Every player, the host included, starts at index 2, so TryApplyGameSpeedDict
                // sees agreement until someone asks for a change.
                clientRequestedSpeedDict[id] = 2;
            }

            _realPlayerCount = playerRoomIds.Count;

            // The whole 96-byte array is sent, not just the encoded part; receivers decode from
            // offset 0, so any trailing zero bytes are never read.
            var writeBytes = new byte[96];
            int writeOffset = 0;

            // send dictionary of game speeds
            writeOffset = DataEncoder.EncodeIntIntDict(
                clientRequestedSpeedDict, writeBytes, writeOffset);


            Debug.LogFormat("----SETUP clientRequestedSpeedDict: {0}", clientRequestedSpeedDict.Count);
            messageTransport.SendMessage(
                isLoadedGame ? MESSAGE_CLIENT_SETUP_LOAD : MESSAGE_CLIENT_SETUP,
                MessageTransport.MessageTarget.Others,
                writeBytes,
                true);
        }


        /// <summary>
        /// Same reset and broadcast as SendGameSetup, but for players joining a game already in
        /// progress: the load table is left untouched and the message code tells clients that are
        /// already in a game to acknowledge at once instead of loading.
        /// </summary>
        public void SendGameSetupToPlayersJoiningLiveGame()
        {
            if (!connectionManager.IsConnected)
            {
                throw new NetworkException("Tried to send game setup, but not connected.");
            }

            if (!connectionManager.IsHost)
            {
                throw new NetworkException("Tried to send game setup but not host.");
            }

            //Lock the room, so that other players cannot join once the game has started.
            connectionManager.CloseRoom();

            playerSetupCompleteDict.Clear();
            playerSetupCompleteDict[LocalClientID] = true;

            clientLastTickDict.Clear();

            clientRequestedSpeedDict.Clear();

            List<int> playerRoomIds = new List<int>();
            GetPlayerRoomIds(ref playerRoomIds);

            foreach (int id in playerRoomIds)
            {
                clientRequestedSpeedDict[id] = 2;
            }

            _realPlayerCount = playerRoomIds.Count;

            var writeBytes = new byte[96];
            int writeOffset = 0;

            // send dictionary of game speeds
            writeOffset = DataEncoder.EncodeIntIntDict(
                clientRequestedSpeedDict, writeBytes, writeOffset);


            messageTransport.SendMessage(
                MESSAGE_CLIENT_SETUP_LOAD_IN_GAME,
                MessageTransport.MessageTarget.Others,
                writeBytes,
                true);
        }


        /// <summary>
        /// Client acknowledgement of setup. It records the room's player count and tells the host,
        /// which marks this player complete and resets its requested speed to 2.
        /// </summary>
        public void SendClientSetupComplete()
        {
            List<int> playerRoomIds = new List<int>();
            GetPlayerRoomIds(ref playerRoomIds);
            _realPlayerCount = playerRoomIds.Count;
            messageTransport.SendMessage(
                MESSAGE_CLIENT_SETUP_COMPLETE,
                MessageTransport.MessageTarget.Host,
                new byte[1],
                false);
        }


        /// <summary>
        /// Sent from OnStartGame on clients; the host counts these in OnHostReceiveGameLoaded.
        /// </summary>
        private void ClientSendGameLoaded()
        {
            messageTransport.SendMessage(
                MESSAGE_CLIENT_GAME_LOADED,
                MessageTransport.MessageTarget.Host,
                new byte[1],
                false);
        }


        /// <summary>
        /// Only the host broadcasts this; clients set isHostSaveActive and show
        /// HostSavingGameWindow if no other window is open.
        /// </summary>
        public void SendHostSaveStarted()
        {
            if (!IsHost())
            {
                return;
            }

            messageTransport.SendMessage(
                MESSAGE_HOST_SAVE_STARTED,
                MessageTransport.MessageTarget.Others,
                new byte[1],
                false);
        }


        /// <summary>
        /// Clears isHostSaveActive on receiving clients.
        /// </summary>
        public void SendHostSaveComplete()
        {
            messageTransport.SendMessage(
                MESSAGE_HOST_SAVE_COMPLETE,
                MessageTransport.MessageTarget.Others,
                new byte[1],
                false);
        }


        /// <summary>
        /// Sets hasHostSubmittedScore on receiving clients; OnStartGame clears it locally for the
        /// next game.
        /// </summary>
        public void SendHostScoreSubmitted()
        {
            messageTransport.SendMessage(
                MESSAGE_HOST_SCORE_SUBMITTED,
                MessageTransport.MessageTarget.Others,
                new byte[1],
                false);
        }


        /// <summary>
        /// Send this client's requested game speed to the host, ie. the 
        /// host authoritative approach
        /// </summary>
        /// <param name="gameSpeedIndex"></param>
        public void SendSpeedRequest(int gameSpeedIndex, int dir)
        {
            // A non-zero dir turns the request into a step from this player's current entry and
            // overrides gameSpeedIndex. The result is clamped to the range 0 to
            // GetMaxGameSpeedIndex. Example: current 2 with dir +1 gives 3; with a maximum of 4,
            // current 4 with dir +1 gives 5 and is clamped back to 4.
            if (IsHost())
            {
                if (dir != 0)
                {
                    // The indexer needs LocalClientID to be present, which the setup messages
                    // ensure by seeding every room player.
                    gameSpeedIndex = clientRequestedSpeedDict[LocalClientID] + dir;
                }

                if (gameSpeedIndex < 0)
                {
                    gameSpeedIndex = 0;
                }
                if (gameSpeedIndex >= CoreManager.instance.GetMaxGameSpeedIndex())
                {
                    gameSpeedIndex = CoreManager.instance.GetMaxGameSpeedIndex();
                }

                // The host updates its own entry, broadcasts the full dictionary followed by its
                // own id, and applies the result locally, because the host does not receive its
                // own Others broadcast.
                clientRequestedSpeedDict[LocalClientID] = gameSpeedIndex;

                var writeBytes = new byte[96];
                int writeOffset = 0;

                // send dictionary of game speeds
                writeOffset = DataEncoder.EncodeIntIntDict(
                    clientRequestedSpeedDict, writeBytes, writeOffset);

                // id of the player whose request changed
                writeOffset = DataEncoder.Encode(
                    LocalClientID, writeBytes, writeOffset);

                // apply to self
                TryApplyGameSpeedDict();

                // send
                messageTransport.SendMessage(
                    MESSAGE_SPEED_ALL_UPDATE,
                    MessageTransport.MessageTarget.Others,
                    writeBytes,
                    false);

                // False because the change came from the local host user; clients receiving the
                // broadcast emit true, since the id in it is not theirs.
                GameEventAggregator.Emit<bool>(
                    "NETWORK_SPEED_REQUESTS_CHANGED", false);
            }
            else
            {
                // Same step and clamp as on the host, but the client's own dictionary is left
                // unchanged until the host's MESSAGE_SPEED_ALL_UPDATE arrives.
                if (dir != 0)
                {
                    gameSpeedIndex = clientRequestedSpeedDict[LocalClientID] + dir;
                }

                if (gameSpeedIndex < 0)
                {
                    gameSpeedIndex = 0;
                }
                if (gameSpeedIndex >= CoreManager.instance.GetMaxGameSpeedIndex())
                {
                    gameSpeedIndex = CoreManager.instance.GetMaxGameSpeedIndex();
                }
                
                // The index travels as a single byte, so it has to fit in 0 to 255; the host
                // stores it as received and rebroadcasts the whole table.
                messageTransport.SendMessage(
                    MESSAGE_SPEED_REQUEST,
                    MessageTransport.MessageTarget.Host,
                    new byte[1] { (byte)gameSpeedIndex },
                    false);
            }
        }


        /// <summary>
        /// Host-only: overwrites every player's request with one index, applies it locally and
        /// broadcasts it, so all players agree immediately.
        /// </summary>
        private void SendSpeedToAll(int gameSpeedIndex)
        {
            if (!IsHost())
            {
                return;
            }

            // copy the keys so the dictionary can be modified while iterating
            List<int> keys = new List<int>(clientRequestedSpeedDict.Keys);
            foreach (int key in keys)
            {
                clientRequestedSpeedDict[key] = gameSpeedIndex; // set all game speeds
            }

            var writeBytes = new byte[96];
            int writeOffset = 0;

            // send dictionary of game speeds
            writeOffset = DataEncoder.EncodeIntIntDict(
                clientRequestedSpeedDict, writeBytes, writeOffset);

            // id of the player whose request changed
            writeOffset = DataEncoder.Encode(LocalClientID, writeBytes, writeOffset);

            // apply to self
            TryApplyGameSpeedDict();

            // send
            messageTransport.SendMessage(
                MESSAGE_SPEED_ALL_UPDATE,
                MessageTransport.MessageTarget.Others,
                writeBytes,
                false);
        }


        /// <summary>
        /// Called only by the host to calculate the correct tick to run this game instance.
        /// </summary>
        /// <param name="currentTick">The host's current game tick.</param>
        /// <returns>The new tick.</returns>
        public int SendGameTargetTick(int currentTick, int targetTickInterval)
        {
            // Host pacing step. It returns 0 when no game is active. Otherwise the target is the
            // lowest of the host's tick and every client's last reported tick, plus the interval.
            // Example: host at 500, interval 10, clients at 495 and 480 gives candidates 510, 505
            // and 490, so the target is 490.
            if (!isGameActive)
            {
                return 0;
            }

            // the target tick is just the current tick + max difference accepted
            int targetTick = currentTick + targetTickInterval;
            foreach (KeyValuePair<int, int> pair in clientLastTickDict)
            {
                if (pair.Value + targetTickInterval < targetTick)
                {
                    targetTick = pair.Value + targetTickInterval;
                }
            }

            // Broadcasts only when the target changed or more than one second has passed since the
            // last send, so an unchanged target is still refreshed about once per second.
            if (targetTick != lastTargetTick || Time.time - lastTickSendTime > 1f)
            {
                // The ping and FPS dictionaries are passed by reference and serialised at this
                // point, so the host's own entries refreshed just afterwards reach clients on the
                // next broadcast.
                HostNetworkTimeSettings settings = new HostNetworkTimeSettings
                {
                    currentTick = currentTick,
                    targetTick = targetTick,
                    pingDict = playerPingDict,
                    fpsDict = playerFPSDict
                };

                messageTransport.SendMessage(
                    MESSAGE_CLIENT_TARGET_TICK_SPEED,
                    MessageTransport.MessageTarget.Others,
                    settings.Serialize(),
                    false);

                lastTargetTick = targetTick;
                lastTickSendTime = Time.time;

                playerPingDict[LocalClientID] = connectionManager.GetPing();
                playerFPSDict[LocalClientID] = CoreManager.instance.GetFPS();
            }

            return targetTick;
        }


        /// <summary>
        /// Called only by the host to send its current game tick to the clients.
        /// </summary>
        /// <param name="currentTick">The host's current game tick.</param>
        public void SendHostGameTick(int currentTick)
        {
            // Unlike SendGameTargetTick there is no throttling: every call refreshes the host's
            // own ping and FPS first and broadcasts with the target equal to the current tick.
            playerPingDict[LocalClientID] = connectionManager.GetPing();
            playerFPSDict[LocalClientID] = CoreManager.instance.GetFPS();

            HostNetworkTimeSettings settings = new HostNetworkTimeSettings
            {
                currentTick = currentTick,
                targetTick = currentTick,
                pingDict = playerPingDict,
                fpsDict = playerFPSDict
            };

            messageTransport.SendMessage(
                MESSAGE_CLIENT_TARGET_TICK_SPEED,
                MessageTransport.MessageTarget.Others,
                settings.Serialize(),
                false);
        }


        /// <summary>
        /// Client side of the timing exchange: it registers the host's target tick, adopts the
        /// host's ping and FPS tables, and replies with its own tick, FPS and ping. The reply's
        /// targetTick of -1 is not read by OnHostReceiveNetworkTiming.
        /// </summary>
        private void OnClientReceiveNetworkTiming(HostNetworkTimeSettings settings)
        {
            Game.instance.RegisterTargetMultiplayerTick(settings.targetTick);

            playerPingDict = settings.pingDict;
            playerFPSDict = settings.fpsDict;

            NetworkTimeSettings clientSettings = new NetworkTimeSettings
            {
                currentTick = Game.instance.gameTick,
                targetTick = -1,
                fps = CoreManager.instance.GetFPS(),
                ping = connectionManager.GetPing()
            };

            messageTransport.SendMessage(
                MESSAGE_HOST_TICK_SPEED_RESPONSE,
                MessageTransport.MessageTarget.Host,
                clientSettings.Serialize(),
                false);
        }


        /// <summary>
        /// Stores the client's tick for the next target calculation and the host-minus-client
        /// difference for the debug display; this runs on every client reply.
        /// </summary>
        private void OnHostReceiveNetworkTiming(int sender, NetworkTimeSettings settings)
        {
            clientLastTickDict[sender] = settings.currentTick;
            clientLastTickDiffDict[sender] = Game.instance.gameTick - settings.currentTick;
            playerFPSDict[sender] = settings.fps;
            playerPingDict[sender] = settings.ping;
        }


        /// <summary>
        /// Duplicate reports from the same sender do not raise the count, because the table is
        /// keyed by sender. The start message is sent once the count equals ConnectedPlayerCount,
        /// and it uses the All target rather than Others, so the host is addressed as well.
        /// </summary>
        private void OnHostReceiveGameLoaded(int senderID)
        {
            Debug.LogFormat("[1] gameLoadedCompleteDict:{0}",
                gameLoadedCompleteDict.Count);
            gameLoadedCompleteDict[senderID] = true;
            Debug.LogFormat("[2] gameLoadedCompleteDict.Count: {0}, ConnectedPlayerCount: {1}", 
                gameLoadedCompleteDict.Count, ConnectedPlayerCount);

            if (gameLoadedCompleteDict.Count == ConnectedPlayerCount)
            {
                messageTransport.SendMessage(
                    MESSAGE_CLIENT_GAME_START,
                    MessageTransport.MessageTarget.All,
                    new byte[1],
                    false);
            }
        }

        /// <summary>
        /// Single dispatcher for transport messages, subscribed after a successful host or join.
        /// senderID is the sender's actor number, and each case decodes the payload in the layout
        /// written by the matching send method.
        /// </summary>
        private void OnMessageReceived(int senderID, byte code, byte[] message)
        {
            switch (code)
            {
                case MESSAGE_CLIENT_GAME_LOADED:
                {
                    // This message code is where all clients are notifying the host
                    // that they have loaded in and are ready to start.  The host
                    // then sends a 'begin' message to the clients to start the game
                    OnHostReceiveGameLoaded(senderID);
                    break;
                }
                case MESSAGE_CLIENT_GAME_START:
                {
                    // This is the message telling the client to begin
                    // the game after the host verifies all clients are ready
                    Game.instance.StartMultiplayerGame();
                    break;
                }
                case MESSAGE_CLIENT_TARGET_TICK_SPEED:
                {
                    HostNetworkTimeSettings settings = HostNetworkTimeSettings.Deserialise(message);
                    OnClientReceiveNetworkTiming(settings);
                    break;
                }
                case MESSAGE_HOST_TICK_SPEED_RESPONSE:
                {
                    NetworkTimeSettings settings = NetworkTimeSettings.Deserialise(message);
                    OnHostReceiveNetworkTiming(senderID, settings);
                    break;
                }
                case MESSAGE_HOST_USER_COMMAND:
                {
                    // User commands sent to the host are ignored with an error log on any other
                    // machine.
                    if (!connectionManager.IsHost)
                    {
                        Debug.LogError("Received user command message, but not host.");
                        break;
                    }

                    // Set before Decode, which runs next, so the command is decoded against the
                    // current bundle version; the forwarded-command case below does the same.
                    CoreManager.instance.currentDeserialiseBundleVersion =
                        ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion;

                    DataEncoder.Decode(out UserCommand command, message, 0);

                    PrepareClientsForCommand(command);
                    break;
                }
                case MESSAGE_CLIENT_COMMAND_NOTIFICATION:
                {
                    UserCommandNotificationMessage messageData = UserCommandNotificationMessage.Deserialise(message);
                    OnClientReceiveUserCommandNotification(messageData);
                    break;
                }
                case MESSAGE_HOST_COMMAND_CONFIRMATION:
                {
                    UserCommandConfirmationMessage messageData = UserCommandConfirmationMessage.Deserialise(message);
                    OnHostReceiveUserCommandConfirmation(messageData, senderID);
                    break;
                }
                case MESSAGE_CLIENT_USER_COMMAND:
                {
                    CoreManager.instance.currentDeserialiseBundleVersion =
                        ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion;

                    DataEncoder.Decode(out UserCommand command, message, 0);
                    OnClientReceiveUserCommand(command);
                    break;
                }
                case MESSAGE_CLIENT_CANCEL_COMMAND:
                {
                    UserCommandNotificationMessage messageData = UserCommandNotificationMessage.Deserialise(message);
                    OnClientCancelCommandNotification(messageData);
                    break;
                }
                case MESSAGE_CLIENT_SETUP:
                {
                    // from host
                    DataEncoder.DecodeIntIntDict(out clientRequestedSpeedDict, message, 0);

                    CoreManager.instance.PlayMultiplayerScenarioClient();
                    break;
                }
                case MESSAGE_CLIENT_SETUP_LOAD:
                {
                    // from host
                    DataEncoder.DecodeIntIntDict(out clientRequestedSpeedDict, message, 0);
                    CoreManager.instance.LoadMultiplayerSaveGameClient();
                    break;
                }

                case MESSAGE_CLIENT_SETUP_LOAD_IN_GAME:
                {
                    // from host, indicates game already in progress
                    DataEncoder.DecodeIntIntDict(out clientRequestedSpeedDict, message, 0);

                    // if in a game already, just send notification that I'm ready, no game to load
                    if (Game.instance != null)
                    {
                        messageTransport.SendMessage(
                            MESSAGE_CLIENT_SETUP_COMPLETE,
                            MessageTransport.MessageTarget.Host,
                            new byte[1],    // not used
                            false);
                    }
                    else
                    {
                        CoreManager.instance.LoadMultiplayerSaveGameClient();
                    }
                    break;
                }

                case MESSAGE_CLIENT_SETUP_COMPLETE:
                {
                    // Host records the acknowledgement and resets that player's requested speed to
                    // 2.
                    playerSetupCompleteDict[senderID] = true;
                    clientRequestedSpeedDict[senderID] = 2;
                    Debug.Log("PLAYER " + senderID + " is ready");
                    break;
                }

                case MESSAGE_SPEED_ALL_UPDATE:
                {
                    // Reads the dictionary and then the sender id, the order written by
                    // SendSpeedRequest, SendSpeedToAll and the MESSAGE_SPEED_REQUEST handler.
                    int writeOffsetx = 0;
                    writeOffsetx = DataEncoder.DecodeIntIntDict(
                        out clientRequestedSpeedDict, message, writeOffsetx);
                    writeOffsetx = DataEncoder.Decode(
                        out int sender, message, writeOffsetx);

                    TryApplyGameSpeedDict();

                    // emit event only if notification is not from local host user
                    GameEventAggregator.Emit<bool>(
                        "NETWORK_SPEED_REQUESTS_CHANGED",
                        sender != LocalClientID
                    );
                    break;
                }

                case MESSAGE_SPEED_REQUEST:
                {
                    // Host handling of a client's request: the single byte is stored for that
                    // sender, applied locally, and rebroadcast together with the sender's id so
                    // other clients know who changed. The event is emitted with true because the
                    // change came from another player.
                    int gameSpeedIndex = message[0];

                    clientRequestedSpeedDict[senderID] = gameSpeedIndex;

                    var writeBytes = new byte[256];
                    int writeOffset = 0;

                    writeOffset = DataEncoder.EncodeIntIntDict(
                        clientRequestedSpeedDict, writeBytes, writeOffset);
                    writeOffset = DataEncoder.Encode(senderID, writeBytes, writeOffset);

                    // apply to host
                    TryApplyGameSpeedDict();

                    // update all
                    messageTransport.SendMessage(
                        MESSAGE_SPEED_ALL_UPDATE,
                        MessageTransport.MessageTarget.Others,
                        writeBytes,
                        false);

                    // [game speed setting on host received]
                    GameEventAggregator.Emit<bool>(
                        "NETWORK_SPEED_REQUESTS_CHANGED", true);
                    break;
                }

                case MESSAGE_CLIENT_DESYNC_OCCURRED:
                {
                    OnDesyncReceivedFromClient();
                    break;
                }

                case MESSAGE_OTHERS_RESYNC_STARTED:
                {
                    OnClientResyncStarted();
                    break;
                }

                case MESSAGE_RESYNC_READY_TO_DOWNLOAD:
                {
                    OnClientResyncReadyToDownload();
                    break;
                }

                case MESSAGE_CLIENT_RESYNC_READY:
                {
                    // Host marks the reporting player ready; a sender absent from the seeded table
                    // is simply added. Once no false value remains, the resync is completed for
                    // everyone.
                    resyncReadyDict[senderID] = true;

                    if (!resyncReadyDict.Values.Contains(false))
                    {
                        OnAllClientsResyncsReady();
                    }
                    break;
                }

                case MESSAGE_RESYNC_PROCEED:
                {
                    OnResyncProceed();
                    break;
                }

                case MESSAGE_HOST_SAVE_STARTED:
                {
                    isHostSaveActive = true;
                    // The saving window is opened only when no other window is open; the flag is
                    // set either way.
                    if (WindowManager.instance.currentWindowCount == 0)
                    {
                        WindowManager.instance.OpenWindow<HostSavingGameWindow>();
                    }
                    break;
                }

                case MESSAGE_HOST_SAVE_COMPLETE:
                {
                    isHostSaveActive = false;
                    break;
                }

                case MESSAGE_HOST_SCORE_SUBMITTED:
                {
                    hasHostSubmittedScore = true;
                    break;
                }

                case MESSAGE_CLIENT_CUSTOM_VIEW_SET:
                {
                    int writeOffset = 0;

                    // Decodes the layout written by OnCustomViewSet: view id, then position, then
                    // rotation. The view is stored on the sender's Player and is dropped if no
                    // player matches that id.
                    writeOffset = DataEncoder.Decode(out int customViewId, message, writeOffset);
                    writeOffset = DataEncoder.Decode(out Vector3 positionValue, message, writeOffset);
                    writeOffset = DataEncoder.Decode(out Vector3 rotationValue, message, writeOffset);
                    
                    
                    Player player = Game.instance.playerManager.GetPlayerByUId(senderID);

                    if (player != null)
                    {
                        player.jumpLocationCameraViewDict[customViewId] =
                            new CameraView { position = positionValue, rotation = rotationValue };
                    }



                    break;
                }

                default:
                {
                    // Unknown codes are logged and otherwise ignored.
                    Debug.LogFormat("UNCAUGHT MESSAGE RECEIVED: {0} / {1}, {2} ",
                        senderID, code, message);
                    break;
                }
            }
        }


        private void Log(string message)
        {
        }


        /// <summary>
        /// Host scheduler for a command. The highest known ping, with 400 used when none is above
        /// 0, is scaled into a tick offset. Example: ping 120, factor 1.3, game speed 2 gives 60 ×
        /// 0.156 × 2 = 18.72, rounded to 19, so a command issued at tick 1000 is scheduled for
        /// 1019. A redo instead uses the last broadcast target tick plus 10.
        /// </summary>
        private void PrepareClientsForCommand(UserCommand userCommand, bool isRedo = false)
        {
            int highestPing = 0;
            foreach (int ping in playerPingDict.Values)
            {
                if (ping > highestPing)
                {
                    highestPing = ping;
                }
            }

            if (highestPing == 0)
            {
                highestPing = 400;
            }

            const float pingSafetyFactor = 1.3f;
            int tickOffsetForPing =
                Mathf.RoundToInt(
                    60f *
                    (highestPing * pingSafetyFactor / 1000f) *
                    CoreManager.instance.GetGameSpeed()
                );

            int extraSafetyTick = 0;

            int futureTick = Game.instance.gameTick + tickOffsetForPing + extraSafetyTick;

            if (isRedo)
            {
                futureTick = lastTargetTick + 10; // add extra tick cushion
            }

            // Registered with the game before the timestamp is set, then stored as pending under
            // its uid.
            Game.instance.RegisterUserCommand(userCommand);

            userCommand.timestamp = futureTick;

            // Add throws on a duplicate uid; the redo path removes both entries before calling
            // back in here.
            userCommandDict.Add(userCommand.uid, userCommand);
            userCommandConfirmationDict.Add(userCommand.uid, new HashSet<int>());
            // Every connected player except the host must accept before the command is forwarded.
            foreach (int otherPlayerId in connectionManager.ConnectedPlayerIds)
            {
                if (otherPlayerId != connectionManager.LocalClientID)
                {
                    userCommandConfirmationDict[userCommand.uid].Add(otherPlayerId);
                }
            }

            // The host schedules its own copy at the same tick it proposes to the others.
            Game.instance.RegisterFutureMultiplayerUserCommand(userCommand.uid, futureTick); // register for host

            UserCommandNotificationMessage messageData = new UserCommandNotificationMessage
            {
                userCommandUId = userCommand.uid,
                gameTimeMark = futureTick
            };
            // Clients reply through OnClientReceiveUserCommandNotification with an accept or
            // reject confirmation for this uid and tick.
            messageTransport.SendMessage(
                MESSAGE_CLIENT_COMMAND_NOTIFICATION,
                MessageTransport.MessageTarget.Others,
                messageData.Serialize(),
                false);
        }


        /// <summary>
        /// Client side of a cancellation; the host already cancelled its own copy before sending
        /// this.
        /// </summary>
        private void OnClientCancelCommandNotification(UserCommandNotificationMessage msg)
        {
            Log("[" + Time.realtimeSinceStartup + "][" + Game.instance.gameTick +
                "] OnClientCancelCommandNotification");
            Game.instance.CancelMultiplayerUserCommand(msg.userCommandUId);
        }


        private void OnClientReceiveUserCommandNotification(UserCommandNotificationMessage msg)
        {
            Log("[" + Time.realtimeSinceStartup + "][" + Game.instance.gameTick +
                "] OnClientReceiveUserCommandNotification");

            UserCommandConfirmationMessage confirmation = new UserCommandConfirmationMessage
            {
                userCommandUId = msg.userCommandUId
            };

            Log("-------Game.instance.gameTime:" +
                Game.instance.gameTick +
                ", msg.gameTimeMark:" +
                msg.gameTimeMark);

            // Accepted only when the proposed tick is strictly later than this client's tick.
            // Example: a mark of 1019 is rejected if the client is already at 1019, and accepted
            // at 1018.
            bool isInFuture = msg.gameTimeMark > Game.instance.gameTick;

            confirmation.isOk = isInFuture;

            if (isInFuture) // this is an ok command
            {
                Game.instance.RegisterFutureMultiplayerUserCommand(msg.userCommandUId, msg.gameTimeMark);
            }

            messageTransport.SendMessage(
                MESSAGE_HOST_COMMAND_CONFIRMATION,
                MessageTransport.MessageTarget.Host,
                confirmation.Serialize(),
                false);
        }


        /// <summary>
        /// Host collects confirmations. Each accept removes the sender from the pending set; when
        /// the set is empty and the command's tick has not yet passed on the host, the full command
        /// is forwarded to the others and queued locally.
        /// </summary>
        private void OnHostReceiveUserCommandConfirmation(
            UserCommandConfirmationMessage msg, int senderId)
        {
            Log("[" + Time.realtimeSinceStartup + "][" + Game.instance.gameTick +
                "] OnServerMsgRecUserCommandConfirmation[" +
                msg.userCommandUId + "] - msg.isOk:" + msg.isOk + ", conn:" + senderId +
                ", userCommandDict: {0}" + userCommandDict.Count);

            if (msg.isOk)
            {
                userCommandConfirmationDict[msg.userCommandUId].Remove(senderId);
                if (userCommandConfirmationDict[msg.userCommandUId].Count == 0)
                {
                    UserCommand userCommand = userCommandDict[msg.userCommandUId];

                    Log("---userCommand.timestamp:" +
                        userCommand.timestamp +
                        ", Game.instance.gameTick:" +
                        Game.instance.gameTick);


                    // Forwarding happens only while the scheduled tick is still at or after the
                    // host's tick.
                    if (userCommand.timestamp >= Game.instance.gameTick)
                    {
                        userCommandDict.Remove(msg.userCommandUId);

                        // forward the message to the others
                        messageTransport.SendMessage(
                            MESSAGE_CLIENT_USER_COMMAND,
                            MessageTransport.MessageTarget.Others,
                            userCommand.GetSerialisation(),
                            true);

                        Game.instance.QueueMultiplayerUserCommand(userCommand);
                    }
                }
            }
            else
            {
                UserCommand foo;
                Debug.Log("Client unable to handle message by proposed time, retrying. CLient: " + senderId + " local: " + LocalClientID + ", msg:" + (userCommandDict.TryGetValue(msg.userCommandUId, out foo) ? foo.ToString() : "-"));

                // Only the first rejection acts, because it removes the pending entry; later
                // rejections for the same uid only log.
                if (userCommandDict.ContainsKey(msg.userCommandUId))
                {
                    // tell the others to cancel the command
                    UserCommandNotificationMessage messageData = new UserCommandNotificationMessage
                    {
                        userCommandUId = msg.userCommandUId,
                        gameTimeMark = -1
                    };

                    messageTransport.SendMessage(
                        MESSAGE_CLIENT_CANCEL_COMMAND,
                        MessageTransport.MessageTarget.Others,
                        messageData.Serialize(),
                        false);

                    Game.instance.CancelMultiplayerUserCommand(msg.userCommandUId);

                    UserCommand command = userCommandDict[msg.userCommandUId];
                    userCommandDict.Remove(msg.userCommandUId);
                    userCommandConfirmationDict.Remove(msg.userCommandUId);

                    // Rescheduled with isRedo, so the new tick comes from lastTargetTick plus 10
                    // rather than from ping, and a fresh round of confirmations begins.
                    PrepareClientsForCommand(command, true);
                }
                else
                {
                    Debug.Log("Already cancelled command: " + msg.userCommandUId);
                }
            }
        }


        private void OnClientReceiveUserCommand(UserCommand msg)
        {
            Log("[" + Time.realtimeSinceStartup + "][" + Game.instance.gameTick +
                "] OnClientReceiveUserCommand");
            // Forwarded commands go straight into the game's queue; the tick agreed earlier was
            // already registered when the notification was accepted.
            Game.instance.QueueMultiplayerUserCommand(msg);
        }


        // look to see if all users have the same requested game speed
        // if so, apply it
        private void TryApplyGameSpeedDict()
        {
            // Does nothing while no game is active. Otherwise it applies the shared value only
            // when all requests agree. Example: {1:2, 2:2} applies index 2, while {1:2, 2:3}
            // leaves the current speed unchanged.
            if (!isGameActive)
            {
                return;
            }

            bool isAllSameSpeed = true;
            int speedIndex = -1;

            foreach (KeyValuePair<int, int> pair in clientRequestedSpeedDict)
            {
                if (speedIndex == -1)
                {
                    speedIndex = pair.Value;
                }
                else if (speedIndex != pair.Value)
                {
                    isAllSameSpeed = false;
                    break;
                }
            }


            if (isAllSameSpeed)
            {
                CoreManager.instance.SetGameSpeed(speedIndex, true);
            }
        }


        private void OnPlayerProfileChange(int actorNumber, IDictionary<string, string> changes)
        {
            // Re-raised unchanged for UI listeners.
            onPlayerProfileChange.Invoke(actorNumber, changes);
        }


        private void OnRoomChange(IDictionary<string, string> changes)
        {
            // Re-raised unchanged for UI listeners.
            onRoomChange.Invoke(changes);
        }


        /// <summary>
        /// On a successful join, the room's "BV" property is compared with the last supported
        /// multiplayer bundle version, and a mismatch turns the join into a failure with a
        /// localised message showing the room's "V" and the local version. If "BV" is missing or
        /// not an integer, no check is made. Success publishes this player's unique id; failure
        /// disconnects. Listeners are told the outcome in both cases.
        /// </summary>
        private void OnJoinGame(bool success, string message)
        {
            Debug.LogFormat("OnJoinGame - success: {0}, message: {1}", success, message);

            if (success)
            {
                IDictionary<string, string> roomProperties = connectionManager.GetRoomProperties();
                Debug.LogFormat("OnJoinGame - roomProperties.Count: {0}", roomProperties.Count);
                foreach (var kvp in roomProperties)
                {
                    Debug.LogFormat("OnJoinGame - roomProperties[{0}]: {1}", kvp.Key, kvp.Value);
                }

                if (roomProperties.TryGetValue("BV", out string buildMajorVersion)
                    && int.TryParse(buildMajorVersion, out int buildVersion)
                    && ResourceSingleton<ProjectRomeSettings>.Instance.lastSupportedMultiplayerBundleVersion != buildVersion)
                {
                    roomProperties.TryGetValue("V", out string roomBuildFull);
                    message = ReusableData.FormatString(
                        LocalizationManager.GetTranslation("MultiplayerIncompatibleVersion"),
                        roomBuildFull,
                        ResourceSingleton<ProjectRomeSettings>.Instance.version);
                    success = false;
                }
            }

            if (success)
            {
                // send player unique id to host in order for score system to be aware of id in createGame
                connectionManager.SetPlayerProperty(
                    "PlayerUID",
                    ProjectRomeUser.me.GetUniqueId());
            }
            else
            {
                Disconnect();
            }

            Debug.LogFormat("GNM.onJoinGame.Invoke");
            onJoinGame.Invoke(success, message);
        }


        /// <summary>
        /// Ignored once the game is complete. A disconnection during a live game pauses play,
        /// reopens the room, deactivates the game, frees the player's slot in the settings and
        /// publishes them; the host then gets the resync window in disconnection mode, while
        /// clients get an alert that returns to the main menu. Listeners are notified unless the
        /// early return applies.
        /// </summary>
        private void OnPlayerChange(int actorNumber, PlayerConnectionChange change)
        {
            // don't attempt play dialog behaviour in between multiplayer scenarios,
            // which would cause a crash if victory/defeat menu is already visible
            // (more than one Defeat menu at once)
            if (Game.instance != null && Game.instance.playerManager.isGameComplete)
            {
                return;
            }

            if (change == PlayerConnectionChange.Disconnected)
            {
                error = "Player " + actorNumber + " disconnected\n";



                if (Game.instance != null && !Game.instance.playerManager.isGameComplete)
                {
                    CoreManager.instance.SetGameSpeed(0, true);
                    connectionManager.OpenRoom();

                    isGameActive = false;
                    playerSetupCompleteDict.Remove(actorNumber);

                    // Team specs take precedence; the flat player list is only searched when there
                    // are no teams. A value of -1 marks the slot as vacant.
                    if(Game.instance.multiplayerGameSettings.teamSpecs.Count > 0)
                    {
                        foreach (MultiplayerTeamSpec teamSpec in Game.instance.multiplayerGameSettings.teamSpecs)
                        {
                            foreach (MultiplayerPlayerSpec playerSpec in teamSpec.playerSpecs)
                            {
                                if (playerSpec.actorNumber == actorNumber)
                                {
                                    playerSpec.actorNumber = -1;
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (MultiplayerPlayerSpec playerSpec in Game.instance.multiplayerGameSettings.playerSpecs)
                        {
                            if(playerSpec.actorNumber == actorNumber)
                            {
                                playerSpec.actorNumber = -1;
                            }
                        }
                    }

                    //Push the updated settings to the room so that clients
                    //can see which slot has been vacated
                    SetRoomProperty(
                        "Settings",
                        Game.instance.multiplayerGameSettings.GetSerialisationStr());

                    // send resync
                    if (IsHost())
                    {
                        WindowManager.instance.OpenWindow<MultiplayerHostResyncWindow>(
                            new MultiplayerHostResyncWindowParams
                            {
                                mode = MultiplayerHostResyncWindow.Mode.PlayerDisconnection,
                                multiplayerGameSettings = Game.instance.multiplayerGameSettings
                            });
                    }
                    else
                    {
                        WindowManager.instance.OpenWindow<AlertWindow>(
                            new AlertWindowParams
                            {
                                message = LocalizationManager.GetTranslation(
                                    "MPClientLostConnection"),
                                okAction = delegate ()
                                {
                                    CoreManager.instance.QuitGame(
                                        UnloadingGameWindow.Mode.ReturnToMainMenu);
                                }
                            });
                    }
                }
            }

            onPlayerConnectionChange.Invoke(actorNumber, change);
        }
        #region Bug reporting


        /// <summary>
        /// Entry point for a timing desync: the host starts the resync directly, while a client
        /// files a desync report without sync data and then notifies the host.
        /// </summary>
        public void RegisterTimingDesync()
        {
            Debug.LogFormat("RegisterTimingDesync - IsHost(): {0}", IsHost());
            if (IsHost())
            {
                OnDesyncReceivedFromClient();
            }
            else
            {
                RegisterClientDesync(null, null);
            }
        }


        /// <summary>
        /// Does nothing if a resync is already running. Otherwise it saves the current speed and
        /// camera pose for OnResyncProceed, pauses the game, and runs the report and notification
        /// as a coroutine on CoreManager.
        /// </summary>
        public void RegisterClientDesync(SyncCheckData clientSyncCheckData, SyncCheckData hostSyncCheckData)
        {
            Debug.LogFormat("RegisterClientDesync");

            if (isResyncInProgress)
            {
                return;
            }

            isResyncInProgress = true;
            isResyncComplete = false;
            preResyncGameSpeedIndex = CoreManager.instance.GetGameSpeedIndex();
            preResyncCamPosition = CameraManager.instance.cam.transform.position;
            preResyncCamRotation = CameraManager.instance.cam.transform.rotation;
            CoreManager.instance.SetGameSpeed(0, true);

            CoreManager.instance.StartCoroutine(OnRegisterClientDesyncCo(clientSyncCheckData, hostSyncCheckData));
        }


        /// <summary>
        /// The host is only notified after the bug-report coroutine finishes, so
        /// MESSAGE_CLIENT_DESYNC_OCCURRED follows the report.
        /// </summary>
        private IEnumerator OnRegisterClientDesyncCo(
            SyncCheckData clientSyncCheckData, 
            SyncCheckData hostSyncCheckData)
        {
            yield return StartCoroutine(
                BugReportManager.RegisterDesyncBugCo(false, clientSyncCheckData, hostSyncCheckData));

            messageTransport.SendMessage(
                MESSAGE_CLIENT_DESYNC_OCCURRED,
                MessageTransport.MessageTarget.Host,
                new byte[1],
                false);
        }


        /// <summary>
        /// Host start of a resync, guarded against re-entry. The flags are set before the host
        /// check, so a client reaching this also pauses. The ready table is seeded false for every
        /// room id, the host included; the host marks itself ready when its own reload finishes in
        /// OnResyncGameLoaded.
        /// </summary>
        private void OnDesyncReceivedFromClient()
        {
            Debug.LogFormat("OnDesyncReceivedFromClient");

            if (isResyncInProgress)
            {
                return;
            }

            isResyncInProgress = true;
            isResyncComplete = false;
            isGameActive = false;
            preResyncGameSpeedIndex = CoreManager.instance.GetGameSpeedIndex();
            CoreManager.instance.SetGameSpeed(0, true);

            if (!IsHost())
            {
                Debug.LogError("SHOULDN'T BE CALLED!");
                return;
            }


            // set up ready dictionary
            resyncReadyDict.Clear();
            List<int> playerIds = new List<int>();
            connectionManager.GetPlayerRoomIds(ref playerIds);
            foreach (int id in playerIds)
            {
                resyncReadyDict[id] = false;
            }

            // notify clients
            messageTransport.SendMessage(
                MESSAGE_OTHERS_RESYNC_STARTED,
                MessageTransport.MessageTarget.Others,
                new byte[1],
                false);

            WindowManager.instance.OpenWindow<MultiplayerHostResyncWindow>(
                new MultiplayerHostResyncWindowParams
                {
                    isLiveGame = true,
                    multiplayerGameSettings = Game.instance.multiplayerGameSettings,
                });
        }

        /// <summary>
        /// Called once the host has uploaded its game; clients then set shouldClientDownloadGame.
        /// </summary>
        public void OnHostResyncUploadComplete()
        {
            messageTransport.SendMessage(
                MESSAGE_RESYNC_READY_TO_DOWNLOAD,
                MessageTransport.MessageTarget.Others,
                new byte[1],
                false);
        }


        /// <summary>
        /// Client pause for a resync started by another player. It does not record the speed or
        /// camera itself, so preResyncGameSpeedIndex keeps whatever was stored earlier (0
        /// initially).
        /// </summary>
        private void OnClientResyncStarted()
        {
            isResyncInProgress = true;
            CoreManager.instance.SetGameSpeed(0, true);

            WindowManager.instance.OpenWindow<MultiplayerClientResyncWindow>(
                new MultiplayerClientResyncWindowParams
                {
                    multiplayerGameSettings = Game.instance.multiplayerGameSettings,
                });
        }


        private void OnClientResyncReadyToDownload()
        {
            // Cleared again by ClientResyncDownloadStarted or when the resync completes.
            shouldClientDownloadGame = true;
        }


        /// <summary>
        /// Called by MultiplayerClientResyncWindow
        /// </summary>
        public void ClientResyncDownloadStarted()
        {
            shouldClientDownloadGame = false;
        }


        /// <summary>
        /// Host completion: it clears the resync flags, restores its saved speed and tells the
        /// others to proceed.
        /// </summary>
        private void OnAllClientsResyncsReady()
        {
            Debug.LogFormat("OnAllClientsResyncsReady - preResyncGameSpeedIndex: {0}", preResyncGameSpeedIndex);
            isResyncComplete = true;
            isResyncInProgress = false;
            shouldClientDownloadGame = false;
            CoreManager.instance.SetGameSpeed(preResyncGameSpeedIndex, true);

            messageTransport.SendMessage(
                MESSAGE_RESYNC_PROCEED,
                MessageTransport.MessageTarget.Others,
                new byte[1],
                false);
        }


        /// <summary>
        /// Client completion: it clears the flags and restores the camera pose and speed saved by
        /// RegisterClientDesync.
        /// </summary>
        private void OnResyncProceed()
        {
            Debug.LogFormat("OnResyncProceed - preResyncGameSpeedIndex: {0}", preResyncGameSpeedIndex);
            isResyncComplete = true;
            isResyncInProgress = false;
            shouldClientDownloadGame = false;

            CameraManager.instance.SetCamPosition(
                preResyncCamPosition, preResyncCamRotation);

            // resume game 
            CoreManager.instance.SetGameSpeed(preResyncGameSpeedIndex, true);
        }


        /// <summary>
        /// Reached from OnStartGame after a resync reload. The host marks itself and may complete
        /// the resync if it loaded last; a client reports readiness to the host.
        /// </summary>
        private void OnResyncGameLoaded()
        {
            if (IsHost())
            {
                resyncReadyDict[LocalClientID] = true;

                if (!resyncReadyDict.Values.Contains(false))
                {
                    OnAllClientsResyncsReady();
                }
            }
            else
            {
                messageTransport.SendMessage(
                    MESSAGE_CLIENT_RESYNC_READY,
                    MessageTransport.MessageTarget.Host,
                    new byte[1],
                    false);
            }
        }


        /// <summary>
        /// Only a client in an active game sends its stored custom view to the host, and only when
        /// a view exists for that id. The 64-byte work buffer is trimmed to the encoded length
        /// before sending.
        /// </summary>
        private void OnCustomViewSet(int customViewId)
        {
            if (!isGameActive)
            {
                return;
            }

            if (IsHost())
            {
                return;
            }

            if (!Player.me.jumpLocationCameraViewDict.TryGetValue(
                customViewId, out CameraView cameraView))
            {
                return;
            }

            byte[] writeBytes = new byte[64];
            int writeOffset = 0;

            writeOffset = DataEncoder.Encode(customViewId, writeBytes, writeOffset);
            writeOffset = DataEncoder.Encode(cameraView.position, writeBytes, writeOffset);
            writeOffset = DataEncoder.Encode(cameraView.rotation, writeBytes, writeOffset);

            byte[] message = new byte[writeOffset];
            Buffer.BlockCopy(writeBytes, 0, message, 0, writeOffset);

            messageTransport.SendMessage(
                MESSAGE_CLIENT_CUSTOM_VIEW_SET,
                MessageTransport.MessageTarget.Host,
                message,
                false);
        }
        #endregion
        #region Debug
        /// <summary>
        /// Used by UI code to show sync status
        /// </summary>
        /// <param name="mostBehind"></param>
        /// <param name="mostAhead"></param>
        public void GetClientTickDiffs(out int mostBehind, out int mostAhead)
        {
            // Fills the extremes of the stored host-minus-client tick differences; the largest
            // value goes to mostAhead. Example: diffs 3 and -2 give mostBehind -2 and mostAhead 3.
            // With no data the outputs stay at Int32.MaxValue and Int32.MinValue.
            mostAhead = Int32.MinValue;
            mostBehind = Int32.MaxValue;

            foreach (KeyValuePair<int, int> pair in clientLastTickDiffDict)
            {
                if (pair.Value > mostAhead)
                {
                    mostAhead = pair.Value;
                }
                if (pair.Value < mostBehind)
                {
                    mostBehind = pair.Value;
                }
            }
        }
        #endregion

        #region Server Management

        /// <summary>
        /// Initialises the network layer and connects to the master server.
        /// </summary>
        public void InitialiseNetwork(string presetRegion = "")
        {
            // A non-empty preset region disconnects first so that the region can change;
            // initialisation then runs only if the manager reports it is not initialised. On
            // failure, the disconnect cause becomes the error text.
            if (!string.IsNullOrEmpty(presetRegion))
            {
                connectionManager.Disconnect();
            }

            if (!connectionManager.IsInitialised)
            {
                connectionManager.Initialise(presetRegion, b =>
                {
                    if (!b)
                    {
                        error = ((PhotonConnectionManager)connectionManager).DisconnectCause.ToString();
                    }
                });
            }
        }


        /// <summary>
        /// Host a game with up to the passed number of players.
        /// </summary>
        /// <param name="name">Name of the game.</param>
        /// <param name="minPlayers">Minimum number of players.</param>
        /// <param name="maxPlayers">Maximum number of players.</param>
        /// <param name="isPrivateGame">Whether the game should be joinable by random lobby members.</param>
        /// <param name="lobbyPropertyDict">Properties whose keys are exposed in the lobby.</param>
        /// <returns>True or false.</returns>
        public bool HostGame(string name, int minPlayers, int maxPlayers, bool isPrivateGame, Dictionary<string,string> lobbyPropertyDict)
        {
            Debug.Log("HOST GAME, PRIVATE: " + isPrivateGame);

            // Only the keys are passed on, to be exposed in the lobby; the values are not used by
            // this method.
            string[] keys = new string[lobbyPropertyDict.Count];

            int index = 0;
            foreach (var pair in lobbyPropertyDict)
            {
                keys[index] = pair.Key;
                ++index;
            }


            // The return value reports whether the host request was issued; the actual outcome
            // arrives in the callback, which either records an error or re-subscribes
            // OnMessageReceived on the current transport.
            return connectionManager.HostGame(
                name,
                isPrivateGame,
                minPlayers,
                maxPlayers,
                b =>
                {
                    if (!b)
                    {
                        error = "Unable to host game\n";
                    }
                    else
                    {
                        // hack - do this in case message transport changed after initial set up
                        if (messageTransport != null)
                        {
                            // RemoveAllListeners also drops any other subscribers on the previous
                            // transport, and subscribing afterwards prevents OnMessageReceived
                            // from being attached twice.
                            messageTransport.onMessageReceived.RemoveAllListeners();
                        }

                        messageTransport = connectionManager.GetMessageTransport();
                        messageTransport.onMessageReceived.AddListener(OnMessageReceived);
                    }
                },
                keys);
        }


        /// <summary>
        /// Join a game with the specified name.
        /// </summary>
        /// <param name="name">Name of the game.</param>
        public void JoinGame(string name)
        {
            Debug.LogFormat("JoinGame: {0}", name);
            // Same callback pattern as HostGame: failure sets the error, success rebinds the
            // message handler to the current transport.
            connectionManager.JoinGame(name, b =>
            {
                if (!b)
                {
                    error = "Unable to join game\n";
                }
                else
                {
                    // hack - do this in case message transport changed after initial set up
                    if (messageTransport != null)
                    {
                        messageTransport.onMessageReceived.RemoveAllListeners();
                    }

                    messageTransport = connectionManager.GetMessageTransport();
                    messageTransport.onMessageReceived.AddListener(OnMessageReceived);
                }
            });
        }


        /// <summary>
        /// Finds another player in the room that has published a unique id.
        /// </summary>
        /// <param name="playerId">The other player's unique id.</param>
        /// <param name="playerName">The other player's name.</param>
        public bool TryGetOtherPlayer(out string playerId, out string playerName)
        {
            // The outputs default to empty strings. The method returns the first other player that
            // has published "PlayerUID", the property OnJoinGame sets, and false if none has.
            playerId = "";
            playerName = "";
            List<RoomPlayer> allPlayers = new List<RoomPlayer>();
            GetPlayers(ref allPlayers);
            foreach (RoomPlayer player in allPlayers)
            {
                if (player.actorNumber != LocalClientID)
                {
                    if (GetPlayerProperties(player.actorNumber).TryGetValue("PlayerUID", out object uniqueId))
                    {
                        playerId = (string)uniqueId;
                        playerName = player.name;
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Disconnects from current game or lobby.
        /// </summary>
        public void Disconnect()
        {
            Debug.LogFormat("Disconnect()");


            // Clears pending command bookkeeping along with the connection; speed, setup and
            // timing tables are left as they are.
            connectionManager.Disconnect();
            userCommandDict.Clear();
            userCommandConfirmationDict.Clear();
        }


        /// <summary>
        /// Returns the properties of the current room.
        /// </summary>
        /// <returns>Dictionary of room properties.</returns>
        public IDictionary<string, string> GetRoomProperties()
        {
            return connectionManager.GetRoomProperties();
        }


        /// <summary>
        /// Sets a string property for a given key.
        /// </summary>
        /// <param name="key">Key to the property.</param>
        /// <param name="value">Property value.</param>
        public void SetRoomProperty(string key, string value)
        {
            Debug.LogFormat("SetRoomProperty - {0}:{1}", key, value);
            connectionManager.SetRoomProperty(key, value);
        }


        /// <summary>
        /// Returns the properties of the player with the given room id.
        /// </summary>
        /// <param name="playerIndex">Player's room id.</param>
        /// <returns>Dictionary of properties, empty if none.</returns>
        public IDictionary<string, object> GetPlayerProperties(int playerIndex)
        {
            return connectionManager.GetPlayerProperties(playerIndex);
        }


        /// <summary>
        /// Sets a string property for a given key for the local client.
        /// </summary>
        /// <param name="key">Key to the property.</param>
        /// <param name="value">Property value.</param>
        public void SetPlayerProperty(string key, object value)
        {
            Debug.LogFormat("SetPlayerProperty - {0}:{1}", key, value);
            connectionManager.SetPlayerProperty(key, value);
        }


        /// <summary>
        /// Returns the player's last measured ping.
        /// </summary>
        /// <param name="playerId"></param>
        /// <returns>Ping, in ms.</returns>
        public int GetPingForPlayer(int playerId)
        {
            // Returns -1 for a player with no recorded ping.
            if (playerPingDict.TryGetValue(playerId, out int ping))
            {
                return ping;
            }

            return -1;
        }


        /// <summary>
        /// Returns the player's last reported FPS.
        /// </summary>
        /// <param name="playerId"></param>
        /// <returns>FPS.</returns>
        public int GetFPSForPlayer(int playerId)
        {
            // Returns -1 for a player with no recorded FPS.
            if (playerFPSDict.TryGetValue(playerId, out int fps))
            {
                return fps;
            }

            return -1;
        }
        #endregion
    }
}
