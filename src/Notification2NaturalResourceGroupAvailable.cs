/*
 * Reports that a group of a natural resource is available, holding the resource type, a group id
 * and an amount. Icon, title and message come from the resource type and amount, while the group
 * id only travels through serialisation. On the wire the fields precede the base data in the order
 * resource type, group id, amount.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class Notification2NaturalResourceGroupAvailable : Notification2
{
    public NaturalResourceID naturalResourceTypeId;
    public int groupId;
    public int amount;

    #region Overrides

    public override byte byteTypeId
    {
        get { return (byte)NotificationTypeId.NaturalResourceGroupAvaliable; }
        set { }
    }
    #endregion
    #region Text Getting
    public override Sprite GetIcon() { return IconManager.instance.GetSpriteIcon(naturalResourceTypeId); }

    /// <summary>
    /// Stores the new amount, which the next GetMessage call puts in place of &lt;amount&gt;, then
    /// calls OnChanged.
    /// </summary>
    public void UpdateAmount(int newAmount)
    {
        amount = newAmount;
        OnChanged();
    }
    public override string GetTitle() { return base.GetTitle().Replace("<nr>", naturalResourceTypeId.ToName()); }
    public override string GetMessage()
    {
        return base.GetMessage()
            .Replace("<natres>", naturalResourceTypeId.ToName())
            .Replace("<amount>", "" + amount);
    }
    #endregion

    public override string ToString () { return "[Notification2NaturalResourceGroupAvailable]"; }

    #region Serialisation
	/// <summary>
	/// The write order here must stay identical to the read order in Deserialise, or every later
	/// field is decoded from the wrong bytes.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode (naturalResourceTypeId, buffer, offset);
		offset = DataEncoder.Encode (groupId, buffer, offset);
		offset = DataEncoder.Encode (amount, buffer, offset);

		return base.Serialise (buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode (out naturalResourceTypeId, buffer, offset);
		offset = DataEncoder.Decode (out groupId, buffer, offset);
		offset = DataEncoder.Decode (out amount, buffer, offset);

		return base.Deserialise (buffer, offset);
	}
	#endregion
}
