/*
 * Pooled toggle row for one help category. Init places it in the window's toggle group and labels
 * it, and Toggle raises onToggle with the stored category.
 */
using MiroRix.UI;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HelpWindowCategoryRowUI : AssetPoolItem
{
    public Toggle mainTgl;
    public TextMeshProUGUI mainLbl;

    private  HelpWindow.Category category;

    public event System.Action<HelpWindow.Category> onToggle;
    
    public void Init(HelpWindow.Category category, ToggleGroup toggleGrp) {
        mainTgl.group = toggleGrp;
        this.category = category;
        mainLbl.text = LocalizationManager.GetTranslation("Help_" + (int)category + "_Title");
    }

    public override void Deactivate()
    {
        base.Deactivate();
        // Dropping subscribers on release keeps a reused row from calling handlers left over from
        // an earlier draw.
        onToggle = null;
    }
    
    // INPUT /////////////////////////////////////////////////////////////////
    public void Toggle(bool isOn) {
        // Switching off, which a toggle group does to the previously selected row, raises no
        // event.
        if (!isOn) {
            return;
        }
        onToggle?.Invoke(category);
    }
}
