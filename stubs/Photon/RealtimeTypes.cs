// Stand-in for Photon Realtime's value types (Player, RoomInfo, Room, RoomOptions, RaiseEventOptions, ReceiverGroup,
// DisconnectCause, AppSettings, IOnEventCallback), as the local relay fills them.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
	public enum ReceiverGroup : byte
	{
		Others = 0,
		All = 1,
		MasterClient = 2,
	}

	public enum DisconnectCause
	{
		None,
		ExceptionOnConnect,
		ServerTimeout,
		DisconnectByClientLogic,
	}

	public interface IOnEventCallback
	{
		void OnEvent(EventData photonEvent);
	}

	public class AppSettings
	{
		/// <summary>The region to use; empty lets the relay pick (it reports "local").</summary>
		public string FixedRegion;
	}

	public class Player
	{
		internal Player(int actorNumber, string nickName, Hashtable properties)
		{
			ActorNumber = actorNumber;
			NickName = nickName ?? "";
			CustomProperties = properties ?? new Hashtable();
		}

		public int ActorNumber { get; internal set; }
		public string NickName { get; set; }
		public Hashtable CustomProperties { get; internal set; }

		public override string ToString() => "#" + ActorNumber.ToString("00") + " '" + NickName + "'";
	}

	public class RoomInfo
	{
		internal RoomInfo(string name)
		{
			Name = name;
		}

		public string Name { get; }
		public bool RemovedFromList { get; internal set; }
		public bool IsOpen { get; internal set; } = true;
		public bool IsVisible { get; internal set; } = true;
		public int MaxPlayers { get; internal set; }
		public virtual int PlayerCount { get; internal set; }
		public Hashtable CustomProperties { get; internal set; } = new Hashtable();

		public override string ToString() => "Room: '" + Name + "' " + PlayerCount + "/" + MaxPlayers + (IsOpen ? " open" : " closed") + (IsVisible ? "" : " hidden");
	}

	public class Room : RoomInfo
	{
		internal Room(string name) : base(name)
		{
		}

		internal readonly Dictionary<int, Player> Players = new Dictionary<int, Player>();
		internal int MasterClientId;

		public override int PlayerCount => Players.Count;

		/// <summary>A closed room keeps its players and lets nobody else join.</summary>
		public new bool IsOpen
		{
			get => base.IsOpen;
			set
			{
				base.IsOpen = value;
				PhotonNetwork.SendRoomFlags(this);
			}
		}

		/// <summary>A hidden room is left out of the lobby's room list and can still be joined by name.</summary>
		public new bool IsVisible
		{
			get => base.IsVisible;
			set
			{
				base.IsVisible = value;
				PhotonNetwork.SendRoomFlags(this);
			}
		}

		/// <summary>Sends the properties to the room; every player (this one included) receives them with
		/// OnRoomPropertiesUpdate. A null value removes the key.</summary>
		public bool SetCustomProperties(Hashtable propertiesToSet) => PhotonNetwork.SendRoomProperties(this, propertiesToSet);
	}

	public class RoomOptions
	{
		public bool IsVisible = true;
		public int MaxPlayers;
		/// <summary>The room property keys that the lobby's room list shows.</summary>
		public string[] CustomRoomPropertiesForLobby = new string[0];
	}

	public class RaiseEventOptions
	{
		public static readonly RaiseEventOptions Default = new RaiseEventOptions();

		public ReceiverGroup Receivers;
		/// <summary>When set, the event goes to these actors only (Receivers is then ignored).</summary>
		public int[] TargetActors;
	}
}
