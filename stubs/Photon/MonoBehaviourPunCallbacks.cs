// Stand-in for PUN's MonoBehaviourPunCallbacks: a behaviour that is a PhotonNetwork callback target while enabled,
// with empty virtual callbacks to override.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
	/// <summary>
	/// PUN's class has more callbacks, such as OnLeftRoom and OnMasterClientSwitched, which this
	/// stub lacks. Here a master change shows only as the room's master id, which is updated just
	/// before OnPlayerLeftRoom.
	/// </summary>
	public class MonoBehaviourPunCallbacks : MonoBehaviour
	{
		public virtual void OnEnable() => PhotonNetwork.AddCallbackTarget(this);

		public virtual void OnDisable() => PhotonNetwork.RemoveCallbackTarget(this);

		public virtual void OnConnectedToMaster() { }
		public virtual void OnDisconnected(DisconnectCause cause) { }
		public virtual void OnJoinedLobby() { }
		public virtual void OnLeftLobby() { }
		public virtual void OnRoomListUpdate(List<RoomInfo> roomList) { }
		public virtual void OnCreatedRoom() { }
		public virtual void OnCreateRoomFailed(short returnCode, string message) { }
		public virtual void OnJoinedRoom() { }
		public virtual void OnJoinRoomFailed(short returnCode, string message) { }
		public virtual void OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer) { }
		public virtual void OnPlayerLeftRoom(Photon.Realtime.Player otherPlayer) { }
		public virtual void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
		public virtual void OnPlayerPropertiesUpdate(Photon.Realtime.Player targetPlayer, Hashtable changedProps) { }
	}
}
