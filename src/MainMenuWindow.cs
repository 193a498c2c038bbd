/*
 * Main menu that decides which buttons and "new" badges are visible and routes each button click
 * to the window it opens. Visibility comes from build settings, DLC ownership, the dev-tools state
 * and what the user has already seen. RefreshContent recomputes it when the window opens and
 * whenever the user's installations change, while the dev-tools handler runs both at open and on
 * its toggle event. After opening, the menu consumes any pending multiplayer invite and restores a
 * stored vSync count. A group of test handlers probes how large a byte buffer can be allocated,
 * logging each attempt.
 */
using System;
using BestHTTP;
using MiroRix.Network;
using MiroRix.UI;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using Object = System.Object;

public class MainMenuWindow : ProjectRomeWindow
{
    /// <summary>
    /// PlayerPrefs key that holds 1 once the multiplayer intro has been shown; ClickMultiplayer
    /// reads and sets it.
    /// </summary>
    private string PP_MP_INTRO = "MainMenuWindow_PP_MP_INTRO_v2";
    public GameObject frontierNewGrp;
    public Button dlc1Btn;
    public Button dlc1LockedBtn;
    public Button customMapBtn;
    
    
    public Button loadAndReplayBtn;
    
    public Button multiplayerBtn;
    public GameObject multiplayerCoopNewGrp;
    
    public Button replayBtn;
    public GameObject replayLineGrp;
    public Button bugReportsBtn;
    
    public TextMeshProUGUI versionLbl;
    public TextMeshProUGUI testTxt;
    

    /// <summary>
    /// Both subscriptions are removed in Disable, so a disabled menu does not react to dev-tools or
    /// installation changes.
    /// </summary>
    protected override void Enable()
    {
        base.Enable();
        DevTools.onToggled += DevTools_onToggled;
        ProjectRomeUser.onInstallationsChanged += ProjectRomeUserOnonInstallationsChanged;
    }

    protected override void Disable()
    {
        base.Disable();
        DevTools.onToggled -= DevTools_onToggled;
        ProjectRomeUser.onInstallationsChanged -= ProjectRomeUserOnonInstallationsChanged;
    }
    
    /// <summary>
    /// Runs at open and on each toggle: bug reports follow the dev-tools state, while
    /// load-and-replay stays hidden either way.
    /// </summary>
    private void DevTools_onToggled(bool isOn)
    {
        loadAndReplayBtn.gameObject.SetActive(false); //NOT READY
        bugReportsBtn.gameObject.SetActive(isOn);
    }

    /// <summary>
    /// Recomputes every visibility rule when the user's installations change.
    /// </summary>
    private void ProjectRomeUserOnonInstallationsChanged()
    {
        RefreshContent();
    }
    
    protected override IEnumerator ProcessOpen(WindowParams parameters)
    {
        // Applies the current dev-tools state at open, so the buttons are right without waiting
        // for a toggle event.
        DevTools_onToggled(ResourceSingleton<DevTools>.Instance.isOn);
        RefreshContent();
        
        return base.ProcessOpen(parameters);
    }

    protected override void OnOpenComplete()
    {
        base.OnOpenComplete();

        // The invite is cleared before the alert is shown, so it is offered once and not again on
        // the next opening of the menu.
        if (ProjectRomeUser.me.TryGetMultiplayerInvite(out var inviteCode))
        {
            ProjectRomeUser.me.ClearMultiplayerInvite();
            WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams
            {
                message = ReusableData.FormatString(LocalizationManager.GetTranslation("MultiplayerInviteMainMenu"), inviteCode),
                yesAction = delegate
                {
                    void WTF()
                    {
                        WindowManager.instance.OpenWindow<JoinMultiplayerDownloadingWindow>(
                            new JoinMultiplayerDownloadingWindowParams
                            {
                                gameId = inviteCode
                            });
                    }
                    
                    // The close function is set before CloseSelf, so the downloading window opens
                    // with the invite code as its game id once this menu has closed.
                    SetCloseFunc(WTF);
                    CloseSelf();
                }
            });
        }
        
        // A value above -1 means a vSync count was stored earlier; it is applied and then reset to
        // -1 so the restore happens once.
        if (CoreManager.instance.prevVSyncCount > -1)
        {
            QualitySettings.vSyncCount = CoreManager.instance.prevVSyncCount;
            CoreManager.instance.prevVSyncCount = -1;
        }
    }
    

    private void RefreshContent()
    {
        versionLbl.text = ResourceSingleton<ProjectRomeSettings>.Instance.version;
        UIManager.instance.OnUpdateDebug();
        
        // When DLC1 is active, exactly one of the two DLC buttons shows: the playable one if the
        // user owns it, the locked one otherwise. Both hide when DLC1 is inactive.
        dlc1Btn.gameObject.SetActive(ResourceSingleton<ProjectRomeSettings>.Instance.IsDLC1Active() && ProjectRomeUser.me.HasDLC1());
        dlc1LockedBtn.gameObject.SetActive(ResourceSingleton<ProjectRomeSettings>.Instance.IsDLC1Active() && !ProjectRomeUser.me.HasDLC1());
        customMapBtn.gameObject.SetActive(ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Steam); //only steam for public release

        //DLC
        var latestFrontierId = CoreManager.instance.GetLatestActiveFrontierId();
        // With no active frontier the badge is hidden; otherwise it shows until the user's last
        // seen frontier id equals the latest one.
        if (latestFrontierId == null)
        {
            frontierNewGrp.SetActive(false);
        }
        else
        {
            frontierNewGrp.SetActive(ProjectRomeUser.me.lastSeenLatestFrontier != latestFrontierId);    
        }

        //Replays
        var shouldShowReplays = ResourceSingleton<DevTools>.Instance.isOn || ResourceSingleton<ProjectRomeSettings>.Instance.buildType != ProjectRomeSettings.BuildType.Freeware;
        // Replays show with dev tools on, or in any build type other than Freeware; the button and
        // its separator line share the flag.
        replayBtn.gameObject.SetActive(shouldShowReplays);
        replayLineGrp.SetActive(shouldShowReplays);
        
        //Multiplayer
        var mpShow = ResourceSingleton<ProjectRomeSettings>.Instance.isMultiplayerEnabled || ResourceSingleton<ProjectRomeSettings>.Instance.isMPCoop1Preview;
        multiplayerBtn.gameObject.SetActive(mpShow);
        // The coop badge needs a last seen version above 0 and below the settings version. A last
        // seen value of 0 keeps it hidden, while last seen 2 with latest 3 shows it.
        multiplayerCoopNewGrp.SetActive(ProjectRomeUser.me.lastSeenNewMultiplayerBundleCoopCampaignVersion > 0 && ProjectRomeUser.me.lastSeenNewMultiplayerBundleCoopCampaignVersion < ResourceSingleton<ProjectRomeSettings>.Instance.lastNewMultiplayerCoopCampaignBundleVersion);
        
        
        //Resync multiplayer
        if (GameNetworkManager.instance.IsConnected())
        {
            // Returning to the main menu drops any live connection to the game network.
            GameNetworkManager.instance.Disconnect();
        }
    }

    /// <summary>
    /// How TestSave grows the requested size after a failed attempt: INC adds 1 MB, DOUBLE doubles
    /// it.
    /// </summary>
    private enum Mode
    {
        INC,
        DOUBLE
    }
    /// <summary>
    /// Allocates a buffer of size bytes and has TestAlloc write 200 MB into it. When the buffer is
    /// too small the copy throws ArgumentException, and the size grows per mode before retrying.
    /// From 1 MB, DOUBLE fails up to 128 MB and succeeds at 256 MB, while INC succeeds after 199
    /// steps at exactly 200 MB. On success the written bytes are copied into a buffer of exactly
    /// that length, which is returned. An OutOfMemoryException, or size reaching int.MaxValue,
    /// returns null.
    /// </summary>
    private byte[] TestSave(Mode mode, int startSize)
    {
        var size = startSize;
        var finished = false;
        while (!finished && size < int.MaxValue)
        {
            try
            {
                Debug.Log("trying to save: " + size + ", mb:" + size / 1024f / 1024f);
                var buffer = new byte[size];
                var actaulSize = TestAlloc(buffer, 0);
                Debug.Log("_____yep: " + actaulSize + ", mb:" + actaulSize / 1024f / 1024f);
                
                GC.Collect();

                var buffer2 = new byte[actaulSize];
                Buffer.BlockCopy(buffer, 0, buffer2, 0, actaulSize);
                
                finished = true;
                return buffer2;
            }
            catch (ArgumentException) //too big?
            {
                switch (mode)
                {
                    case Mode.INC:
                        size += 1024 * 1024;
                        break;
                    case Mode.DOUBLE:
                        size *= 2;
                        break;
                }
                GC.Collect();
            }
            catch (OutOfMemoryException e) //out of memory!
            {
                Debug.LogError(e);
                break;
            }
        }

        return null;
    }

    /// <summary>
    /// Copies four zero-filled 50 MB arrays back to back into buffer starting at offset and returns
    /// the end offset, 200 MB when starting from 0. The copy throws if the buffer cannot hold them.
    /// </summary>
    private int TestAlloc(byte[] buffer, int offset)
    {
        var n = 4;
        while (n-- > 0)
        {
            var data = new byte[50 * 1024 * 1024];
            Buffer.BlockCopy(data, 0, buffer, offset, data.Length);
            offset += data.Length;
        }

        return offset;
    }

    private byte[] resizeBuffer;
    /// <summary>
    /// Holds the last buffer made by ClickTest1 or ClickNoTry, so that allocation stays reachable
    /// after the handler returns.
    /// </summary>
    private byte[] finalDataBuffer;
    
    public void ClickTest1()
    {
        Debug.Log("ClickTest1");
        // A single 300 MB allocation with no retry.
        finalDataBuffer = new byte[300 * 1024 * 1024];
    }

    public void ClickTestDouble()
    {
        Debug.Log("TestDouble");
        var inc = 1024 * 1024;
        
        TestSave(Mode.DOUBLE, inc);
    }

    public void ClickTestInc()
    {
        Debug.Log("TestInc");
        var inc = 1024 * 1024;
        
        TestSave(Mode.INC, inc);
    }
    
    public void ClickStartBigger()
    {
        Debug.Log("ClickStartBigger");
        // Starts at 260 MB, above the 200 MB that TestAlloc writes, so the first attempt succeeds
        // without growing.
        var startInMB = 260;
        var startInBytes = startInMB * 1024 * 1024;
        TestSave(Mode.INC,startInBytes);
    }
    
    public void ClickNoTry()
    {
        Debug.Log("ClickNoTry");
        // Starting at 210 MB, the else branch runs on the first pass. The 210 MB buffer takes the
        // 200 MB TestAlloc writes, that part is copied to finalDataBuffer and the loop ends. No
        // exception is caught here.
        var size = 210 * 1024 * 1024;
        bool finished = false;
        while (!finished && size < int.MaxValue)
        {
            Debug.Log("trying to save: " + size + ", mb:" + size / 1024f / 1024f);
            if (size < 210 * 1024 * 1024)
            {
                var data = new byte[size];
                size += 2 * 1024 * 1024;
            }
            else
            {
                var data = new byte[size];
                var actaulSize = TestAlloc(data, 0);

                Debug.Log("_____yep: " + actaulSize + ", mb:" + actaulSize / 1024f / 1024f);
                finalDataBuffer = new byte[actaulSize];
                Buffer.BlockCopy(data, 0, finalDataBuffer, 0, actaulSize);
                finished = true;
            }
        }
    }

    public void ClickRandomGame()
    {
        WindowManager.instance.OpenWindow<PlayRandomGameWindow>();
    }
    
    public void ClickNewGame()
    {
        WindowManager.instance.OpenWindow<PlayScenario3Window>(new PlayScenario3Window.PlayScenario3WindowParams
        {
            mode = PlayScenario3Window.Mode.Base
        });
    }
    
    public void ClickNewDLC1Game()
    {
        // Owners start a DLC1 scenario; others see the DLC1 overlay, the same one the locked
        // button opens.
        if (ProjectRomeUser.me.HasDLC1())
        {
            WindowManager.instance.OpenWindow<PlayScenario3Window>(new PlayScenario3Window.PlayScenario3WindowParams
            {
                mode = PlayScenario3Window.Mode.DLC1
            });
        }
        else
        {
            WindowManager.instance.OpenWindowOverlay<DLC1Window>();
        }
    }
    
    public void ClickDLC1Locked()
    {
        WindowManager.instance.OpenWindowOverlay<DLC1Window>();
    }

    public void ClickCustomMaps()
    {
        WindowManager.instance.OpenWindow<ScenarioBrowserWindow>();
    }
    
    public void ClickContinueGame()
    {
        CoreManager.instance.LoadGame(ResourceSingleton<SaveGameManager>.Instance.GetMostRecentSaveGameFile(), false);
    }

    public void ClickLoadGame()
    {
        WindowManager.instance.OpenWindow<LoadGameWindow>();
    }
    
    public void ClickBugReportsGame()
    {
        WindowManager.instance.OpenWindow<BugReportsWindow>();
    }
    
    public void ClickReplayGame()
    {
        WindowManager.instance.OpenWindow<ReplayGameWindow>();
    }

    public void ClickMyScenarios()
    {
        WindowManager.instance.OpenWindow<PlayScenarioWindow>(new PlayScenarioWindowParams
        {
            type = ScenarioGame.Type.User
        });
    }

    public void ClickSandbox()
    {
        WindowManager.instance.OpenWindow<PlaySandboxWindow>();
    }

    public void ClickMultiplayer()
    {
        // The first click shows the intro and sets the key, so later clicks open the multiplayer
        // menu directly.
        if (PlayerPrefs.GetInt(PP_MP_INTRO, 0) != 1)
        {
            WindowManager.instance.OpenWindow<MultiplayerIntroWindow>();
            PlayerPrefs.SetInt(PP_MP_INTRO, 1);
        }
        else
        {
            WindowManager.instance.OpenWindow<MultiplayerMenuWindow>();
        }
    }

    public void ClickMultiplayerLocked()
    {
        WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams
        {
            message = LocalizationManager.GetTranslation("MultiplayerLiveDate")
        });
    }
    
    public void ClickMultiplayerBeta()
    {
        WindowManager.instance.OpenWindow<MultiplayerBetaWindow>();
    }

    public void ClickChallenges()
    {
        WindowManager.instance.OpenWindow<ChallengesWindow>();
    }
    
    public void ClickFrontiers()
    {
        WindowManager.instance.OpenWindow<FrontiersWindow>();
    }

    public void ClickDownloadNewVersion()
    {
        Application.OpenURL("https://downloads.example/project-rome?secret=YOUR_DOWNLOAD_SECRET");
    }
    
    public void ClickPatchNotes()
    {
        CoreManager.instance.OpenHelp();
    }

    public void ClickDiscord()
    {
        CoreManager.instance.OpenDiscord();
    }

    public void ClickSoundtrack()
    {
        Application.OpenURL("https://soundtrack.example/album/the-colonists-original-game-soundtrack");
    }

    public void ClickMapEditor()
    {
        WindowManager.instance.OpenWindow<MapEditorMenuWindow>();
    }

    public void ClickModManager()
    {
        // Steam builds use the mods menu; other platforms open the mod browser on its
        // manage-my-mods page.
        if (ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Steam)
        {
            WindowManager.instance.OpenWindow<ModsMenuWindow>();
        }
        else
        {
            WindowManager.instance.OpenWindow<ModBrowserWindow>(new ModBrowserWindow.ModBrowserWindowParams
            {
                sourceType = ModBrowserWindow.SourceType.MainMenu,
                pageMode = ModBrowserWindow.PageMode.ManageMyMods
            });
        }
    }

    public void ClickOptions()
    {
        WindowManager.instance.OpenWindow<OptionsWindow>();
    }

    public void ClickCredits()
    {
        WindowManager.instance.OpenWindow<CreditsWindow>();
    }

    public void ClickQuit()
    {
        Application.Quit();
    }
}
