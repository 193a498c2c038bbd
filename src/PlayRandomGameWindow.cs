/*
 * Sets up and starts a single-player random map game from the user's stored map generation
 * settings, with an optional DLC1 choice. Opening the window resets the player list to one default
 * spec, fills the settings panel and syncs the DLC toggles. Confirming the panel starts the game.
 */
using MiroRix.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayRandomGameWindow : ProjectRomeWindow
{
   [Header("DLC Enabled")]
   public GameObject dlcEnabledGrp;
   public Toggle dlcEnabledOnTgl;
   public Toggle dlcEnabledOffTgl;
   public GameObject dlcLockedGrp;

   public RandomGamePanelUI randomGamePanelUI;

   /// <summary>
   /// Set once ProcessOpen has run; the DLC toggle handlers ignore events that arrive before that.
   /// </summary>
   private bool hasOpened;
   
   void DoClose()
   {
      WindowManager.instance.OpenWindow<MainMenuWindow>();
   }

   void DoPlay()
   {
      // The terrain generation version is forced to 0 before every launch. The DLC flag passed to
      // the game comes from the On toggle, not from the stored setting.
      ProjectRomeUser.me.mapGenerationSettings.terrainGenVersion = 0;
      CoreManager.instance.PlayRandomGame(ProjectRomeUser.me.mapGenerationSettings, "", true, null, dlcEnabledOnTgl.isOn);
   }

   protected override void Enable()
   {
      randomGamePanelUI.onConfirm += RandomGamePanelUI_onConfirm;
      // Subscribed here and removed in Disable, so an installation change redraws the DLC toggles
      // only while the window is enabled.
      ProjectRomeUser.onInstallationsChanged += ProjectRomeUserOnonInstallationsChanged;
      base.Enable();
   }

   protected override void Disable()
   {
      randomGamePanelUI.onConfirm -= RandomGamePanelUI_onConfirm;
      ProjectRomeUser.onInstallationsChanged -= ProjectRomeUserOnonInstallationsChanged;
      base.Disable();
   }

   private void RandomGamePanelUI_onConfirm()
   {
      DoPlay();
   }

   private void ProjectRomeUserOnonInstallationsChanged()
   {
      RefreshDLC1();
   }

   void RefreshDLC1()
   {
      // If DLC1 is not active, both groups are hidden. If it is active and owned, the choice is
      // shown. If it is active but not owned, the locked group is shown.
      dlcEnabledGrp.SetActive(ResourceSingleton<ProjectRomeSettings>.Instance.IsDLC1Active() && ProjectRomeUser.me.HasDLC1());
      dlcLockedGrp.SetActive(ResourceSingleton<ProjectRomeSettings>.Instance.IsDLC1Active() && !ProjectRomeUser.me.HasDLC1());

      var is1On = ResourceSingleton<ProjectRomeSettings>.Instance.IsDLC1Active() && ProjectRomeUser.me.HasDLC1() && ProjectRomeUser.me.mapGenerationSettings.isDLC1Enabled;
      // The toggle is on only when DLC1 is active, owned and enabled in the settings. Setting it
      // without notify keeps the click handlers from writing the value back.
      dlcEnabledOnTgl.SetIsOnWithoutNotify(is1On);
      dlcEnabledOffTgl.SetIsOnWithoutNotify(!is1On);
   }

   protected override IEnumerator ProcessOpen(WindowParams parameters)
   {
      ProjectRomeUser.me.VerifyLastSelectedMods();

      MapGenerationSettings mapGenerationSettings = ProjectRomeUser.me.mapGenerationSettings;
      {
         // Replaces any earlier player list with exactly one default player spec.
         List<MapGenerationSettings.PlayerSpec> playerSpecs = new List<MapGenerationSettings.PlayerSpec>();
         playerSpecs.Add(new MapGenerationSettings.PlayerSpec());
         mapGenerationSettings.playerSpecs = playerSpecs;
      }

      randomGamePanelUI.Init(ProjectRomeUser.me.mapGenerationSettings, false);
      RefreshDLC1();
      hasOpened = true;

      return base.ProcessOpen(parameters);
   }

   protected override void OnRightClick()
   {
      DoClose();
   }

   void SetDLC1Enabled(bool isOn)
   {
      ProjectRomeUser.me.mapGenerationSettings.isDLC1Enabled = isOn;     
   }

   public void ClickClose()
   {
      DoClose();
   }

   public void OnClickDLC1EnabledOn(bool isOn)
   {
      // Only the toggle being switched on acts, so a change that turns one toggle off and the
      // other on writes the setting once.
      if (!isOn || !hasOpened)
      {
         return;
      }
      SetDLC1Enabled(true);
   }

   public void OnClickDLC1EnabledOff(bool isOn)
   {
      if (!isOn || !hasOpened)
      {
         return;
      }
      SetDLC1Enabled(false);
   }
}
