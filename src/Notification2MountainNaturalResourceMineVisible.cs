/*
 * Shows that a natural resource mine has become visible on a mountain, carrying the resource type
 * and an amount. The title and message templates from the base class get their placeholders filled
 * from these two fields, and the icon comes from the resource type. Serialise writes both fields
 * before the base data, and Deserialise must read them back in that same order.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class Notification2MountainNaturalResourceMineVisible : Notification2
{
    public NaturalResourceID naturalResourceTypeId;
    public int amount;

    #region Overrides
	
    public override byte byteTypeId
    {
        get { return (byte) NotificationTypeId.MountainNaturalResourceMineVisible; }
        set { }
    }
    #endregion
    #region Text Getting
    public override Sprite GetIcon() { return IconManager.instance.GetSpriteIcon(naturalResourceTypeId); }
    public override string GetTitle() { return base.GetTitle().Replace("<nr>", naturalResourceTypeId.ToName()); }
    public override string GetMessage() 
    {
    	return base.GetMessage ()
			.Replace ("<natres>", naturalResourceTypeId.ToName ())
			.Replace ("<amount>", "" + amount);
    }
    #endregion

    public override string ToString () { return "[Notification2MountainNaturalResourceMineVisible]"; }

    #region Serialisation
	/// <summary>
	/// Returns the offset just past all bytes written. Resource type comes first, then amount, then
	/// the base fields, matching Deserialise.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode (naturalResourceTypeId, buffer, offset);
		offset = DataEncoder.Encode (amount, buffer, offset);

		return base.Serialise (buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode (out naturalResourceTypeId, buffer, offset);
		offset = DataEncoder.Decode (out amount, buffer, offset);

		return base.Deserialise (buffer, offset);
	}
	#endregion
}
