/*
 * Holds a player's name and actor number, with a readable ToString.
 */
using ExitGames.Client.Photon;

public class RoomPlayer
{
	public string name;

	public int actorNumber;

	public override string ToString()
	{
		return $"RoomPlayer - name: {name}, actorNumber: {actorNumber}";
	}
}
