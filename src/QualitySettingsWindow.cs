/*
 * Drives a graphics-options window that shows the user's stored quality settings and writes any
 * change the player makes back through ProjectRomeUser.me. Player input flows from the public
 * Click* handlers, which act only on a toggle turning on, into private Update* methods that change
 * the user's setting and then re-sync the preset row. Refresh* methods read the user's values back
 * into the widgets. Two flags block the callbacks that fire while the code itself moves widgets,
 * so only real player input causes a write. ProcessOpen must finish before any input is accepted.
 */
using UnityEngine;
using MiroRix.UI;
using System.Collections;
using TMPro;
using UnityEngine.UI;

public class QualitySettingsWindow : ProjectRomeWindow
{
    /// <summary>
    /// The preset row uses level 0, 1 and 2 for low, medium and high, and -1 for custom.
    /// </summary>
    [Header("Quality Toggles")]
    public ToggleGroup toggleGroup;

    public Toggle lowQualityTgl;

    public Toggle mediumQualityTgl;

    public Toggle highQualityTgl;

    public Toggle customQualityTgl;

    [Header("Settings")]
    public Toggle shadowsOffTgl;

    public Toggle shadowsOnTgl;

    public ToggleGroup shadowResolutionToggleGrp;

    public TextMeshProUGUI shadowResolutionLbl;

    public Toggle shadowResolutionMediumTgl;

    public TextMeshProUGUI shadowResolutionMediumLbl;

    public Toggle shadowResolutionHighTgl;

    public TextMeshProUGUI shadowResolutionHighLbl;

    public Toggle shadowResolutionVeryHighTgl;

    public TextMeshProUGUI shadowResolutionVeryHighLbl;

    public Slider shadowDistanceSld;

    public TextMeshProUGUI shadowDistanceLbl;

    public TextMeshProUGUI shadowDistanceValueLbl;

    public Toggle depthOfFieldOnTgl;

    public Toggle depthOfFieldOffTgl;

    public Toggle vignetteOnTgl;

    public Toggle vignetteOffTgl;

    public Toggle ambientOcclusionOnTgl;

    public Toggle ambientOcclusionOffTgl;

    public Slider textureQualityValueSld;

    public TextMeshProUGUI textureQualityValueLbl;

    public Slider lodBiasValueSld;

    public TextMeshProUGUI lodBiasValueLbl;

    public Slider vSyncCountValueSld;

    public TextMeshProUGUI vSyncCountValueLbl;

    bool isSettingToggles = true; // Set to true at load and after settings set to false as part of ProcessOpen
    /// <summary>
    /// True only inside RefreshQualityToggles, so that Update* methods and ChangeQualityLevel
    /// ignore callbacks raised while the preset row is being set.
    /// </summary>
    bool isSettingQualityToggles = false;

    void DoBack()
    {
       WindowManager.instance.OpenWindow<OptionsWindow>();
    }

    override protected void OnRightClick()
    {
        DoBack();
    }

    /// <summary>
    /// The preset row is refreshed with force because isSettingToggles is still true here and would
    /// otherwise skip it. The preset group then stops allowing all-off, so one preset always stays
    /// selected. The guard is cleared only after every widget holds its stored value, and the base
    /// coroutine is returned, not run here.
    /// </summary>
    override protected IEnumerator ProcessOpen(WindowParams parameters)
    {
        RefreshQualityToggles(true);

        toggleGroup.allowSwitchOff = false;
        RefreshAll();

        isSettingToggles = false;

        return base.ProcessOpen(parameters);
    }

    public override void FinaliseDestroy()
    {
        // Writes pending PlayerPrefs to disk before the window is torn down.
        PlayerPrefs.Save();

        base.FinaliseDestroy();
    }

    void RefreshAll()
    {
        RefreshShadowQuality();        
        RefreshShadowResolution();
        RefreshShadowDistance();
        RefreshDepthOfField();
        RefreshAmbientOcclusion();
        RefreshVignette();
        RefreshLODBias();
        RefreshVSyncCount();
    }

    /// <summary>
    /// When shadows are disabled, the distance slider is locked here. The two refresh calls then
    /// redraw the resolution and distance controls from the newly stored quality.
    /// </summary>
    void UpdateShadowQuality(ShadowQuality shadowQuality)
    {
        if (isSettingToggles || isSettingQualityToggles)
        {
            return;
        }

        ProjectRomeUser.me.ChangeShadowQuality(shadowQuality, true);

        if (shadowQuality == ShadowQuality.Disable)
        {
            shadowResolutionToggleGrp.allowSwitchOff = false;
            shadowDistanceSld.interactable = false;
        }
        else
        {
            shadowResolutionToggleGrp.allowSwitchOff = true;
            shadowDistanceSld.interactable = true;
        }

        RefreshShadowResolution();
        RefreshShadowDistance();
    }

    void RefreshShadowQuality()
    {
        shadowsOffTgl.SetIsOnWithoutNotify(ProjectRomeUser.me.shadowQuality == ShadowQuality.Disable);
        // The on toggle matches only HardOnly. If the stored quality is All, neither toggle shows
        // as on.
        shadowsOnTgl.SetIsOnWithoutNotify(ProjectRomeUser.me.shadowQuality == ShadowQuality.HardOnly);
    }

    void UpdateShadowResolution(ShadowResolution shadowResolution)
    {
        if (isSettingToggles || isSettingQualityToggles)
        {
            return;
        }

        ProjectRomeUser.me.ChangeShadowResolution(shadowResolution, true);
    }

    /// <summary>
    /// When shadows are disabled, all three resolution toggles are forced off, greyed and made
    /// non-interactable, and the group allows all-off so that state is valid. A stored resolution
    /// with no toggle here, such as Low, also leaves all three off.
    /// </summary>
    void RefreshShadowResolution()
    {
        bool isEnabled = (ProjectRomeUser.me.shadowQuality != ShadowQuality.Disable);

        shadowResolutionLbl.color = isEnabled ? Color.white : Color.gray;

        shadowResolutionToggleGrp.allowSwitchOff = !isEnabled;

        shadowResolutionMediumTgl.SetIsOnWithoutNotify(isEnabled && ProjectRomeUser.me.shadowResolution == ShadowResolution.Medium);
        shadowResolutionMediumLbl.color = isEnabled ? Color.white : Color.gray;

        shadowResolutionHighTgl.SetIsOnWithoutNotify(isEnabled && ProjectRomeUser.me.shadowResolution == ShadowResolution.High);
        shadowResolutionHighLbl.color = isEnabled ? Color.white : Color.gray;

        shadowResolutionVeryHighTgl.SetIsOnWithoutNotify(isEnabled && ProjectRomeUser.me.shadowResolution == ShadowResolution.VeryHigh);
        shadowResolutionVeryHighLbl.color = isEnabled ? Color.white : Color.gray;

        shadowResolutionMediumTgl.interactable = isEnabled;
        shadowResolutionHighTgl.interactable = isEnabled;
        shadowResolutionVeryHighTgl.interactable = isEnabled;
    }

    void UpdateShadowDistance(float shadowDistance)
    {
        if (isSettingToggles || isSettingQualityToggles)
        {
            return;
        }

        // The label is rounded to a whole number, so 37.6 shows as "38".
        shadowDistanceValueLbl.text = Mathf.RoundToInt(shadowDistance).ToString();
     
        ProjectRomeUser.me.ChangeShadowDistance(shadowDistance, true);
    }

    /// <summary>
    /// Setting the slider value raises its change event. The guard makes UpdateShadowDistance
    /// return at once, so refreshing does not write the value back to the user.
    /// </summary>
    void RefreshShadowDistance()
    {
        isSettingToggles = true;

        shadowDistanceLbl.color = (ProjectRomeUser.me.shadowQuality != ShadowQuality.Disable) ? Color.white : Color.gray;
        shadowDistanceSld.value = ProjectRomeUser.me.shadowDistance;
        shadowDistanceSld.interactable = (ProjectRomeUser.me.shadowQuality != ShadowQuality.Disable);
        shadowDistanceValueLbl.color = (ProjectRomeUser.me.shadowQuality != ShadowQuality.Disable) ? Color.white : Color.gray;
        shadowDistanceValueLbl.text = Mathf.RoundToInt(ProjectRomeUser.me.shadowDistance).ToString();

        isSettingToggles = false;
    }

    void UpdateDepthOfField(bool isOn)
    {
        if (isSettingToggles || isSettingQualityToggles)
        {
            return;
        }

        // After the change, the preset row re-reads qualitySettingsLevel, so it shows whatever
        // level the user object now holds.
        ProjectRomeUser.me.ChangeIsDepthOfFieldEnabled(isOn, false, true);

        RefreshQualityToggles(false);
    }
    void RefreshDepthOfField()
    {
        isSettingToggles = true;

        depthOfFieldOnTgl.SetIsOnWithoutNotify(ProjectRomeUser.me.isDepthOfFieldEnabled);
        depthOfFieldOffTgl.SetIsOnWithoutNotify(!ProjectRomeUser.me.isDepthOfFieldEnabled);

        isSettingToggles = false;
    }

    void UpdateAmbientOcclusion(bool isOn)
    {
        if (isSettingToggles || isSettingQualityToggles)
        {
            return;
        }

        ProjectRomeUser.me.ChangeIsAmbientOcclusionEnabled(isOn, false, true);

        RefreshQualityToggles(false);
    }
    void RefreshAmbientOcclusion()
    {
        isSettingToggles = true;

        // Unlike depth of field, these assignments raise toggle events, and the guard set above
        // turns them into no-ops.
        ambientOcclusionOnTgl.isOn = ProjectRomeUser.me.isAmbientOcclusionEnabled;
        ambientOcclusionOffTgl.isOn = !ProjectRomeUser.me.isAmbientOcclusionEnabled;

        isSettingToggles = false;
    }

    void UpdateVignette(bool isOn)
    {
        if (isSettingToggles || isSettingQualityToggles)
        {
            return;
        }

        ProjectRomeUser.me.ChangeIsVignetteEnabled(isOn, false, true);

        RefreshQualityToggles(false);
    }
    void RefreshVignette()
    {
        isSettingToggles = true;

        vignetteOnTgl.isOn = ProjectRomeUser.me.isVignetteEnabled;
        vignetteOffTgl.isOn = !ProjectRomeUser.me.isVignetteEnabled;

        isSettingToggles = false;
    }

    void UpdateLODBias(float lodBias)
    {
        if (isSettingToggles || isSettingQualityToggles)
        {
            return;
        }

        ProjectRomeUser.me.ChangeLODBias(lodBias, true);
        // The label reads the stored bias, not the argument, so it shows any adjustment made while
        // storing. "0.0" gives one decimal, so 2 shows as "2.0" and 1.26 as "1.3".
        lodBiasValueLbl.text = ProjectRomeUser.me.lodBias.ToString("0.0");

        RefreshQualityToggles(false);
    }
    void RefreshLODBias()
    {
        isSettingToggles = true;

        lodBiasValueSld.value = ProjectRomeUser.me.lodBias;
        lodBiasValueLbl.text = ProjectRomeUser.me.lodBias.ToString("0.0");

        isSettingToggles = false;
    }

    void UpdateVSyncCount(int vSyncCount)
    {
        if (isSettingToggles || isSettingQualityToggles)
        {
            return;
        }

        ProjectRomeUser.me.ChangeVSyncCount(vSyncCount, true);
        // Like the LOD label, this shows the stored count rather than the value passed in.
        vSyncCountValueLbl.text = ProjectRomeUser.me.vsyncCount.ToString();
    }
    void RefreshVSyncCount()
    {
        isSettingToggles = true;
        // Assigning the slider raises its change event, which the guard makes UpdateVSyncCount
        // ignore.
        vSyncCountValueSld.value = ProjectRomeUser.me.vsyncCount;
        vSyncCountValueLbl.text = ProjectRomeUser.me.vsyncCount.ToString();

        isSettingToggles = false;
    }

    /// <summary>
    /// Returns if the preset row is being set by code. Otherwise the guard stays up while the user
    /// object changes level and every control is redrawn, so none of the redraw events write back.
    /// </summary>
    void ChangeQualityLevel(int newLevel)
    {
        if (isSettingQualityToggles)
        {
            return;
        }

        isSettingToggles = true;
        ProjectRomeUser.me.ChangeQualitySettingsLevel(newLevel, false);

        RefreshAll();

        isSettingToggles = false;
    }

    /// <summary>
    /// Skips while either guard is up unless forced. ProcessOpen forces it because isSettingToggles
    /// starts true.
    /// </summary>
    void RefreshQualityToggles(bool isForce = false)
    {
        if (isSettingQualityToggles || isSettingToggles)
        {
            if (!isForce)
            {
                return;
            }
        }

        Debug.LogFormat("ProjectRomeUser.me.qualitySettingsLevel: {0}", ProjectRomeUser.me.qualitySettingsLevel);

        isSettingQualityToggles = true;

        // Only 0, 1, 2 and -1 select a toggle. Any other level leaves the row as it was.
        // SetIsOnWithoutNotify fires no events, and the group turns off the previous preset.
        if (ProjectRomeUser.me.qualitySettingsLevel == 0)
        {
            lowQualityTgl.SetIsOnWithoutNotify(true);
        }
        else if (ProjectRomeUser.me.qualitySettingsLevel == 1)
        {
            mediumQualityTgl.SetIsOnWithoutNotify(true);
        }
        else if (ProjectRomeUser.me.qualitySettingsLevel == 2)
        {
            highQualityTgl.SetIsOnWithoutNotify(true);
        }
        else if (ProjectRomeUser.me.qualitySettingsLevel == -1)
        {
            customQualityTgl.SetIsOnWithoutNotify(true);
        }

        isSettingQualityToggles = false;
    }

    public void ClickClose()
    {
        DoBack();
    }
    public void ClickLowQuality()
    {
        // Each preset button passes its level, here 0, to ChangeQualityLevel.
        ChangeQualityLevel(0);
    }

    public void ClickMediumQuality()
    {
        ChangeQualityLevel(1);
    }

    public void ClickHighQuality()
    {
        ChangeQualityLevel(2);
    }

    public void ClickCustomQuality()
    {
        ChangeQualityLevel(-1);
    }

    public void ClickToggleShadows(bool isOn)
    {

    }

    /// <summary>
    /// A group raises an event for the toggle turning off as well as the one turning on. Returning
    /// on false means each change is applied once, by the newly selected toggle.
    /// </summary>
    public void ClickToggleShadowQualityOff(bool isOn)
    {
        if (isSettingToggles || !isOn)
        {
            return;
        }

        UpdateShadowQuality(ShadowQuality.Disable);

        RefreshQualityToggles(false);
    }

    public void ClickToggleShadowQualityHard(bool isOn)
    {
        if (isSettingToggles || !isOn)
        {
            return;
        }

        UpdateShadowQuality(ShadowQuality.HardOnly);

        RefreshQualityToggles(false);
    }

    public void ClickToggleShadowQualitySoft(bool isOn)
    {
        if (isSettingToggles || !isOn)
        {
            return;
        }

        // All selects soft shadows. RefreshShadowQuality then turns on neither the off nor the on
        // toggle for this level.
        UpdateShadowQuality(ShadowQuality.All);

        RefreshQualityToggles(false);
    }

    public void ClickToggleShadowResolutionMedium(bool isOn)
    {
        if (isSettingToggles || !isOn)
        {
            return;
        }

        // Resolution changes redraw no other control, because the resolution toggles already show
        // the choice. Only the preset row is re-read.
        UpdateShadowResolution(ShadowResolution.Medium);

        RefreshQualityToggles(false);
    }

    public void ClickToggleShadowResolutionHigh(bool isOn)
    {
        if (isSettingToggles || !isOn)
        {
            return;
        }

        UpdateShadowResolution(ShadowResolution.High);

        RefreshQualityToggles(false);
    }

    public void ClickToggleShadowResolutionVeryHigh(bool isOn)
    {
        if (isSettingToggles || !isOn)
        {
            return;
        }

        UpdateShadowResolution(ShadowResolution.VeryHigh);

        RefreshQualityToggles(false);
    }

    /// <summary>
    /// Sliders report every value while dragging. UpdateShadowDistance applies its own guard and,
    /// unlike the other settings, does not re-read the preset row.
    /// </summary>
    public void ClickUpdateShadowDistance(float shadowDistance)
    {
        UpdateShadowDistance(shadowDistance);
    }

    public void ClickUpdateDepthOfFieldOn(bool isOn)
    {
        if (isSettingToggles || !isOn)
        {
            return;
        }

        // Each on/off pair maps to one boolean: the on toggle passes true and the off toggle
        // passes false.
        UpdateDepthOfField(true);
    }

    public void ClickUpdateDepthOfFieldOff(bool isOn)
    {
        if (isSettingToggles || !isOn)
        {
            return;
        }

        UpdateDepthOfField(false);
    }

    public void ClickUpdateAmbientOcclusionOn(bool isOn)
    {
        if (isSettingToggles || !isOn)
        {
            return;
        }

        UpdateAmbientOcclusion(true);
    }

    public void ClickUpdateAmbientOcclusionOff(bool isOn)
    {
        if (isSettingToggles || !isOn)
        {
            return;
        }

        UpdateAmbientOcclusion(false);
    }

    public void ClickUpdateVignetteOn(bool isOn)
    {
        if (isSettingToggles || !isOn)
        {
            return;
        }

        UpdateVignette(true);
    }

    public void ClickUpdateVignetteOff(bool isOn)
    {
        if (isSettingToggles || !isOn)
        {
            return;
        }

        UpdateVignette(false);
    }

    public void ClickUpdateLODBias(float lodBias)
    {
        // UpdateLODBias re-reads the preset row itself, so this handler only forwards the value.
        UpdateLODBias(lodBias);
    }

    public void ClickUpdateVSyncCount(float vsyncCount)
    {
        // The slider gives a float, which is rounded to an int, so 1.6 becomes 2. The preset row
        // is re-read even when the guards made the update a no-op, and RefreshQualityToggles
        // applies the same guards itself.
        UpdateVSyncCount(Mathf.RoundToInt(vsyncCount));

        RefreshQualityToggles(false);
    }
}
