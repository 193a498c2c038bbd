/*
 * Lets the player pick the scenario for a sandbox game from the campaign, DLC1, user, workshop or
 * random-map lists. The choice is written into the SandboxGameSettings object handed over in the
 * window parameters. Opening the window picks a starting filter from those settings, and every
 * filter change clears the map generation settings and then redraws the pooled rows or shows the
 * random panel. Selecting a row or confirming the random panel fills in the type, scenario and
 * loaded data. It then opens the sandbox window, or the multiplayer window for a core scenario in
 * multiplayer mode.
 */
using MiroRix.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlaySandboxChooseScenarioWindowParams : WindowParams
{
   public SandboxGameSettings sandboxGameSettings;
   public bool multiplayer;
}

public class PlaySandboxChooseScenarioWindow : ProjectRomeWindow
{
   /// <summary>
   /// Selects which list DrawScenarios shows; each value matches one toggle.
   /// </summary>
   enum FilterType
   {
      Campaign,
      User,
      Workshop,
      Random,
      DLC1,
   }

   [Header("Rows")]
   public Toggle campaignTgl;
   public Toggle dlc1Tgl;
   public Toggle dlc1LockedTgl;
   public Toggle userMapsTgl;
   public Toggle workshopTgl;
   public Toggle randomTgl;

   [Header("Rows")]
   public Transform resolutionRowHolder;
   public GameObject togglesGrp;
   public GameObject scrollViewGrp;

   [Header("Random")]
   public GameObject randomGameGrp;
   public RandomGamePanelUI randomGamePanelUI;

   private FilterType filterType;
   /// <summary>
   /// Set in ProcessOpen. Every select and back handler reads it, so they rely on the window having
   /// been opened with these params.
   /// </summary>
   PlaySandboxChooseScenarioWindowParams param;

   void ClearRows()
   {
      ResourceSingleton<AssetPoolManager>.Instance.ResetItems<PlaySandboxChooseScenarioRowUI>();
   }

   /// <summary>
   /// Starts by returning all rows to the pool and hiding both the list and the random panel, so
   /// afterwards only the part for the current filter is visible.
   /// </summary>
   void DrawScenarios()
   {
      ClearRows();

      scrollViewGrp.SetActive(false);
      randomGameGrp.SetActive(false);

      if (filterType == FilterType.Campaign)
      {
         scrollViewGrp.SetActive(true);

         // The core list holds both base and DLC1 scenarios, and each branch keeps only its own
         // type.
         foreach (var scenarioGame in ResourceSingleton<ScenarioManager>.Instance.GetCoreScenarios())
         {
            if (scenarioGame.type != ScenarioGame.Type.Core)
            {
               continue;
            }

            PlaySandboxChooseScenarioRowUI playSandboxChooseScenarioRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<PlaySandboxChooseScenarioRowUI>();
            playSandboxChooseScenarioRowUI.Init(scenarioGame);
            playSandboxChooseScenarioRowUI.Activate(resolutionRowHolder);
            playSandboxChooseScenarioRowUI.onSelectCoreScenario += SelectCoreScenarioScenario;
         }
      }
      else if (filterType == FilterType.DLC1)
      {
         scrollViewGrp.SetActive(true);

         foreach (var scenarioGame in ResourceSingleton<ScenarioManager>.Instance.GetCoreScenarios())
         {
            if (scenarioGame.type != ScenarioGame.Type.Core_DLC1)
            {
               continue;
            }

            PlaySandboxChooseScenarioRowUI playSandboxChooseScenarioRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<PlaySandboxChooseScenarioRowUI>();
            playSandboxChooseScenarioRowUI.Init(scenarioGame);
            playSandboxChooseScenarioRowUI.Activate(resolutionRowHolder);
            playSandboxChooseScenarioRowUI.onSelectCoreScenario += SelectCoreScenarioScenario;
         }
      }
      else if (filterType == FilterType.User)
      {
         scrollViewGrp.SetActive(true);

         // User files are rescanned on each draw before they are listed.
         ResourceSingleton<ScenarioManager>.Instance.RefreshScenarios(ScenarioGame.Type.User);
         List<ScenarioFile> userScenarioFiles = ResourceSingleton<ScenarioManager>.Instance.GetUserScenarioFiles();
         // Comparing game2 to game1 sorts newest first, so timestamps 5 and 9 end up ordered 9,
         // then 5.
         userScenarioFiles.Sort((ScenarioFile game1, ScenarioFile game2) => game2.timestamp.CompareTo(game1.timestamp));

         foreach (var file in userScenarioFiles)
         {
            ScenarioGame scenarioGame = ResourceSingleton<ScenarioManager>.Instance.GetScenarioGameMeta(file);
            PlaySandboxChooseScenarioRowUI playSandboxChooseScenarioRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<PlaySandboxChooseScenarioRowUI>();
            playSandboxChooseScenarioRowUI.Init(scenarioGame);
            playSandboxChooseScenarioRowUI.Activate(resolutionRowHolder);
            playSandboxChooseScenarioRowUI.onSelectFile += SelectScenarioFile;
         }
      }
      else if (filterType == FilterType.Workshop)
      {
         scrollViewGrp.SetActive(true);

         ResourceSingleton<ScenarioManager>.Instance.RefreshScenarios(ScenarioGame.Type.Workshop);
         // The workshop list is copied before sorting, so only the copy's order changes.
         List<ScenarioFile> workshopScenarioFiles = new List<ScenarioFile>(ResourceSingleton<ScenarioManager>.Instance.GetWorkshopScenarioFiles());
         workshopScenarioFiles.Sort((ScenarioFile file1, ScenarioFile file2) => file2.timestamp.CompareTo(file1.timestamp));
         foreach (var file in workshopScenarioFiles)
         {
            PlaySandboxChooseScenarioRowUI playSandboxChooseScenarioRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<PlaySandboxChooseScenarioRowUI>();
            // Workshop rows are initialised from the file and its published file id rather than
            // from scenario metadata.
            playSandboxChooseScenarioRowUI.Init(file, file.publishedFileId);
            playSandboxChooseScenarioRowUI.Activate(resolutionRowHolder);
            playSandboxChooseScenarioRowUI.onSelectFile += SelectWorkshopScenarioFile;
         }
      }
      else if (filterType == FilterType.Random)
      {
         randomGameGrp.SetActive(true);
         
         // The random panel is filled from the user's stored map generation settings.
         randomGamePanelUI.Init(ProjectRomeUser.me.mapGenerationSettings, true);
      }
   }

   /// <summary>
   /// Core choices are identified by id alone: the root directory is cleared and no scenario is
   /// preloaded.
   /// </summary>
   void SelectCoreScenarioScenario(ScenarioID scenarioId)
   {
      param.sandboxGameSettings.scenarioGameType = ScenarioGame.Type.Core;
      param.sandboxGameSettings.scenarioId = scenarioId;
      param.sandboxGameSettings.scenarioRootDirectory = "";

      param.sandboxGameSettings.loadedScenario = null;

      // Only core selections branch on multiplayer; user, workshop and random choices go to the
      // sandbox window.
      if (param.multiplayer)
      {
         WindowManager.instance.OpenWindow<PlayMultiplayerWindow>();
      }
      else
      {
         WindowManager.instance.OpenWindow<PlaySandboxWindow>();
      }   
   }

   void SelectScenarioFile(ScenarioFile scenarioFile)
   {
      param.sandboxGameSettings.scenarioGameType = ScenarioGame.Type.User;
      param.sandboxGameSettings.scenarioFilename = scenarioFile.filename;
      param.sandboxGameSettings.scenarioRootDirectory = "";

      // User scenarios are loaded now, so the chosen file's contents travel in loadedScenario.
      param.sandboxGameSettings.loadedScenario = ResourceSingleton<ScenarioManager>.Instance.LoadScenarioGame(scenarioFile);

      WindowManager.instance.OpenWindow<PlaySandboxWindow>();
   }

   void SelectWorkshopScenarioFile(ScenarioFile scenarioFile)
   {
      param.sandboxGameSettings.scenarioGameType = ScenarioGame.Type.Workshop;
      param.sandboxGameSettings.scenarioFilename = scenarioFile.filename;
      // Unlike user files, workshop files keep their own root directory.
      param.sandboxGameSettings.scenarioRootDirectory = scenarioFile.rootDirectory;

      param.sandboxGameSettings.loadedScenario = ResourceSingleton<ScenarioManager>.Instance.LoadScenarioGame(scenarioFile);

      WindowManager.instance.OpenWindow<PlaySandboxWindow>();
   }
   public override void FinaliseDestroy()
   {
      ClearRows();
      base.FinaliseDestroy();
   }


   protected override void Enable()
   {
      randomGamePanelUI.onConfirm += RandomGamePanelUI_onConfirm;

      base.Enable();
   }

   protected override void Disable()
   {
      randomGamePanelUI.onConfirm -= RandomGamePanelUI_onConfirm;

      base.Disable();
   }

   private void RandomGamePanelUI_onConfirm()
   {
      // Random games take the user's settings with the terrain version reset to 0 and no loaded
      // scenario.
      ProjectRomeUser.me.mapGenerationSettings.terrainGenVersion = 0;
      param.sandboxGameSettings.mapGenerationSettings = ProjectRomeUser.me.mapGenerationSettings;
      param.sandboxGameSettings.loadedScenario = null;
      param.sandboxGameSettings.scenarioGameType = ScenarioGame.Type.Random;

      WindowManager.instance.OpenWindow<PlaySandboxWindow>();
   }

   protected override IEnumerator ProcessOpen(WindowParams parameters)
   {
      param = (PlaySandboxChooseScenarioWindowParams)parameters;

      togglesGrp.SetActive(true);

      dlc1Tgl.gameObject.SetActive(ResourceSingleton<ProjectRomeSettings>.Instance.IsDLC1Active() && ProjectRomeUser.me.HasDLC1());
      dlc1LockedTgl.gameObject.SetActive(ResourceSingleton<ProjectRomeSettings>.Instance.IsDLC1Active() && !ProjectRomeUser.me.HasDLC1());

      // The workshop filter is hidden on any platform other than Steam.
      if (ResourceSingleton<ProjectRomeSettings>.Instance.platformType != ProjectRomeSettings.PlatformType.Steam)
      {
         workshopTgl.gameObject.SetActive(false);
      }

      // Non-null map generation settings mean the last choice was random, so that check comes
      // before the scenario type. Any type not listed falls back to the campaign list.
      if (param.sandboxGameSettings.mapGenerationSettings != null)
      {
         randomTgl.isOn = true;
         ChangeFilter(FilterType.Random);
      }
      else if (param.sandboxGameSettings.scenarioGameType == ScenarioGame.Type.Workshop)
      {
         workshopTgl.isOn = true;
         ChangeFilter(FilterType.Workshop);
      }
      else if (param.sandboxGameSettings.scenarioGameType == ScenarioGame.Type.User)
      {
         userMapsTgl.isOn = true;
         ChangeFilter(FilterType.User);
      }
      else if (param.sandboxGameSettings.scenarioGameType == ScenarioGame.Type.Core_DLC1)
      {
         dlc1Tgl.isOn = true;
         ChangeFilter(FilterType.DLC1);
      }
      else
      {
         campaignTgl.isOn = true;
         ChangeFilter(FilterType.Campaign);
      }

      return base.ProcessOpen(parameters);
   }

   protected override void OnRightClick()
   {
      DoBack();
   }

   void DoBack()
   {
      // In multiplayer mode, back goes to the multiplayer window; otherwise it goes to the sandbox
      // window.
      if (param.multiplayer)
      {
         WindowManager.instance.OpenWindow<PlayMultiplayerWindow>();
      }
      else
      {
         WindowManager.instance.OpenWindow<PlaySandboxWindow>();
      }
   }

   void ChangeFilter(FilterType filterType)
   {
      this.filterType = filterType;
      
      // Clearing the settings here means only a confirmed random game leaves them set. Switching
      // to any list, Random included, discards an earlier random choice until the panel is
      // confirmed again.
      param.sandboxGameSettings.mapGenerationSettings = null;
      DrawScenarios();
   }

   public void ClickBack()
   {
      DoBack();
   }

   public void OnToggleFilterCampaign(bool isOn)
   {
      // Each filter handler acts only for the toggle that turned on, so a toggle turning off does
      // not trigger a redraw.
      if (!isOn)
      {
         return;
      }
      ChangeFilter(FilterType.Campaign);
   }

   public void OnToggleFilterDLC1(bool isOn)
   {
      if (!isOn)
      {
         return;
      }
      ChangeFilter(FilterType.DLC1);
   }

   public void OnToggleFilterUser(bool isOn)
   {
      if (!isOn)
      {
         return;
      }
      ChangeFilter(FilterType.User);
   }

   public void OnToggleFilterWorkshop(bool isOn)
   {
      if (!isOn)
      {
         return;
      }
      ChangeFilter(FilterType.Workshop);
   }

   public void OnToggleFilterRandom(bool isOn)
   {
      if (!isOn)
      {
         return;
      }
      ChangeFilter(FilterType.Random);
   }
}
