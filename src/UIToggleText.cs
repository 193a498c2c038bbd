/*
 * Keeps a label showing the localized "On" or "Off" text for the required sibling Toggle. The
 * label is set in Awake and on every value change.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using I2.Loc;

[RequireComponent(typeof(Toggle))]
public class UIToggleText : BaseMonoBehaviour
{
    Toggle toggle;
	[SerializeField]
	TextMeshProUGUI mainLbl;

    public void Awake()
    {
        toggle = GetComponent<Toggle>();
        Set(toggle.isOn);
        toggle.onValueChanged.AddListener(Set);
    }

    public void Set(bool active)
    {
		// The bool argument is ignored; the text always follows toggle.isOn.
		mainLbl.text = toggle.isOn ? LocalizationManager.GetTranslation("On") : LocalizationManager.GetTranslation("Off");
	}
}
