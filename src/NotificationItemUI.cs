using TMPro;
using UnityEngine.UI;

/// <summary>
/// One notification row: icon, title and message; a click goes to what it is about. The row
/// redraws itself when the notification changes.
/// </summary>
public class NotificationItemUI : AssetPoolItem
{
    public Image iconImg;
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI messageLbl;

    private Notification2 notification;

    public void Init(Notification2 notification)
    {
        this.notification = notification;
        notification.onChanged += Refresh;
        Refresh();
    }

    public override void Deactivate()
    {
        if (notification != null)
        {
            notification.onChanged -= Refresh;
            notification = null;
        }

        base.Deactivate();
    }

    private void Refresh()
    {
        iconImg.sprite = notification.GetIcon();
        titleLbl.text = notification.GetTitle();
        messageLbl.text = notification.GetMessage();
    }

    public void ClickGoTo()
    {
        if (notification != null)
        {
            notification.GoToTarget();
        }
    }
}
