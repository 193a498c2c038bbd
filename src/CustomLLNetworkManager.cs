/*
 * MonoBehaviour exposing a static instance field and no behaviour of its own.
 */
using ExitGames.Client.Photon;
using Photon.Pun;

public class CustomLLNetworkManager : BaseMonoBehaviour
{
	public static CustomLLNetworkManager instance;
}
