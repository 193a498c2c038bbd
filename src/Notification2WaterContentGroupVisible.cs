/*
 * Reports that a group of water content is visible, storing only the water content type ahead of
 * the base fields. The type gives the icon and the name that replaces <fish> in both title and
 * message.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class Notification2WaterContentGroupVisible : Notification2
{
    /// <summary>
    /// Only field of this notification; it drives the icon, title and message.
    /// </summary>
    public WaterContentID waterContentTypeId;

    #region Overrides
	
    public override byte byteTypeId
    {
        get { return (byte) NotificationTypeId.WaterContentGroupVisible; }
        set { }
    }
    #endregion
    #region Text Getting
    public override Sprite GetIcon() { return IconManager.instance.GetSpriteIcon(waterContentTypeId); }
    /// <summary>
    /// The same &lt;fish&gt; placeholder is filled in the title here and in the message below.
    /// </summary>
    public override string GetTitle() { return base.GetTitle().Replace("<fish>", waterContentTypeId.ToName()); }
    public override string GetMessage() 
    {
    	return base.GetMessage ()
			.Replace ("<fish>", waterContentTypeId.ToName ()); 
    }
    #endregion

    public override string ToString () { return "[Notification2WaterContentVisible]"; }
	
    #region Serialisation
	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode (waterContentTypeId, buffer, offset);

		return base.Serialise (buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode (out waterContentTypeId, buffer, offset);

		return base.Deserialise (buffer, offset);
	}
	#endregion
}
