using System;
using System.Collections.Generic;
using UnityEngine.Events;


namespace MiroRix.Network
{
    /// <summary>
    /// Tells listeners whether a client joined or left the room; None is the default value and
    /// names no change.
    /// </summary>
    public enum PlayerConnectionChange
    {
        None,
        Connected,
        Disconnected
    }

    /// <summary>
    /// Contract for hosting, joining and running an online room. Connection operations report their
    /// result through callbacks or listeners, not through return values.
    /// </summary>
    public interface IConnectionManager
    {
        /// <summary>
        /// True while an operation started here has not yet reported its result.
        /// </summary>
        bool IsBusy { get; }
        bool IsInitialised { get; }
        bool IsInLobby { get; }
        bool IsConnected { get; }
        string CurrentRegion { get; }
        /// <summary>
        /// Only the host may set room properties or reopen a closed room, so check this before
        /// calling those methods.
        /// </summary>
        bool IsHost { get; }
        int ConnectedPlayerCount { get; }
        /// <summary>
        /// Room client ids of the players now connected, as passed to the connection and property
        /// listeners.
        /// </summary>
        int[] ConnectedPlayerIds { get; }
        bool CanStart { get; }
        int LocalClientID { get; }
        string LocalNickName { get; }

        /// <summary>
        /// Initialises the connection manager. Typically
        /// must be called before any connection operations may occur.
        /// Non-blocking. An event is raised when the operation completes
        /// with whether the initialisation succeeded or not.
        /// </summary>
        /// <param name="presetRegion">Optional, empty string or null for auto select.</param> 
        void Initialise(string presetRegion, Action<bool> callback);

        /// <summary>
        /// Create a connection and host a game
        /// Non-blocking. An event is raised when the operation completes
        /// with whether the initialisation succeeded or not.
        /// </summary>
        /// <param name="gameName">Name of the game</param> 
        bool HostGame(string gameName, bool isPrivate, int minPlayers, int maxPlayers, Action<bool> callback, string[] lobbyProperties);

        /// <summary>
        /// Create a connection and join an existing game
        /// Non-blocking. An event is raised when the operation completes
        /// with whether the initialisation succeeded or not.
        /// </summary>
        /// <param name="gameName">Name of the game</param> 
        void JoinGame(string gameName, Action<bool> callback);

        /// <summary>
        /// Disconnects from the room.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Register a callback for receiving a change in a client connection in the room/
        /// </summary>
        /// <param name="callback">Function to callback. Parameter contains the player's client id</param> 
        void RegisterPlayerConnectionChangeListener(UnityAction<int, PlayerConnectionChange> callback);
        /// <summary>
        /// Unregister a callback for receiving a change in a client connection in the room.
        /// </summary>
        /// <param name="callback">Function to callback. Parameter contains the player's client id</param> 
        void UnregisterPlayerConnectionChangeListener(UnityAction<int, PlayerConnectionChange> callback);

        /// <summary>
        /// The int is the client id of the player whose properties changed. The dictionary holds
        /// string values, while the setters take objects.
        /// </summary>
        void RegisterPlayerPropertyChangeListener(UnityAction<int, IDictionary<string, string>> callback);
        void UnregisterPlayerPropertyChangeListener(UnityAction<int, IDictionary<string, string>> callback);

        /// <summary>
        /// Register a callback for receiving a change to the Room's properties.
        /// </summary>
        /// <param name="callback">Function to callback. Parameter contains the room's properties</param> 
        void RegisterRoomChangeListener(UnityAction<IDictionary<string, string>> callback);

        /// <summary>
        /// Unregister a callback for receiving a change to the Room's properties.
        /// </summary>
        /// <param name="callback">Function to callback</param> 
        void UnregisterRoomChangeListener(UnityAction<IDictionary<string, string>> callback);

        /// <summary>
        /// Register a callback for the join game operation
        /// </summary>
        /// <param name="callback">Function to callback, true if the operation succeeds.</param> 
        void RegisterJoinGameListener(UnityAction<bool, string> callback);

        /// <summary>
        /// Unregister a callback for the join game operation
        /// </summary>
        /// <param name="callback">Function to callback.</param> 
        void UnregisterJoinGameListener(UnityAction<bool, string> callback);

        /// <summary>
        /// Reads a property of a public room by its name, so it needs no membership of that room.
        /// </summary>
        string GetPublicRoomProperty(string roomName, string roomProperty);

        /// <summary>
        /// Associate a string-based property/value into the current room.
        /// Only an authority (in this case the host) may use this method.
        /// </summary>
        /// <param name="name">Name of the property</param> 
        /// <param name="value">Value of the property to save</param> 
        void SetRoomProperty(string name, string value);

        /// <summary>
        /// Get the current Room's properties.
        /// Any client in the room may use this function.
        /// </summary>
        IDictionary<string, string> GetRoomProperties();

        /// <summary>
        /// Set a player property.
        /// </summary>
        void SetPlayerProperty(string name, object value);
        /// <summary>
        /// Sets several player properties in one call instead of calling SetPlayerProperty once per
        /// entry.
        /// </summary>
        void SetPlayerProperties(IDictionary<string, object> properties);
        void ClearPlayerProperties();
        
        /// <summary>
        /// Values come back as objects, as they were given to SetPlayerProperty and
        /// SetPlayerProperties.
        /// </summary>
        IDictionary<string, object> GetPlayerProperties(int playerNumber);

        /// <summary>
        /// Get the nickname of a player in the room via playerID. Retrievable before the
        /// game has started.
        /// </summary>
        /// <param name="playerNumber">Player number</param> 
        string GetPlayerName(int playerNumber);

        /// <summary>
        /// The caller supplies and owns the list that is filled, so one list can be reused between
        /// calls.
        /// </summary>
        void GetPlayerNames(ref List<string> playerNames);

        /// <summary>
        /// Fills the caller's list with room ids, as GetPlayerNames does with names.
        /// </summary>
        void GetPlayerRoomIds(ref List<int> playerRoomIds);

        /// <summary>
        /// Fills the caller's list with player entries, as GetPlayerNames does with names.
        /// </summary>
        void GetPlayers(ref List<RoomPlayer> players);

        /// <summary>
        /// Retrieves the unique room/game name.
        /// </summary>
        string GetRoomName();

        /// <summary>
        /// Retrieves the IMessageTransport. The transport
        /// is a mechanism whereby messages may be sent unicast,
        /// multicast or broadcast to and from clients connected
        /// in a room.
        /// </summary>
        MessageTransport GetMessageTransport();

        /// <summary>
        /// Retrieves a list of public roomNames
        /// </summary>
        IList<string> GetPublicGames();
        /// <summary>
        /// Tells an empty result from GetPublicGames apart from a list that has not yet arrived.
        /// </summary>
        bool HasReceivedPublicGames();

        /// <summary>
        /// Closes the room from more users connecting.
        /// </summary>
        void CloseRoom();

        /// <summary>
        /// Opens the room for more users to connect. This
        /// is the default behaviour. Only the host may use
        /// this when the room is closed.
        /// </summary>
        void OpenRoom();

        /// <summary>
        /// Current round-trip time to the server.
        /// </summary>
        int GetPing();
    }
}
