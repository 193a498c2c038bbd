/*
 * Reports that research of a tech finished, storing only the tech type ahead of the base fields.
 * The tech type gives the icon and the research name in the message.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class Notification2TechResearchComplete : Notification2
{
    public TechID techTypeId;

    #region Overrides
    public override byte byteTypeId
    {
        get { return (byte) NotificationTypeId.TechResearchComplete; }
        set { }
    }
    public override Sprite GetIcon() { return IconManager.instance.GetSpriteIcon (techTypeId); }
    /// <summary>
    /// Wraps the tech name in &lt;res&gt; tags and the entity name from GetEntityName in &lt;bd&gt;
    /// tags, so "&lt;research&gt;" becomes "&lt;res&gt;" plus the tech name plus "&lt;/res&gt;".
    /// </summary>
    public override string GetMessage() { return base.GetMessage().Replace("<research>", "<res>"+ techTypeId.ToName() + "</res>").Replace("<building>", "<bd>" + GetEntityName() + "</bd>");}
    #endregion
		
    public override string ToString () { return "[Notification2TechResearchComplete]"; }

    #region Serialisation
    public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode (techTypeId, buffer, offset);

		return base.Serialise (buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode (out techTypeId, buffer, offset);

		return base.Deserialise (buffer, offset);
	}
    #endregion
}
