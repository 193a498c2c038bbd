/*
 * Shows a mod as a row whose toggle records whether it is among the user's last-selected mods.
 * Init presets the toggle from the user's saved state and sets the title to the mod id, and toggle
 * clicks write changes back to the user.
 */
using MiroRix.UI;
using DarkTonic.MasterAudio;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ModRowUI : AssetPoolItem
{
    public Toggle enabledTgl;
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI subtitleLbl;
    public TextMeshProUGUI timestampLbl;
    public TextMeshProUGUI versionLbl;

    private float lastClick;

    private bool isPresettingToggle;

    public ModEntry modEntry { get; private set; }

    public void Init(ModEntry modEntry)
    {
        this.modEntry = modEntry;
        bool isModSelected = ProjectRomeUser.me.IsModLastSelected(modEntry);
        // The flag makes ToggleMod ignore the change event that setting isOn fires, so presetting
        // from the saved state is not written back as a user toggle.
        isPresettingToggle = true;
        this.enabledTgl.isOn = isModSelected;
        isPresettingToggle = false;

        this.titleLbl.text = modEntry.id.ToString();
    }

	public override void Deactivate()
	{
		modEntry = null;

		base.Deactivate();
	}

	private void ToggleMod(bool isOn)
	{
		if (isPresettingToggle)
		{
			return;
		}

		ProjectRomeUser.me.ToggleLastSelectedMod(modEntry, isOn);
	}

	public void ClickToggle(bool isOn)
	{
		ToggleMod(isOn);
	}
}
