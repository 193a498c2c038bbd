// Stand-in for PUN's PhotonNetwork and ServerSettings: Photon's servers are not rebuilt; this connects to the local
// relay at 127.0.0.1:<port> (port from the environment variable PHOTON_LOCAL_PORT, default 5055), starting the relay
// in this process when nothing answers there. Callbacks reach the registered targets on the main thread, from the
// frame pump.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;
using Photon.Realtime;
using PlatformStubs;
using Debug = UnityEngine.Debug;

namespace Photon.Pun
{
	public class ServerSettings
	{
		public AppSettings AppSettings = new AppSettings();
	}

	public static class PhotonNetwork
	{
		/// <summary>Environment variable with the relay's port on 127.0.0.1.</summary>
		const string PortVariable = "PHOTON_LOCAL_PORT";
		const int DefaultPort = 5055;

		sealed class Connection
		{
			readonly TcpClient m_Client;
			readonly NetworkStream m_Stream;
			readonly object m_WriteLock = new object();

			internal Connection(TcpClient client)
			{
				m_Client = client;
				m_Stream = client.GetStream();
			}

			internal void Start() => new Thread(ReadLoop) { IsBackground = true, Name = "Photon stand-in client" }.Start();

			internal void Send(RelayOp op, Action<BinaryWriter> body)
			{
				byte[] frame = RelayWire.Frame(op, body);
				lock (m_WriteLock)
				{
					try { m_Stream.Write(frame, 0, frame.Length); }
					catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException) { m_Client.Close(); }
				}
			}

			internal void Close() => m_Client.Close();

			void ReadLoop()
			{
				try
				{
					while (true)
					{
						BinaryReader reader = RelayWire.ReadFrame(m_Stream, out RelayOp op);
						if (reader == null)
							break;
						Action action = Decode(op, reader);
						if (action != null)
							MainThreadPump.Post(() => { if (s_Connection == this) action(); });
					}
				}
				catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
				{
				}
				// Whatever ends the link, this stub reports DisconnectCause.ServerTimeout, whereas
				// PUN reports the cause it detected.
				MainThreadPump.Post(() =>
				{
					if (s_Connection != this)
						return;
					ResetState();
					Dispatch<MonoBehaviourPunCallbacks>(t => t.OnDisconnected(DisconnectCause.ServerTimeout));
				});
			}
		}

		static readonly List<object> s_Targets = new List<object>();
		static Connection s_Connection;
		static Room s_Room;
		static readonly Stopwatch s_PingWatch = new Stopwatch();
		static int s_Ping;

		public static ServerSettings PhotonServerSettings { get; } = new ServerSettings();

		/// <summary>The local player; its actor number is -1 outside a room.</summary>
		public static Player LocalPlayer { get; } = new Player(-1, "", null);

		public static Room CurrentRoom => s_Room;

		/// <summary>The players in the current room by actor number (empty outside a room).</summary>
		public static Player[] PlayerList => s_Room == null ? new Player[0] : s_Room.Players.Values.OrderBy(p => p.ActorNumber).ToArray();

		/// <summary>The fixed region when one is set, otherwise "local"; null while not connected.</summary>
		public static string CloudRegion
		{
			get
			{
				if (s_Connection == null)
					return null;
				string region = PhotonServerSettings.AppSettings.FixedRegion;
				return string.IsNullOrEmpty(region) ? "local" : region;
			}
		}

		/// <summary>Round trip to the relay when connecting, in milliseconds. A reply reaches the game on a later frame
		/// at the earliest, so the round trip the game sees is at least one frame (the engine's fixed step), however
		/// near the relay is.</summary>
		public static int GetPing() => Math.Max(s_Ping, (int)Math.Ceiling(1000 * UnityEngine.Time.Step));

		static int Port => int.TryParse(Environment.GetEnvironmentVariable(PortVariable), out int port) && port > 0 && port < 65536 ? port : DefaultPort;

		public static void AddCallbackTarget(object target)
		{
			lock (s_Targets)
				if (target != null && !s_Targets.Contains(target))
					s_Targets.Add(target);
		}

		public static void RemoveCallbackTarget(object target)
		{
			lock (s_Targets)
				s_Targets.Remove(target);
		}

		/// <summary>
		/// Only targets that derive from MonoBehaviourPunCallbacks get callbacks, plus
		/// IOnEventCallback implementers for events. Unlike PUN, an object that implements only
		/// PUN's callback interfaces, such as IConnectionCallbacks, is accepted by
		/// AddCallbackTarget but never called.
		/// </summary>
		static void Dispatch<T>(Action<T> call) where T : class
		{
			object[] targets;
			lock (s_Targets)
				targets = s_Targets.ToArray();
			foreach (object target in targets)
			{
				if (!(target is T typed) || (target is UnityEngine.Object unityObject && unityObject == null))
					continue;
				try { call(typed); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		/// <summary>Connects to the local relay; OnConnectedToMaster follows, or OnDisconnected(ExceptionOnConnect).</summary>
		public static bool ConnectUsingSettings()
		{
			if (s_Connection != null)
			{
				Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while disconnected.");
				return false;
			}
			MainThreadPump.EnsureRunning();
			int port = Port;
			TcpClient client = TryConnect(port);
			if (client == null)
			{
				LocalRelayServer.TryStart(port);
				client = TryConnect(port);
			}
			if (client == null)
			{
				Debug.LogWarning("Photon stand-in: no relay on 127.0.0.1:" + port + " and it could not be started.");
				MainThreadPump.Post(() => Dispatch<MonoBehaviourPunCallbacks>(t => t.OnDisconnected(DisconnectCause.ExceptionOnConnect)));
				return true;
			}
			var connection = new Connection(client);
			s_Connection = connection;
			connection.Start();
			s_PingWatch.Restart();
			connection.Send(RelayOp.Hello, w => RelayWire.WriteString(w, LocalPlayer.NickName));
			return true;
		}

		static TcpClient TryConnect(int port)
		{
			var client = new TcpClient { NoDelay = true };
			try
			{
				if (client.ConnectAsync(IPAddress.Loopback, port).Wait(2000))
					return client;
			}
			catch (Exception)
			{
			}
			client.Dispose();
			return null;
		}

		public static void Disconnect()
		{
			Connection connection = s_Connection;
			if (connection == null)
				return;
			ResetState();
			connection.Close();
			MainThreadPump.Post(() => Dispatch<MonoBehaviourPunCallbacks>(t => t.OnDisconnected(DisconnectCause.DisconnectByClientLogic)));
		}

		static void ResetState()
		{
			s_Connection = null;
			s_Room = null;
			LocalPlayer.ActorNumber = -1;
		}

		public static bool JoinLobby()
		{
			if (s_Connection == null || s_Room != null)
				return false;
			s_Connection.Send(RelayOp.JoinLobby, null);
			return true;
		}

		/// <summary>Creates and joins a room; OnCreatedRoom and OnJoinedRoom follow, or OnCreateRoomFailed.</summary>
		public static bool CreateRoom(string roomName, RoomOptions roomOptions = null)
		{
			if (s_Connection == null || s_Room != null)
				return false;
			roomOptions ??= new RoomOptions();
			// Only IsVisible, MaxPlayers and CustomRoomPropertiesForLobby reach the relay. Unlike
			// PUN, the options' IsOpen and CustomRoomProperties are not applied, so the room
			// always starts open and with no properties until they are set later.
			s_Connection.Send(RelayOp.CreateRoom, w =>
			{
				RelayWire.WriteString(w, roomName);
				w.Write(roomOptions.IsVisible);
				w.Write(roomOptions.MaxPlayers);
				RelayWire.WriteValue(w, roomOptions.CustomRoomPropertiesForLobby ?? new string[0]);
				RelayWire.WriteString(w, LocalPlayer.NickName);
				RelayWire.WriteTable(w, LocalPlayer.CustomProperties);
			});
			return true;
		}

		/// <summary>Joins a room by name; OnJoinedRoom follows, or OnJoinRoomFailed (the room does not exist, is closed or full).</summary>
		public static bool JoinRoom(string roomName)
		{
			if (s_Connection == null || s_Room != null || string.IsNullOrEmpty(roomName))
				return false;
			s_Connection.Send(RelayOp.JoinRoom, w =>
			{
				RelayWire.WriteString(w, roomName);
				RelayWire.WriteString(w, LocalPlayer.NickName);
				RelayWire.WriteTable(w, LocalPlayer.CustomProperties);
			});
			return true;
		}

		/// <summary>Sets the local player's properties (null removes them all). In a room every player, this one included,
		/// receives them with OnPlayerPropertiesUpdate; outside a room they are kept and sent with the next join.</summary>
		public static bool SetPlayerCustomProperties(Hashtable customProperties)
		{
			var changed = new Hashtable();
			if (customProperties == null)
			{
				foreach (object key in LocalPlayer.CustomProperties.Keys)
					changed[key] = null;
			}
			else
			{
				foreach (System.Collections.DictionaryEntry entry in customProperties)
					changed[entry.Key] = entry.Value;
			}
			if (s_Room == null || s_Connection == null)
			{
				RelayWire.Merge(LocalPlayer.CustomProperties, changed);
				return true;
			}
			s_Connection.Send(RelayOp.SetPlayerProperties, w => RelayWire.WriteTable(w, changed));
			return true;
		}

		/// <summary>Sends an event to the players of the current room that the options name; false outside a room.</summary>
		public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
		{
			if (s_Connection == null || s_Room == null)
				return false;
			raiseEventOptions ??= RaiseEventOptions.Default;
			int[] targets = raiseEventOptions.TargetActors != null ? (int[])raiseEventOptions.TargetActors.Clone() : null;
			// Only Receivers and TargetActors are sent. Unlike PUN, sendOptions and the other
			// RaiseEventOptions fields, such as caching, are ignored, and every event travels over
			// the relay's TCP link, so it always arrives, and in order.
			s_Connection.Send(RelayOp.RaiseEvent, w =>
			{
				w.Write(eventCode);
				RelayWire.WriteValue(w, eventContent);
				w.Write((byte)raiseEventOptions.Receivers);
				RelayWire.WriteValue(w, targets);
			});
			return true;
		}

		internal static void SendRoomFlags(Room room)
		{
			if (room != s_Room || s_Connection == null)
				return;
			bool open = ((RoomInfo)room).IsOpen, visible = ((RoomInfo)room).IsVisible;
			s_Connection.Send(RelayOp.SetRoomFlags, w => { w.Write(open); w.Write(visible); });
		}

		internal static bool SendRoomProperties(Room room, Hashtable properties)
		{
			if (room != s_Room || s_Connection == null || properties == null || properties.Count == 0)
				return false;
			s_Connection.Send(RelayOp.SetRoomProperties, w => RelayWire.WriteTable(w, properties));
			return true;
		}

		/// <summary>Reads a relay message on the reader thread; the returned action applies it on the main thread.</summary>
		static Action Decode(RelayOp op, BinaryReader r)
		{
			switch (op)
			{
				case RelayOp.ConnectedToMaster:
					return () =>
					{
						s_Ping = (int)s_PingWatch.ElapsedMilliseconds;
						Dispatch<MonoBehaviourPunCallbacks>(t => t.OnConnectedToMaster());
					};

				case RelayOp.JoinedLobby:
					return () => Dispatch<MonoBehaviourPunCallbacks>(t => t.OnJoinedLobby());

				case RelayOp.RoomList:
				{
					int count = r.ReadInt32();
					var rooms = new List<RoomInfo>(count);
					for (int i = 0; i < count; i++)
					{
						var info = new RoomInfo(RelayWire.ReadString(r));
						info.RemovedFromList = r.ReadBoolean();
						info.IsOpen = r.ReadBoolean();
						info.MaxPlayers = r.ReadInt32();
						info.PlayerCount = r.ReadInt32();
						info.CustomProperties = RelayWire.ReadTable(r);
						rooms.Add(info);
					}
					return () => Dispatch<MonoBehaviourPunCallbacks>(t => t.OnRoomListUpdate(new List<RoomInfo>(rooms)));
				}

				case RelayOp.JoinedRoom:
				{
					bool created = r.ReadBoolean();
					int myActor = r.ReadInt32();
					var room = new Room(RelayWire.ReadString(r));
					((RoomInfo)room).IsOpen = r.ReadBoolean();
					((RoomInfo)room).IsVisible = r.ReadBoolean();
					room.MaxPlayers = r.ReadInt32();
					room.CustomProperties = RelayWire.ReadTable(r);
					room.MasterClientId = r.ReadInt32();
					int count = r.ReadInt32();
					var players = new List<(int actor, string nick, Hashtable props)>();
					for (int i = 0; i < count; i++)
						players.Add((r.ReadInt32(), RelayWire.ReadString(r), RelayWire.ReadTable(r)));
					return () =>
					{
						foreach (var (actor, nick, props) in players)
						{
							if (actor == myActor)
							{
								LocalPlayer.ActorNumber = actor;
								LocalPlayer.CustomProperties = props;
								room.Players[actor] = LocalPlayer;
							}
							else
								room.Players[actor] = new Player(actor, nick, props);
						}
						s_Room = room;
						if (created)
							Dispatch<MonoBehaviourPunCallbacks>(t => t.OnCreatedRoom());
						Dispatch<MonoBehaviourPunCallbacks>(t => t.OnJoinedRoom());
					};
				}

				case RelayOp.CreateRoomFailed:
				case RelayOp.JoinRoomFailed:
				{
					short code = r.ReadInt16();
					string message = RelayWire.ReadString(r);
					if (op == RelayOp.CreateRoomFailed)
						return () => Dispatch<MonoBehaviourPunCallbacks>(t => t.OnCreateRoomFailed(code, message));
					return () => Dispatch<MonoBehaviourPunCallbacks>(t => t.OnJoinRoomFailed(code, message));
				}

				case RelayOp.PlayerEntered:
				{
					var player = new Player(r.ReadInt32(), RelayWire.ReadString(r), RelayWire.ReadTable(r));
					return () =>
					{
						if (s_Room == null)
							return;
						s_Room.Players[player.ActorNumber] = player;
						Dispatch<MonoBehaviourPunCallbacks>(t => t.OnPlayerEnteredRoom(player));
					};
				}

				case RelayOp.PlayerLeft:
				{
					int actor = r.ReadInt32();
					int master = r.ReadInt32();
					return () =>
					{
						if (s_Room == null || !s_Room.Players.TryGetValue(actor, out Player player))
							return;
						s_Room.Players.Remove(actor);
						s_Room.MasterClientId = master;
						Dispatch<MonoBehaviourPunCallbacks>(t => t.OnPlayerLeftRoom(player));
					};
				}

				case RelayOp.RoomProperties:
				{
					Hashtable changed = RelayWire.ReadTable(r);
					return () =>
					{
						if (s_Room == null)
							return;
						RelayWire.Merge(s_Room.CustomProperties, changed);
						Dispatch<MonoBehaviourPunCallbacks>(t => t.OnRoomPropertiesUpdate(changed));
					};
				}

				case RelayOp.PlayerProperties:
				{
					int actor = r.ReadInt32();
					Hashtable changed = RelayWire.ReadTable(r);
					return () =>
					{
						if (s_Room == null || !s_Room.Players.TryGetValue(actor, out Player player))
							return;
						RelayWire.Merge(player.CustomProperties, changed);
						Dispatch<MonoBehaviourPunCallbacks>(t => t.OnPlayerPropertiesUpdate(player, changed));
					};
				}

				case RelayOp.Event:
				{
					var data = new EventData { Code = r.ReadByte(), Sender = r.ReadInt32(), CustomData = RelayWire.ReadValue(r) };
					return () => Dispatch<IOnEventCallback>(t => t.OnEvent(data));
				}

				case RelayOp.RoomFlags:
				{
					bool open = r.ReadBoolean();
					bool visible = r.ReadBoolean();
					return () =>
					{
						if (s_Room == null)
							return;
						((RoomInfo)s_Room).IsOpen = open;
						((RoomInfo)s_Room).IsVisible = visible;
					};
				}
			}
			return null;
		}
	}
}
