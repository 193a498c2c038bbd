/// <summary>
/// Declares no members; it only takes on AssetPoolItem's inherited behaviour.
/// </summary>
public class PlayMultiplayerRoomPlayerRowSepUI : AssetPoolItem
{

}
