/*
 * Reports that a player contributed an item to team storage. Only the player's game id and the
 * item type are stored and serialised before the base fields. The player is looked up by id
 * whenever the message is built, and the item type supplies the icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class Notification2TeamStorageContribution : Notification2
{
    /// <summary>
    /// Game id of the contributor, stored as a raw byte and resolved only inside GetMessage.
    /// </summary>
    public byte playerId;
    public ItemID itemTypeId;

    #region Overrides
    public override byte byteTypeId
    {
        get { return (byte) NotificationTypeId.TeamStorageContribution; }
        set { }
    }
    /// <summary>
    /// ReusableData.FormatString gets the base template plus two arguments, the player's name and
    /// then the item name, in that order.
    /// </summary>
    public override string GetMessage() {return ReusableData.FormatString(base.GetMessage(), Game.instance.playerManager.GetPlayerByGameId(playerId).name, itemTypeId.ToName()); }
    public override Sprite GetIcon() { return IconManager.instance.GetSpriteIcon (itemTypeId); }
    #endregion
		
    public override string ToString () { return "[Notification2TeamStorageContribution]"; }

    #region Serialisation
    public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode (playerId, buffer, offset);
		offset = DataEncoder.Encode (itemTypeId, buffer, offset);

	    return base.Serialise(buffer, offset);
	}

    public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode (out playerId, buffer, offset);
		offset = DataEncoder.Decode (out itemTypeId, buffer, offset);

	    return base.Deserialise(buffer, offset);
	}
    #endregion
}
