// Support for the Photon stand-in (not a Photon type): the relay that stands in for Photon's servers on this
// machine. It listens on 127.0.0.1 only, keeps the lobby's rooms, their players and properties, and forwards
// events between the players of a room. The first game process that finds no relay on the port starts it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
	internal sealed class LocalRelayServer
	{
		// Photon's error codes for a refused create or join.
		const short OperationNotAllowedInCurrentState = -3;
		const short GameIdAlreadyExists = 32766;
		const short GameFull = 32765;
		const short GameClosed = 32764;
		const short GameDoesNotExist = 32758;

		sealed class Peer
		{
			public TcpClient client;
			public NetworkStream stream;
			public readonly object writeLock = new object();
			public string nickName = "";
			public bool inLobby;
			public HashSet<string> listedRooms = new HashSet<string>();
			public RelayRoom room;
			public int actorNumber;
			public Hashtable properties = new Hashtable();

			public void Send(byte[] frame)
			{
				lock (writeLock)
				{
					try { stream.Write(frame, 0, frame.Length); }
					catch (Exception) { client.Close(); }
				}
			}
		}

		sealed class RelayRoom
		{
			public string name;
			public bool isOpen = true;
			public bool isVisible = true;
			public int maxPlayers;
			public string[] lobbyKeys = new string[0];
			public Hashtable properties = new Hashtable();
			public readonly List<Peer> peers = new List<Peer>();
			public int nextActor = 1;
			public int masterActor;
		}

		// One relay per port: a process that connects on another port later (PHOTON_LOCAL_PORT changed) gets its own.
		static readonly Dictionary<int, LocalRelayServer> s_Servers = new Dictionary<int, LocalRelayServer>();

		readonly TcpListener m_Listener;
		readonly object m_Gate = new object();
		readonly Dictionary<string, RelayRoom> m_Rooms = new Dictionary<string, RelayRoom>();
		readonly List<Peer> m_Peers = new List<Peer>();

		LocalRelayServer(TcpListener listener)
		{
			m_Listener = listener;
		}

		/// <summary>Starts the relay in this process on 127.0.0.1:port; false if the port is taken.</summary>
		internal static bool TryStart(int port)
		{
			lock (typeof(LocalRelayServer))
			{
				if (s_Servers.ContainsKey(port))
					return true;
				var listener = new TcpListener(IPAddress.Loopback, port);
				try
				{
					listener.Start();
				}
				catch (SocketException)
				{
					return false;
				}
				var server = s_Servers[port] = new LocalRelayServer(listener);
				new Thread(server.AcceptLoop) { IsBackground = true, Name = "Photon local relay" }.Start();
				UnityEngine.Debug.Log("Photon stand-in: local relay started on 127.0.0.1:" + port);
				return true;
			}
		}

		void AcceptLoop()
		{
			while (true)
			{
				TcpClient client;
				try { client = m_Listener.AcceptTcpClient(); }
				catch (Exception) { return; }
				client.NoDelay = true;
				var peer = new Peer { client = client, stream = client.GetStream() };
				lock (m_Gate)
					m_Peers.Add(peer);
				new Thread(() => ReadLoop(peer)) { IsBackground = true, Name = "Photon local relay peer" }.Start();
			}
		}

		void ReadLoop(Peer peer)
		{
			try
			{
				while (true)
				{
					BinaryReader reader = RelayWire.ReadFrame(peer.stream, out RelayOp op);
					if (reader == null)
						break;
					lock (m_Gate)
						Handle(peer, op, reader);
				}
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
			{
			}
			finally
			{
				lock (m_Gate)
					Drop(peer);
				peer.client.Close();
			}
		}

		void Handle(Peer peer, RelayOp op, BinaryReader r)
		{
			switch (op)
			{
				case RelayOp.Hello:
					peer.nickName = RelayWire.ReadString(r) ?? "";
					peer.Send(RelayWire.Frame(RelayOp.ConnectedToMaster, null));
					break;

				case RelayOp.JoinLobby:
					peer.inLobby = true;
					peer.listedRooms.Clear();
					peer.Send(RelayWire.Frame(RelayOp.JoinedLobby, null));
					SendRoomList(peer);
					break;

				case RelayOp.CreateRoom:
				{
					string name = RelayWire.ReadString(r);
					bool visible = r.ReadBoolean();
					int maxPlayers = r.ReadInt32();
					string[] lobbyKeys = (string[])RelayWire.ReadValue(r) ?? new string[0];
					peer.nickName = RelayWire.ReadString(r) ?? peer.nickName;
					Hashtable playerProperties = RelayWire.ReadTable(r);
					if (string.IsNullOrEmpty(name))
						name = Guid.NewGuid().ToString();
					if (peer.room != null)
						Refuse(peer, RelayOp.CreateRoomFailed, OperationNotAllowedInCurrentState, "Already in a room.");
					else if (m_Rooms.ContainsKey(name))
						Refuse(peer, RelayOp.CreateRoomFailed, GameIdAlreadyExists, "A game with the specified id already exist.");
					else
					{
						var room = new RelayRoom { name = name, isVisible = visible, maxPlayers = maxPlayers, lobbyKeys = lobbyKeys };
						m_Rooms[name] = room;
						Enter(peer, room, playerProperties, true);
					}
					break;
				}

				case RelayOp.JoinRoom:
				{
					string name = RelayWire.ReadString(r) ?? "";
					peer.nickName = RelayWire.ReadString(r) ?? peer.nickName;
					Hashtable playerProperties = RelayWire.ReadTable(r);
					if (peer.room != null)
						Refuse(peer, RelayOp.JoinRoomFailed, OperationNotAllowedInCurrentState, "Already in a room.");
					else if (!m_Rooms.TryGetValue(name, out RelayRoom room))
						Refuse(peer, RelayOp.JoinRoomFailed, GameDoesNotExist, "Game does not exist");
					else if (!room.isOpen)
						Refuse(peer, RelayOp.JoinRoomFailed, GameClosed, "Game closed");
					else if (room.maxPlayers > 0 && room.peers.Count >= room.maxPlayers)
						Refuse(peer, RelayOp.JoinRoomFailed, GameFull, "Game full");
					else
						Enter(peer, room, playerProperties, false);
					break;
				}

				case RelayOp.SetRoomProperties:
				{
					Hashtable changed = RelayWire.ReadTable(r);
					RelayRoom room = peer.room;
					if (room == null)
						break;
					RelayWire.Merge(room.properties, changed);
					byte[] frame = RelayWire.Frame(RelayOp.RoomProperties, w => RelayWire.WriteTable(w, changed));
					foreach (Peer other in room.peers)
						other.Send(frame);
					if (room.lobbyKeys.Any(key => changed.ContainsKey(key)))
						UpdateLobbies();
					break;
				}

				case RelayOp.SetRoomFlags:
				{
					bool open = r.ReadBoolean();
					bool visible = r.ReadBoolean();
					RelayRoom room = peer.room;
					if (room == null)
						break;
					room.isOpen = open;
					room.isVisible = visible;
					byte[] frame = RelayWire.Frame(RelayOp.RoomFlags, w => { w.Write(open); w.Write(visible); });
					foreach (Peer other in room.peers)
						if (other != peer)
							other.Send(frame);
					UpdateLobbies();
					break;
				}

				case RelayOp.SetPlayerProperties:
				{
					Hashtable changed = RelayWire.ReadTable(r);
					RelayWire.Merge(peer.properties, changed);
					if (peer.room == null)
						break;
					byte[] frame = RelayWire.Frame(RelayOp.PlayerProperties, w => { w.Write(peer.actorNumber); RelayWire.WriteTable(w, changed); });
					foreach (Peer other in peer.room.peers)
						other.Send(frame);
					break;
				}

				case RelayOp.RaiseEvent:
				{
					byte code = r.ReadByte();
					object content = RelayWire.ReadValue(r);
					var receivers = (ReceiverGroup)r.ReadByte();
					int[] targets = (int[])RelayWire.ReadValue(r);
					RelayRoom room = peer.room;
					if (room == null)
						break;
					byte[] frame = RelayWire.Frame(RelayOp.Event, w => { w.Write(code); w.Write(peer.actorNumber); RelayWire.WriteValue(w, content); });
					foreach (Peer other in room.peers)
					{
						bool deliver = targets != null ? targets.Contains(other.actorNumber)
							: receivers == ReceiverGroup.All ? true
							: receivers == ReceiverGroup.MasterClient ? other.actorNumber == room.masterActor
							: other != peer;
						if (deliver)
							other.Send(frame);
					}
					break;
				}
			}
		}

		static void Refuse(Peer peer, RelayOp op, short code, string message)
			=> peer.Send(RelayWire.Frame(op, w => { w.Write(code); RelayWire.WriteString(w, message); }));

		void Enter(Peer peer, RelayRoom room, Hashtable playerProperties, bool created)
		{
			peer.inLobby = false;
			peer.room = room;
			peer.actorNumber = room.nextActor++;
			peer.properties = playerProperties;
			if (room.peers.Count == 0)
				room.masterActor = peer.actorNumber;
			room.peers.Add(peer);

			peer.Send(RelayWire.Frame(RelayOp.JoinedRoom, w =>
			{
				w.Write(created);
				w.Write(peer.actorNumber);
				RelayWire.WriteString(w, room.name);
				w.Write(room.isOpen);
				w.Write(room.isVisible);
				w.Write(room.maxPlayers);
				RelayWire.WriteTable(w, room.properties);
				w.Write(room.masterActor);
				w.Write(room.peers.Count);
				foreach (Peer p in room.peers)
					WritePlayer(w, p);
			}));
			byte[] entered = RelayWire.Frame(RelayOp.PlayerEntered, w => WritePlayer(w, peer));
			foreach (Peer other in room.peers)
				if (other != peer)
					other.Send(entered);
			UpdateLobbies();
		}

		static void WritePlayer(BinaryWriter w, Peer p)
		{
			w.Write(p.actorNumber);
			RelayWire.WriteString(w, p.nickName);
			RelayWire.WriteTable(w, p.properties);
		}

		void Drop(Peer peer)
		{
			if (!m_Peers.Remove(peer))
				return;
			RelayRoom room = peer.room;
			peer.room = null;
			if (room == null)
				return;
			room.peers.Remove(peer);
			if (room.peers.Count == 0)
				m_Rooms.Remove(room.name);
			else
			{
				if (room.masterActor == peer.actorNumber)
					room.masterActor = room.peers.Min(p => p.actorNumber);
				byte[] left = RelayWire.Frame(RelayOp.PlayerLeft, w => { w.Write(peer.actorNumber); w.Write(room.masterActor); });
				foreach (Peer other in room.peers)
					other.Send(left);
			}
			UpdateLobbies();
		}

		void UpdateLobbies()
		{
			foreach (Peer peer in m_Peers)
				if (peer.inLobby)
					SendRoomList(peer);
		}

		/// <summary>Sends the visible rooms, and a removal entry for each room listed before that is gone or hidden.</summary>
		void SendRoomList(Peer peer)
		{
			List<RelayRoom> visible = m_Rooms.Values.Where(room => room.isVisible).ToList();
			List<string> removed = peer.listedRooms.Where(name => !visible.Any(room => room.name == name)).ToList();
			peer.listedRooms = new HashSet<string>(visible.Select(room => room.name));
			peer.Send(RelayWire.Frame(RelayOp.RoomList, w =>
			{
				w.Write(visible.Count + removed.Count);
				foreach (RelayRoom room in visible)
				{
					RelayWire.WriteString(w, room.name);
					w.Write(false);
					w.Write(room.isOpen);
					w.Write(room.maxPlayers);
					w.Write(room.peers.Count);
					var lobbyProperties = new Hashtable();
					foreach (string key in room.lobbyKeys)
						if (room.properties.ContainsKey(key))
							lobbyProperties[key] = room.properties[key];
					RelayWire.WriteTable(w, lobbyProperties);
				}
				foreach (string name in removed)
				{
					RelayWire.WriteString(w, name);
					w.Write(true);
					w.Write(false);
					w.Write(0);
					w.Write(0);
					RelayWire.WriteTable(w, null);
				}
			}));
		}
	}
}
