// Stand-in for ExitGames.Client.Photon's EventData and SendOptions: an event raised by a player in the room.
namespace ExitGames.Client.Photon
{
	public class EventData
	{
		public byte Code;
		public object CustomData;
		/// <summary>Actor number of the player who raised the event.</summary>
		public int Sender;
	}

	public struct SendOptions
	{
		public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };

		/// <summary>Loopback TCP delivers every event in order either way.</summary>
		public bool Reliability;
	}
}
