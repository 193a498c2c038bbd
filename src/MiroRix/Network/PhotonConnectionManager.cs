/*
 * Drives a Photon PUN session through connecting, lobby and room, and reports progress through
 * one-shot callbacks and UnityEvent listeners. Initialise starts the connection,
 * OnConnectedToMaster sets the nickname and joins the lobby, and OnJoinedLobby completes
 * initialisation. HostGame and JoinGame are accepted only in the lobby state, and Photon's create,
 * join, failure and disconnect callbacks resolve whichever request is pending. Player and room
 * events refresh a cached player snapshot and a room list, which the query methods read instead of
 * Photon. Room and player properties are kept in local Hashtables and sent whole on each change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

namespace MiroRix.Network
{
    /// <summary>
    /// Carries an actor number and whether that player joined or left; raised from
    /// OnPlayerEnteredRoom and OnPlayerLeftRoom.
    /// </summary>
    public class PlayerConnectionStatusEvent : UnityEvent<int, PlayerConnectionChange>
    {
    }

    /// <summary>
    /// Carries an actor number and only the player properties that changed, with string keys.
    /// </summary>
    public class PlayerProfileEvent : UnityEvent<int, IDictionary<string, string>>
    {
    }

    /// <summary>
    /// Carries only the room properties that changed, not the full set.
    /// </summary>
    public class RoomChangeEvent : UnityEvent<IDictionary<string, string>>
    {
    }

    /// <summary>
    /// Raised with true and an empty message on a successful join, or false and "code: message" on
    /// failure, or false and the disconnect cause when the connection drops during the join.
    /// </summary>
    public class JoinGameEvent : UnityEvent<bool, string>
    {
    }

    // Exception for any errors with the network
    public class NetworkException : Exception
    {
        public NetworkException(string reason) : base(reason)
        {
        }
    }

    public class PhotonConnectionManager : MonoBehaviourPunCallbacks, IConnectionManager
    {
        /// <summary>
        /// Holds the cause of the most recent drop; only OnDisconnected writes it, and Initialise
        /// does not reset it.
        /// </summary>
        public DisconnectCause DisconnectCause { get; private set; }
        public string networkGameVersion = "1.5.17.0";

        /// <summary>
        /// Connecting and CreatingRoom mark a pending join or create; the failure handlers return
        /// to Lobby, while Disconnect and OnDisconnected move to Disconnected.
        /// </summary>
        private enum NetworkState
        {
            None,
            ConnectToLobby,
            Lobby,
            Connecting,
            CreatingRoom,
            Connected,
            Disconnected,
            Error
        }

        /// <summary>
        /// Host is set by HostGame and Client by JoinGame before Photon answers; Initialise and
        /// OnDisconnected reset it to None.
        /// </summary>
        private enum ClientState
        {
            None,
            Client,
            Host,
        }

        /// <summary>
        /// Replaced on every Initialise and null until the first one, which is what
        /// GetMessageTransport returns before then.
        /// </summary>
        private MessageTransport messageTransport;

        private NetworkState networkState;

        private ClientState clientState;

        private PlayerConnectionStatusEvent playerChangeListener = new PlayerConnectionStatusEvent();

        private PlayerProfileEvent profileChangeListener = new PlayerProfileEvent();

        private RoomChangeEvent roomChangeListener = new RoomChangeEvent();

        private JoinGameEvent joinGameListener = new JoinGameEvent();

        /// <summary>
        /// The handlers that resolve a pending request set its callback to null afterwards, so a
        /// later disconnect does not report an answered request again.
        /// </summary>
        private System.Action<bool> initialiseCallback;
        private System.Action<bool> hostGameCallback;
        private System.Action<bool> joinGameCallback;

        // Stored so we can block game starting if there are too few players
        private int hostMinPlayers;

        // Stored so we can block more players joining if we hit max
        private int hostMaxPlayers;

        /// <summary>
        /// Accumulates every player property set through this class; each change sends the whole
        /// table, not only the changed key.
        /// </summary>
        private Hashtable playerProperties = new Hashtable();
        /// <summary>
        /// Mirror of the room's properties: replaced by the room's table on create or join, updated
        /// key by key in OnRoomPropertiesUpdate and extended by SetRoomProperty.
        /// </summary>
        private Hashtable roomProperties = new Hashtable();

        /// <summary>
        /// False from joining the lobby until the first room list update, so callers can tell an
        /// empty list from one that has not arrived yet.
        /// </summary>
        private bool hasReceivedPublicGames = false;
        /// <summary>
        /// Keyed by room name and keeps full and closed rooms too, whereas publicGames holds only
        /// names of open rooms with space left.
        /// </summary>
        private Dictionary<string, RoomInfo> cachedRoomList = new Dictionary<string, RoomInfo>();
        private List<string> publicGames = new List<string>();

        /// <summary>
        /// Snapshot of PhotonNetwork.PlayerList, replaced by CachePlayerIds on room create or join
        /// and when a player enters or leaves; the count, name and property lookups read it.
        /// </summary>
        private Photon.Realtime.Player[] playerListCache = new Photon.Realtime.Player[0];

        /// <summary>
        /// Scratch list shared by GetPlayerNames, GetPlayerRoomIds and GetPlayers, each of which
        /// clears, refills and sorts it.
        /// </summary>
        private List<Photon.Realtime.Player> orderedPlayerListCache = new List<Photon.Realtime.Player>();

        /// <summary>
        /// Actor numbers in the same unsorted order as playerListCache; ConnectedPlayerIds hands
        /// out this array itself, so a caller's writes change the cache.
        /// </summary>
        private int[] playerIdCache = new int[0];
        
        public void RegisterPlayerConnectionChangeListener(UnityAction<int, PlayerConnectionChange> callback)
        {
            playerChangeListener.AddListener(callback);
        }

        public void UnregisterPlayerConnectionChangeListener(UnityAction<int, PlayerConnectionChange> callback)
        {
            playerChangeListener.RemoveListener(callback);
        }

        public void RegisterPlayerPropertyChangeListener(UnityAction<int, IDictionary<string, string>> callback)
        {
            profileChangeListener.AddListener(callback);
        }

        public void UnregisterPlayerPropertyChangeListener(UnityAction<int, IDictionary<string, string>> callback)
        {
            profileChangeListener.RemoveListener(callback);
        }

        public void RegisterRoomChangeListener(UnityAction<IDictionary<string, string>> callback)
        {
            roomChangeListener.AddListener(callback);
        }

        public void UnregisterRoomChangeListener(UnityAction<IDictionary<string, string>> callback)
        {
            roomChangeListener.RemoveListener(callback);
        }

        public void RegisterJoinGameListener(UnityAction<bool, string> callback)
        {
            joinGameListener.AddListener(callback);
        }

        public void UnregisterJoinGameListener(UnityAction<bool, string> callback)
        {
            joinGameListener.RemoveListener(callback);
        }

        public bool IsBusy
        {
            get
            {
                // True while a create or join request waits for Photon's answer.
                return networkState == NetworkState.Connecting ||
                       networkState == NetworkState.CreatingRoom;
            }
        }

        public bool IsInitialised
        {
            // True from the moment Initialise runs, before the lobby is reached, until a
            // disconnect.
            get { return networkState != NetworkState.None && networkState != NetworkState.Disconnected; }
        }

        public bool IsInLobby
        {
            get { return networkState == NetworkState.Lobby; }
        }

        public bool IsConnected
        {
            get { return networkState == NetworkState.Connected; }
        }
        
        public string CurrentRegion
        {
            get { return PhotonNetwork.CloudRegion; }
        }

        public bool IsHost
        {
            get { return clientState == ClientState.Host; }
        }

        public int ConnectedPlayerCount
        {
            get { return playerListCache.Length; }
        }

        public int[] ConnectedPlayerIds
        {
            get { return playerIdCache; }
        }

        public bool CanStart
        {
            // For example, with hostMinPlayers 2 and only the host in the snapshot, the count 1 is
            // below 2 and this is false.
            get { return IsHost && IsConnected && ConnectedPlayerCount >= hostMinPlayers; }
        }

        public int LocalClientID
        {
            get { return PhotonNetwork.LocalPlayer.ActorNumber; }
        }

        public string LocalNickName
        {
            get { return PhotonNetwork.LocalPlayer.NickName; }
        }

        /// <summary>
        /// Init the network state - this kicks us off then things run async and the listeners are used
        /// to know our state and connected players
        /// - connect to Photon
        /// - join the lobby automatically
        /// - create callback to tell us when that's done
        /// </summary>
        public void Initialise(string presetRegion, Action<bool> callback)
        {
            Debug.LogFormat("Initialise() - presetRegion: {0}", presetRegion);
            // A second call without a disconnect in between throws, since the state is then
            // ConnectToLobby or later.
            if (networkState != NetworkState.None && networkState != NetworkState.Disconnected)
                throw new NetworkException("Already initialised");

            // The new transport registers itself with Photon, so events reach it from here on.
            messageTransport = new PhotonMessageTransport(this);

            clientState = ClientState.None;
            // Only OnJoinedLobby or OnDisconnected moves on from this state, answering
            // initialiseCallback with true or false.
            networkState = NetworkState.ConnectToLobby;
            initialiseCallback = callback;

            // Uses prefs or let's Photon pick the server
            PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = string.IsNullOrEmpty(presetRegion) ? "" : presetRegion;

            // kick off connection process
            PhotonNetwork.ConnectUsingSettings();
        }

        /// <summary>
        /// Start a host game, this must be done once connected to Photon master
        /// </summary>
        public bool HostGame(string gameName, bool isPrivate, int minPlayers, int maxPlayers, Action<bool> callback, string[] lobbyProperties)
        {
            // Hosting is refused while the connection is still in progress or a room already
            // exists.
            if (networkState != NetworkState.Lobby)
                throw new NetworkException("Cannot host, not in lobby state: " + networkState);

            // State is set before the request so IsBusy reads true while it is pending;
            // OnCreateRoomFailed returns networkState to Lobby.
            clientState = ClientState.Host;
            networkState = NetworkState.CreatingRoom;
            hostGameCallback = callback;
            // hostMinPlayers is what CanStart compares the player count against.
            hostMinPlayers = minPlayers;
            hostMaxPlayers = maxPlayers;
            
            // MaxPlayers is a byte, so values over 255 wrap, e.g. 260 becomes 4. IsVisible false
            // keeps the room out of lobby listings, and lobbyProperties names the room properties
            // copied into lobby RoomInfo, which GetPublicRoomProperty reads.
            var roomOptions = new RoomOptions
            {
                IsVisible = !isPrivate,
                MaxPlayers = (byte)maxPlayers,
                CustomRoomPropertiesForLobby = lobbyProperties
            };

            // A true return means the request was sent, not that the room exists; the result
            // arrives through OnCreatedRoom, OnCreateRoomFailed or OnDisconnected.
            return PhotonNetwork.CreateRoom(gameName, roomOptions);
        }

        /// <summary>
        /// Join a game that exists, this must be done once connected to Photon master
        /// </summary>
        public void JoinGame(string gameName, Action<bool> callback)
        {
            if (networkState != NetworkState.Lobby)
            {
                // Outside the lobby, a callback still pending from an earlier join is answered
                // false before the throw; the new callback is neither stored nor called.
                if (joinGameCallback != null)
                    joinGameCallback(false);
                throw new NetworkException("Cannot Join game, not in lobby state: " + networkState);
            }

            clientState = ClientState.Client;
            // Resolved by OnJoinedRoom, OnJoinRoomFailed or OnDisconnected.
            networkState = NetworkState.Connecting;
            joinGameCallback = callback;

            PhotonNetwork.JoinRoom(gameName);
        }

        /// <summary>
        /// Disconnect, this must be done to transition state if you want to transition to another one
        /// i.e. you're hosting and want to host a different game or join one
        /// </summary>
        public void Disconnect()
        {
            // State changes at once so Initialise may be called again before OnDisconnected
            // arrives; that handler still answers any pending callbacks with false.
            networkState = NetworkState.Disconnected;
            PhotonNetwork.Disconnect();
        }

        public MessageTransport GetMessageTransport()
        {
            return messageTransport;
        }

        public void SetRoomProperty(string name, string value)
        {
            // The whole accumulated table is sent; CurrentRoom is dereferenced, so this needs a
            // room.
            roomProperties[name] = value;
            PhotonNetwork.CurrentRoom.SetCustomProperties(roomProperties);
        }

        public void SetPlayerProperty(string name, object value)
        {
            // Earlier keys are resent along with the changed one.
            playerProperties[name] = value;
            PhotonNetwork.SetPlayerCustomProperties(playerProperties);
        }

        public void SetPlayerProperties(IDictionary<string, object> properties)
        {
            // An empty dictionary goes through ClearPlayerProperties; otherwise the local table is
            // replaced by the given entries and sent.
            if (properties.Count == 0)
            {
                ClearPlayerProperties();
                return;
            }

            playerProperties.Clear();
            foreach (var entry in properties)
            {
                playerProperties[entry.Key] = entry.Value;
            }

            PhotonNetwork.SetPlayerCustomProperties(playerProperties);
        }

        public void ClearPlayerProperties()
        {
            playerProperties.Clear();
            PhotonNetwork.SetPlayerCustomProperties(null);
        }

        public IDictionary<string, object> GetPlayerProperties(int actorNumber)
        {
            // Linear search of the snapshot; an actor not in it gives null, and only string keys
            // are copied.
            for (int i = 0; i < playerListCache.Length; i++)
            {
                if (playerListCache[i].ActorNumber == actorNumber)
                {
                    Hashtable props = playerListCache[i].CustomProperties;
                    var result = new Dictionary<string, object>();

                    foreach (System.Collections.DictionaryEntry entry in props)
                    {
                        if (entry.Key is string)
                            result[(string) entry.Key] = entry.Value;
                    }

                    return result;
                }
            }

            return null;
        }

        public IDictionary<string, string> GetRoomProperties()
        {
            // Reads the local mirror rather than the server; values that are not strings come out
            // as null.
            Hashtable props = roomProperties;
            var result = new Dictionary<string, string>();

            foreach (System.Collections.DictionaryEntry entry in props)
            {
                if (entry.Key is string)
                    result[(string) entry.Key] = entry.Value as string;
            }

            return result;
        }

        /// <summary>
        /// Looks up the cached names of connected players and returns the first match, if any
        /// </summary>
        public string GetPlayerName(int actorNumber)
        {
            Debug.LogFormat("playerListCache: {0}", playerListCache.Length);
            for (int i = 0; i < playerListCache.Length; i++)
            {
                Debug.LogFormat("---playerListCache[{0}].ActorNumber: {1}, Name: {2}", i, playerListCache[i].ActorNumber, playerListCache[i].NickName);
                if (playerListCache[i].ActorNumber == actorNumber)
                {
                    return playerListCache[i].NickName;
                }
            }
            // The fallback carries the number, e.g. actor 7 gives "Unknown Player 7".
            Debug.Log("Tried to find player: " + actorNumber + " but cache did not have it, current size: " +
                      playerListCache.Length);
            return "Unknown Player " + actorNumber;
        }

        public void GetPlayerNames(ref List<string> playerNames)
        {
            playerNames.Clear();

            // Sorting by actor number gives the order shared with GetPlayerRoomIds and GetPlayers,
            // so index i in each result is the same player; actors 4, 1, 2 come out as 1, 2, 4.
            orderedPlayerListCache.Clear();
            for (int i=0;i < playerListCache.Length;i++)
                orderedPlayerListCache.Add(playerListCache[i]);
            orderedPlayerListCache.Sort((player1, player2) => player1.ActorNumber.CompareTo(player2.ActorNumber));

            foreach (Photon.Realtime.Player entry in orderedPlayerListCache)
            {
                playerNames.Add(entry.NickName);
            }
        }

        /// <summary>
        /// Returns the roomIds for the current players (in a sorted order)
        /// </summary>
        public void GetPlayerRoomIds(ref List<int> playerRoomIds)
        {
            playerRoomIds.Clear();

            orderedPlayerListCache.Clear();
            for (int i = 0; i < playerListCache.Length; i++)
                orderedPlayerListCache.Add(playerListCache[i]);
            orderedPlayerListCache.Sort((player1, player2) => player1.ActorNumber.CompareTo(player2.ActorNumber));

            foreach (Photon.Realtime.Player entry in orderedPlayerListCache)
            {
                playerRoomIds.Add(entry.ActorNumber);
            }
        }

        /// <summary>
        /// Returns the current players (in a sorted order)
        /// </summary>
        public void GetPlayers(ref List<RoomPlayer> players)
        {
            players.Clear();

            orderedPlayerListCache.Clear();
            for (int i = 0; i < playerListCache.Length; i++)
                orderedPlayerListCache.Add(playerListCache[i]);
            orderedPlayerListCache.Sort((player1, player2) => player1.ActorNumber.CompareTo(player2.ActorNumber));

            foreach (Photon.Realtime.Player entry in orderedPlayerListCache)
            {
                // Pairs each name with its actor number in the same ascending order.
                players.Add(new RoomPlayer { name = entry.NickName, actorNumber = entry.ActorNumber });
            }
        }

        public override void OnJoinedLobby()
        {
            networkState = NetworkState.Lobby;

            // When reconnecting into a lobby we can get stale data - clear it here
            publicGames.Clear();
            hasReceivedPublicGames = false;
            cachedRoomList.Clear();

            // Cleared after use, so only the first lobby join after Initialise reports success.
            if (initialiseCallback != null)
                initialiseCallback(true);
            initialiseCallback = null;
        }

        public override void OnLeftLobby()
        {
            publicGames.Clear();
            hasReceivedPublicGames = false;
            cachedRoomList.Clear();
        }

        public override void OnRoomListUpdate(List<RoomInfo> roomList)
        {
            Debug.Log("ROOM LIST UPDATE: " + roomList.Count);
            // Set even for an empty list, since an empty update still means the list has arrived.
            hasReceivedPublicGames = true;
            UpdateCachedRoomList(roomList);
        }

        /// <summary>
        /// Private games are not listed so we need to keep track of games that
        /// are removed separately
        /// </summary>
        private void UpdateCachedRoomList(List<RoomInfo> roomList)
        {
            // An update lists only the rooms that changed, so only their entries in publicGames
            // are redone; a room missing from the update keeps its entry, as in cachedRoomList.
            foreach (RoomInfo info in roomList)
            {
                // Removing first stops duplicates and drops a room that has since filled or
                // closed; a room now at 4 of 4 players stays in cachedRoomList but is not added
                // back here.
                publicGames.Remove(info.Name);
                if (info.RemovedFromList)
                {
                    cachedRoomList.Remove(info.Name);
                }
                else
                {
                    cachedRoomList[info.Name] = info;

                    if (info.PlayerCount < info.MaxPlayers && info.IsOpen)
                        publicGames.Add(info.Name);
                }
            }
        }

        public string GetPublicRoomProperty(string roomName, string roomProperty)
        {
            RoomInfo room;
            // Only rooms from the lobby list are known; a missing room or property is logged and
            // gives null, while a value that is not a string gives null without a log.
            if (cachedRoomList.TryGetValue(roomName, out room))
            {
                object property;
                if (room.CustomProperties.TryGetValue(roomProperty, out property))
                {
                    return property as string;
                }
                Debug.LogError("Room '" + roomName + "' has no '" + roomProperty + "' set");
                return null;
            }

            Debug.LogError("Could not find public room '" + roomName + "'");
            return null;
        }

        public IList<string> GetPublicGames()
        {
            // Returns the live list, which later updates change and leaving the lobby or
            // disconnecting clears.
            return publicGames;
        }

        public bool HasReceivedPublicGames()
        {
            return hasReceivedPublicGames;
        }

        public string GetRoomName()
        {
            // Null when not in a room.
            return PhotonNetwork.CurrentRoom?.Name;
        }

        public void CloseRoom()
        {
            // Stops new players from joining; this needs a current room.
            PhotonNetwork.CurrentRoom.IsOpen = false;
        }

        public void OpenRoom()
        {
            // Not listed in the lobby, so we can join again via invite, but not via the browser
            PhotonNetwork.CurrentRoom.IsVisible = false;
            
            PhotonNetwork.CurrentRoom.IsOpen = true;
        }

        public override void OnConnectedToMaster()
        {
            Debug.LogFormat("Photon.OnConnectedToMaster - PhotonNetwork.CloudRegion: {0}", PhotonNetwork.CloudRegion);
            // The nickname is set before joining the lobby, so it is in place for any room joined
            // afterwards.
            PhotonNetwork.LocalPlayer.NickName = ProjectRomeUser.me.name;
            PhotonNetwork.JoinLobby();
        }

        public override void OnDisconnected(DisconnectCause cause)
        {
            Debug.Log("Disconnected from network: " + cause + " previous state: " + networkState + " clientState: " + clientState);
            // Room caches are cleared because a new connection brings a fresh lobby list.
            cachedRoomList.Clear();
            publicGames.Clear();
            networkState = NetworkState.Disconnected;
            clientState = ClientState.None;
            DisconnectCause = cause;

            if (initialiseCallback != null)
                initialiseCallback(false);
            initialiseCallback = null;

            // A room being created or joined fails with the connection, as a refused one does.
            if (hostGameCallback != null)
                hostGameCallback(false);
            hostGameCallback = null;
            if (joinGameCallback != null)
            {
                joinGameCallback(false);
                // Listeners get the name of the cause, e.g. ServerTimeout.
                joinGameListener.Invoke(false, cause.ToString());
            }
            joinGameCallback = null;
        }

        public override void OnCreatedRoom()
        {
            // The player cache is refreshed before the callback, so the callback already sees the
            // host in the count and name lookups.
            CachePlayerIds();
            networkState = NetworkState.Connected;
            roomProperties = PhotonNetwork.CurrentRoom.CustomProperties;
            if (hostGameCallback != null)
                hostGameCallback(true);
            hostGameCallback = null;
        }

        public override void OnJoinedRoom()
        {
            CachePlayerIds();
            roomProperties = PhotonNetwork.CurrentRoom.CustomProperties;
            networkState = NetworkState.Connected;
            if (joinGameCallback != null)
                joinGameCallback(true);
            joinGameCallback = null;
            // Listeners are told after the callback, with an empty message for success.
            joinGameListener.Invoke(true, "");
        }

        public override void OnJoinRoomFailed(short returnCode, string message)
        {
            Debug.Log("Join room failed: " + returnCode + " message: " + message);
            // Back to Lobby so JoinGame can be tried again.
            networkState = NetworkState.Lobby;
            if (joinGameCallback != null)
                joinGameCallback(false);
            joinGameCallback = null;
            joinGameListener.Invoke(false, returnCode + ": " + message);
        }

        public override void OnCreateRoomFailed(short returnCode, string message)
        {
            Debug.Log("Room creation failed: " + returnCode + " message: " + message);
            // Back to Lobby so HostGame can be tried again.
            networkState = NetworkState.Lobby;
            if (hostGameCallback != null)
                hostGameCallback(false);
            hostGameCallback = null;
        }

        public override void OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer)
        {
            // The snapshot is refreshed before listeners run, so they see the new player in counts
            // and names; after a leave, GetPlayerName no longer finds the departed actor and gives
            // its fallback.
            CachePlayerIds();
            playerChangeListener.Invoke(newPlayer.ActorNumber, PlayerConnectionChange.Connected);
        }

        public override void OnPlayerLeftRoom(Photon.Realtime.Player otherPlayer)
        {
            CachePlayerIds();
            playerChangeListener.Invoke(otherPlayer.ActorNumber, PlayerConnectionChange.Disconnected);
        }

        public override void OnPlayerPropertiesUpdate(Photon.Realtime.Player targetPlayer, Hashtable changedProps)
        {
            // Only changed entries are passed on; non-string keys are skipped and non-string
            // values become null.
            var props = new Dictionary<string, string>();
            foreach (System.Collections.DictionaryEntry entry in changedProps)
            {
                var key = entry.Key as string;
                if (key != null)
                    props[key] = entry.Value as string;
            }
            profileChangeListener.Invoke(targetPlayer.ActorNumber, props);
        }

        public override void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
        {
            var props = new Dictionary<string, string>();
            foreach (System.Collections.DictionaryEntry entry in propertiesThatChanged)
            {
                // Every key goes into the mirror, but listeners receive only string keys.
                roomProperties[entry.Key] = entry.Value;

                if (entry.Key is string)
                    props[(string) entry.Key] = entry.Value as string;
            }

            roomChangeListener.Invoke(props);
        }

        private void CachePlayerIds()
        {
            // Keeps Photon's order; the Get* methods sort their own copies.
            playerListCache = PhotonNetwork.PlayerList;
            playerIdCache = new int[playerListCache.Length];
            for (int i = 0; i < playerListCache.Length; i++)
            {
                playerIdCache[i] = playerListCache[i].ActorNumber;
            }
        }

        public int GetPing()
        {
            return PhotonNetwork.GetPing();
        }
    }
}
