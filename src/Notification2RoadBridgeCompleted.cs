/*
 * Reports that a road bridge was finished. It stores nothing beyond the base fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class Notification2RoadBridgeCompleted : Notification2
{
    #region Overrides
    public override byte byteTypeId
    {
        get { return (byte) NotificationTypeId.RoadBridgeCompleted; }
        set { }
    }
    public override Sprite GetIcon() 
    {
        // Uses the bridge type's icon when the base entity is a RoadBridge, and falls back to the
        // base icon when the entity is missing or of another type.
        RoadBridge b = GetEntity() as RoadBridge;
        if (b != null)
        {
            return IconManager.instance.GetSpriteIcon(b.typeId);
        }
        else
        {
            return base.GetIcon();
        }
    }
    #endregion
		
    public override string ToString () { return "[Notification2RoadBridgeCompleted]"; }
}
