/*
 * Links one notification-history toggle to the section it stands for.
 */
using UnityEngine.UI;

public class NotificationHistoryPanelSectionToggleUI : BaseMonoBehaviour 
{
	public NotificationHistoryPanelUI.Section section;
	public Toggle mainTgl;
}
