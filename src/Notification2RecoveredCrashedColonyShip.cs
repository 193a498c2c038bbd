/*
 * Reports that a crashed colony ship was recovered. It adds no data of its own, so only base
 * fields are serialised, and its icon is the crashed colony ship flora sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class Notification2RecoveredCrashedColonyShip : Notification2
{
    #region Overrides
    public override byte byteTypeId
    {
        get { return (byte) NotificationTypeId.RecoveredCrashedColonyShip; }
        set { }
    }
    #endregion

    public override Sprite GetIcon() {return IconManager.instance.GetSpriteIcon (FloraID.Crashed_Colony_Ship); }
		
    public override string ToString () { return "[Notification2RecoveredCrashedColonyShip]"; }
}
