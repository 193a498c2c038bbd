/*
 * Binds the game-controls options screen to the settings stored on ProjectRomeUser.me. On open,
 * ProcessOpen copies each stored value into its on/off toggle pair, slider or label without
 * raising change events, then clears isSettingToggles so later user input is handled. Each UI
 * callback writes one setting back through a ProjectRomeUser.me Change method. Where a label or
 * toggle shows derived state, the callback then calls the matching OnRefresh method to redraw it.
 * Campaign unlock and reset actions go through a confirmation alert, and back or right-click
 * returns to OptionsWindow.
 */
using System;
using System.Collections;
using MiroRix.UI;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class GameControlsWindow : ProjectRomeWindow
{
  [Header("Free Road Post Placement")]
  public Toggle freeRoadPostPlacementOnTgl;
  public Toggle freeRoadPostPlacementOffTgl;
  [Header("Eight Speed")]
  public Toggle eightSpeedOnTgl;
  public Toggle eightSpeedOffTgl;
  [Header("Edge Pan")]
  public Toggle edgePanOnTgl;
  public Toggle edgePanOffTgl;
  public Slider edgePanSensitivitySld;
  public TMPro.TextMeshProUGUI edgePanSensitivityValueLbl;
  public TMPro.TextMeshProUGUI edgePanSensitivityTitleLbl;
  [Header("Middle Mouse")]
  public Toggle mousePanRotateSwappedTgl;
  public Toggle middleMouseInvertXOnTgl;
  public Toggle middleMouseInvertXOffTgl;
  public Toggle middleMouseInvertYOnTgl;
  public Toggle middleMouseInvertYOffTgl;
  [Header("Zoom")]
  public Toggle zoomInvertOnTgl;
  public Toggle zoomInvertOffTgl;
  public Slider zoomSensitivitySld;
  public TMPro.TextMeshProUGUI zoomSensitivityLbl;
  [Header("UI Text Scale")]
  public Toggle uiTextScaleNormalTgl;
  public Toggle uiTextScaleLargeTgl;
  [Header("UI Aspect Lock")]
  public Toggle uiAspectLockWidthTgl;
  public Toggle uiAspectLockHeightTgl;
  public Toggle tickDisplayedOnTgl;
  public Toggle tickDisplayedOffTgl;
  [Header("Auto-Save")]
  public Button autoSaveIntervalDecBtn;
  public TMPro.TextMeshProUGUI autoSaveIntervalValueLbl;
  public Button autoSaveIntervalIncBtn;
  public Button autoSaveCountDecBtn;
  public TMPro.TextMeshProUGUI autoSaveCountValueLbl;
  public Button autoSaveCountIncBtn;
  [Header("Username")]
  public GameObject usernameGrp;
  public TMPro.TextMeshProUGUI usernameLbl;
  /// <summary>
  /// Guards every toggle handler: while true, the handlers return without writing settings. It
  /// starts true so that events raised before ProcessOpen finishes are ignored. The refresh methods
  /// also raise it briefly while they assign isOn, which notifies listeners.
  /// </summary>
  private bool isSettingToggles = true;

  /// <summary>
  /// Shared by right-click and the close button; leaving always goes back to OptionsWindow.
  /// </summary>
  private void DoBack()
  {
    WindowManager.instance.OpenWindow<OptionsWindow>();
  }

  protected override void OnRightClick() => DoBack();

  /// <summary>
  /// Each toggle pair gets opposite values so that exactly one of them shows as on.
  /// SetIsOnWithoutNotify keeps the loaded values from calling the handlers back into
  /// ProjectRomeUser.me.
  /// </summary>
  protected override IEnumerator ProcessOpen(WindowParams parameters)
  {
    this.freeRoadPostPlacementOnTgl.SetIsOnWithoutNotify(ProjectRomeUser.me.hasFreeRoadPostPlacement);
    this.freeRoadPostPlacementOffTgl.SetIsOnWithoutNotify(!ProjectRomeUser.me.hasFreeRoadPostPlacement);
    this.eightSpeedOnTgl.SetIsOnWithoutNotify(ProjectRomeUser.me.hasEightSpeed);
    this.eightSpeedOffTgl.SetIsOnWithoutNotify(!ProjectRomeUser.me.hasEightSpeed);
    this.edgePanOnTgl.SetIsOnWithoutNotify(ProjectRomeUser.me.isEdgePanEnabled);
    this.edgePanOffTgl.SetIsOnWithoutNotify(!ProjectRomeUser.me.isEdgePanEnabled);
    // The slider value is assigned before OnRefreshEdgePan runs because the label text is built
    // from the slider's current value, not from the stored setting.
    this.edgePanSensitivitySld.value = ProjectRomeUser.me.edgePanSensitivityFactor;
    this.OnRefreshEdgePan();
    this.middleMouseInvertXOnTgl.SetIsOnWithoutNotify(ProjectRomeUser.me.isMiddleMouseInvertedX);
    this.middleMouseInvertXOffTgl.SetIsOnWithoutNotify(!ProjectRomeUser.me.isMiddleMouseInvertedX);
    this.middleMouseInvertYOnTgl.SetIsOnWithoutNotify(ProjectRomeUser.me.isMiddleMouseInvertedY);
    this.middleMouseInvertYOffTgl.SetIsOnWithoutNotify(!ProjectRomeUser.me.isMiddleMouseInvertedY);
    this.zoomInvertOnTgl.SetIsOnWithoutNotify(ProjectRomeUser.me.isZoomInverted);
    this.zoomInvertOffTgl.SetIsOnWithoutNotify(!ProjectRomeUser.me.isZoomInverted);
    this.zoomSensitivitySld.value = ProjectRomeUser.me.zoomSensitivityFactor;
    this.OnRefreshZoom();
    // These two refresh methods assign isOn directly, so they set isSettingToggles around the
    // assignment themselves and leave it false when they return.
    this.OnRefreshUITextScaleToggles();
    this.OnRefreshAspectLockToggles();
    this.tickDisplayedOnTgl.SetIsOnWithoutNotify(ProjectRomeUser.me.isTickDisplayed);
    this.tickDisplayedOffTgl.SetIsOnWithoutNotify(!ProjectRomeUser.me.isTickDisplayed);
    this.OnRefreshAutoSaveInterval();
    this.OnRefreshAutoSaveCount();
    this.OnRefreshUsername();
    // Only from this point do user clicks on the toggles reach the stored settings.
    this.isSettingToggles = false;
    return base.ProcessOpen(parameters);
  }

  public override void FinaliseDestroy() => base.FinaliseDestroy();

  /// <summary>
  /// Greys the sensitivity title and value when edge pan is off, and formats the slider value with
  /// one decimal, e.g. 1.5 shows as "x1.5" and 2 as "x2.0".
  /// </summary>
  private void OnRefreshEdgePan()
  {
    this.edgePanSensitivityTitleLbl.color = !ProjectRomeUser.me.isEdgePanEnabled ? Color.gray : Color.white;
    this.edgePanSensitivityValueLbl.color = !ProjectRomeUser.me.isEdgePanEnabled ? Color.gray : Color.white;
    this.edgePanSensitivityValueLbl.text = "x" + this.edgePanSensitivitySld.value.ToString("0.0");
  }

  /// <summary>
  /// Uses the same "x" plus one-decimal format as the edge-pan label.
  /// </summary>
  private void OnRefreshZoom() => this.zoomSensitivityLbl.text = "x" + this.zoomSensitivitySld.value.ToString("0.0");

  /// <summary>
  /// Writes the setting first, then re-reads it into both toggles, so the pair shows whatever
  /// ProjectRomeUser.me actually stored.
  /// </summary>
  private void UpdateUITextScale(bool isLarge)
  {
    ProjectRomeUser.me.ChangeUITextScale(isLarge);
    this.OnRefreshUITextScaleToggles();
  }

  private void OnRefreshUITextScaleToggles()
  {
    // Assigning isOn fires onValueChanged, which would otherwise re-enter the text-scale handlers
    // while the pair is being redrawn.
    this.isSettingToggles = true;
    this.uiTextScaleNormalTgl.isOn = !ProjectRomeUser.me.isUITextScaleLarge;
    this.uiTextScaleLargeTgl.isOn = ProjectRomeUser.me.isUITextScaleLarge;
    this.isSettingToggles = false;
  }

  /// <summary>
  /// Forwards isOn to ProjectRomeUser.me.ChangeUIAspectLockHeight, then redraws both toggles from
  /// isUIAspectMatchWidth. The toggles therefore show the stored state rather than the state that
  /// was clicked.
  /// </summary>
  private void UpdateUIAspectLockWidth(bool isOn)
  {
    ProjectRomeUser.me.ChangeUIAspectLockHeight(isOn);
    this.OnRefreshAspectLockToggles();
  }

  /// <summary>
  /// The width toggle mirrors isUIAspectMatchWidth and the height toggle shows its inverse.
  /// </summary>
  private void OnRefreshAspectLockToggles()
  {
    this.isSettingToggles = true;
    this.uiAspectLockWidthTgl.isOn = ProjectRomeUser.me.isUIAspectMatchWidth;
    this.uiAspectLockHeightTgl.isOn = !ProjectRomeUser.me.isUIAspectMatchWidth;
    this.isSettingToggles = false;
  }

  private void OnRefreshAutoSaveInterval()
  {
    // int.MaxValue marks auto-save as disabled, so the label shows the translated "Off" text
    // instead of a number.
    if (ProjectRomeUser.me.autoSaveInterval == int.MaxValue)
    {
      this.autoSaveIntervalValueLbl.text = LocalizationManager.GetTranslation("Off");
    }
    else
    {
      // Otherwise the interval number is inserted into the localized AutoSaveLength pattern; e.g.
      // an interval of 5 fills that pattern with "5".
      string translation = LocalizationManager.GetTranslation("AutoSaveLength");
      this.autoSaveIntervalValueLbl.text = ReusableData.FormatString<string>(translation, ProjectRomeUser.me.autoSaveInterval.ToString());
    }
  }

  private void OnRefreshAutoSaveCount()
  {
    // The count is shown as a plain number with no localization.
    this.autoSaveCountValueLbl.text = ProjectRomeUser.me.autoSaveCount.ToString();
  }

  private void OnRefreshUsername()
  {
    // On the Steam platform the username row is hidden. Every other platform shows the row with
    // the current user name.
    if (ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Steam)
    {
      this.usernameGrp.SetActive(false);
    }
    else
    {
      this.usernameGrp.SetActive(true);
      this.usernameLbl.text = ProjectRomeUser.me.name;
    }
  }

  /// <summary>
  /// The edge-pan on and off handlers both route here, so the sensitivity labels grey or brighten
  /// right after the setting changes.
  /// </summary>
  private void ChangeEdgePan(bool isOn)
  {
    ProjectRomeUser.me.ChangeEdgePan(isOn);
    this.OnRefreshEdgePan();
  }

  /// <summary>
  /// The inversion changes need no redraw, because the toggles already show the clicked state.
  /// </summary>
  private void ChangeMiddleMouseInvertX(bool isOn) => ProjectRomeUser.me.ChangeMiddleMouseInvertedX(isOn);

  private void ChangeMiddleMouseInvertY(bool isOn) => ProjectRomeUser.me.ChangeMiddleMouseInvertedY(isOn);

  private void ChangeZoomInvert(bool isOn) => ProjectRomeUser.me.ChangeZoomInverted(isOn);

  [UsedImplicitly]
  public void ClickClose() => this.DoBack();

  [UsedImplicitly]
  public void OnEightSpeedOnChanged(bool isOn)
  {
    // Each on/off pair reports to two handlers. The toggle turning on passes true and writes the
    // setting; its partner turning off passes false and is ignored, so one click changes the
    // setting once.
    if (!isOn || this.isSettingToggles)
      return;
    ProjectRomeUser.me.ChangeEightSpeed(true);
  }

  [UsedImplicitly]
  public void OnEightSpeedOffChanged(bool isOn)
  {
    if (!isOn || this.isSettingToggles)
      return;
    ProjectRomeUser.me.ChangeEightSpeed(false);
  }

  [UsedImplicitly]
  public void OnFreeRoadPostPlacementOnChanged(bool isOn)
  {
    if (!isOn || this.isSettingToggles)
      return;
    ProjectRomeUser.me.ChangeFreeRoadPostPlacement(true);
  }

  [UsedImplicitly]
  public void OnFreeRoadPostPlacementOffChanged(bool isOn)
  {
    if (!isOn || this.isSettingToggles)
      return;
    ProjectRomeUser.me.ChangeFreeRoadPostPlacement(false);
  }

  [UsedImplicitly]
  public void OnEdgePanOnChanged(bool isOn)
  {
    if (!isOn || this.isSettingToggles)
      return;
    this.ChangeEdgePan(true);
  }

  [UsedImplicitly]
  public void OnEdgePanOffChanged(bool isOn)
  {
    if (!isOn || this.isSettingToggles)
      return;
    this.ChangeEdgePan(false);
  }

  /// <summary>
  /// Slider handlers have no isSettingToggles guard. Every value change, including one raised by
  /// assigning the slider in ProcessOpen, is written to the user settings and the label is
  /// refreshed.
  /// </summary>
  [UsedImplicitly]
  public void OnEdgeSensitivityFactorChanged(float val)
  {
    ProjectRomeUser.me.ChangeEdgePanSensitivityFactor(val);
    this.OnRefreshEdgePan();
  }

  [UsedImplicitly]
  public void OnMiddleMouseInvertedXOnChanged(bool isOn)
  {
    if (!isOn || this.isSettingToggles)
      return;
    this.ChangeMiddleMouseInvertX(true);
  }

  [UsedImplicitly]
  public void OnMiddleMouseInvertedXOffChanged(bool isOn)
  {
    if (!isOn || this.isSettingToggles)
      return;
    this.ChangeMiddleMouseInvertX(false);
  }

  [UsedImplicitly]
  public void OnMiddleMouseInvertedYOnChanged(bool isOn)
  {
    if (!isOn || this.isSettingToggles)
      return;
    this.ChangeMiddleMouseInvertY(true);
  }

  [UsedImplicitly]
  public void OnMiddleMouseInvertedYOffChanged(bool isOn)
  {
    if (!isOn || this.isSettingToggles)
      return;
    this.ChangeMiddleMouseInvertY(false);
  }

  [UsedImplicitly]
  public void OnZoomInvertOnChanged(bool isOn)
  {
    if (!isOn || this.isSettingToggles)
      return;
    this.ChangeZoomInvert(true);
  }

  [UsedImplicitly]
  public void OnZoomInvertOffChanged(bool isOn)
  {
    if (!isOn || this.isSettingToggles)
      return;
    this.ChangeZoomInvert(false);
  }

  [UsedImplicitly]
  public void OnZoomSensitivityFactorChanged(float val)
  {
    ProjectRomeUser.me.ChangeZoomSensitivityFactor(val);
    this.OnRefreshZoom();
  }

  [UsedImplicitly]
  public void OnUITextScaleNormalToggled(bool isOn)
  {
    if (!isOn || this.isSettingToggles)
      return;
    this.UpdateUITextScale(false);
  }

  [UsedImplicitly]
  public void OnUITextScaleLargeToggled(bool isOn)
  {
    if (!isOn || this.isSettingToggles)
      return;
    this.UpdateUITextScale(true);
  }

  [UsedImplicitly]
  public void OnUIAspectLockWidthToggled(bool isOn)
  {
    if (!isOn || this.isSettingToggles)
      return;
    this.UpdateUIAspectLockWidth(true);
  }

  [UsedImplicitly]
  public void OnUIAspectLockHeightToggled(bool isOn)
  {
    if (!isOn || this.isSettingToggles)
      return;
    this.UpdateUIAspectLockWidth(false);
  }

  [UsedImplicitly]
  public void OnTickDisplayedOnToggled(bool isOn)
  {
    if (!isOn || this.isSettingToggles)
      return;
    ProjectRomeUser.me.ChangeTickDisplayed(true, true);
  }

  [UsedImplicitly]
  public void OnTickDisplayedOffToggled(bool isOn)
  {
    if (!isOn || this.isSettingToggles)
      return;
    ProjectRomeUser.me.ChangeTickDisplayed(false, true);
  }

  [UsedImplicitly]
  public void OnAutoSaveIntervalDecreased()
  {
    // The label is read back from the stored value rather than computed here, so it shows whatever
    // ChangeAutoSaveInterval kept after the step of -1, including the int.MaxValue off state.
    ProjectRomeUser.me.ChangeAutoSaveInterval(-1);
    this.OnRefreshAutoSaveInterval();
  }

  [UsedImplicitly]
  public void OnAutoSaveIntervalIncreased()
  {
    ProjectRomeUser.me.ChangeAutoSaveInterval(1);
    this.OnRefreshAutoSaveInterval();
  }

  [UsedImplicitly]
  public void OnAutoSaveCountDecreased()
  {
    // As with the interval, the label shows the count stored after the step rather than a locally
    // computed number.
    ProjectRomeUser.me.ChangeAutoSaveCount(-1);
    this.OnRefreshAutoSaveCount();
  }

  [UsedImplicitly]
  public void OnAutoSaveCountIncreased()
  {
    ProjectRomeUser.me.ChangeAutoSaveCount(1);
    this.OnRefreshAutoSaveCount();
  }

  [UsedImplicitly]
  public void OnChangeUsername()
  {
    // Opens the username editor tagged with SourceType.Options as its source.
    WindowManager.instance.OpenWindow<SetUsernameWindow>(new SetUsernameWindowParams()
    {
      sourceType = SetUsernameWindow.SourceType.Options
    });
  }

  [UsedImplicitly]
  public void ClickCampaignUnlockAll()
  {
    // The unlock runs only from the alert's yesAction, so nothing changes until the player accepts
    // the GameControls_UnlockAllWarning prompt.
    WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams()
    {
      showBackgroundFade = true,
      message = LocalizationManager.GetTranslation("GameControls_UnlockAllWarning"),
      yesAction = () =>
      {
        ProjectRomeUser.me.UnlockAll();
      }
    });
  }

  [UsedImplicitly]
  public void ClickCampaignResetProgress()
  {
    // Progress is cleared only from the alert's yesAction, after the player accepts the
    // GameControls_ResetWarning prompt.
    WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams()
    {
      showBackgroundFade = true,
      message = LocalizationManager.GetTranslation("GameControls_ResetWarning"),
      yesAction = () =>
      {
        ProjectRomeUser.me.ClearCampaignProgress();
      }
    });
  }

  [UsedImplicitly]
  public void ClickDLC1UnlockAll()
  {
    // Shows the DLC1 warning text; the confirmed action calls the same
    // ProjectRomeUser.me.UnlockAll as the campaign button.
    WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams()
    {
      showBackgroundFade = true,
      message = LocalizationManager.GetTranslation("GameControls_UnlockAllDLC1Warning"),
      yesAction = () =>
      {
        ProjectRomeUser.me.UnlockAll();
      }
    });
  }

  [UsedImplicitly]
  public void ClickDLC1ResetProgress()
  {
    // Shows the DLC1 reset warning; the confirmed action calls the same ClearCampaignProgress as
    // the campaign reset.
    WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams()
    {
      showBackgroundFade = true,
      message = LocalizationManager.GetTranslation("GameControls_ResetDLC1Warning"),
      yesAction = () =>
      {
        ProjectRomeUser.me.ClearCampaignProgress();
      }
    });
  }
}
