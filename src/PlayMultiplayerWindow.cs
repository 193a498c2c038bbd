/*
 * Shows a lobby of public multiplayer games and lets the player join one by selecting its row or
 * typing a game id, or move on to hosting or continuing a game. Opening the window resets the
 * network connection and waits for it to be ready before the first list refresh. After that,
 * Update polls the public game list about once a second. Each refresh compares the rooms' GameID
 * values with those drawn last time, and it rebuilds the pooled rows only when that set has
 * changed.
 */
using MiroRix.Network;
using MiroRix.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PlayMultiplayerWindow : ProjectRomeWindow
{
   public class MultiplayerMenuWindowParams : WindowParams
   {
      public bool isQueuedGame;
   }

   [Header("Public Games")]
   public Transform joinRowHolder;
   public GameObject fetchingGrp;
   public GameObject noGamesGrp;

   [Header("Join")]
   public Button joinBtn;
   public TMP_InputField joinNameIpt;

   /// <summary>
   /// GameID values of the rooms drawn at the last rebuild. It is filled from a hash set, so it
   /// holds no duplicates, and the equality test in RefreshPublic relies on that.
   /// </summary>
   private List<string> currentRoomGameIds = new List<string>();
   /// <summary>
   /// Scratch set reused on each refresh to collect the current GameID values. It is cleared at the
   /// start of every pass that gets past the received check.
   /// </summary>
   private HashSet<string> newRoomGameIdHash = new HashSet<string>();

   private bool isSettingToggles;

   /// <summary>
   /// Counts unscaled seconds since the last refresh, so polling keeps running while game time is
   /// paused or slowed.
   /// </summary>
   private float refreshTimer;

   void ClearRows()
   {
      // Returns every pooled public-game row to the pool. It is used both before a rebuild and
      // when the window is destroyed.
      ResourceSingleton<AssetPoolManager>.Instance.ResetItems<PlayMultiplayerPublicGameRowUI>();
   }

   void DoBack()
   {
      // Drops the lobby connection opened in ProcessOpen before going back to the multiplayer
      // menu.
      GameNetworkManager.instance.Disconnect();
      WindowManager.instance.OpenWindow<MultiplayerMenuWindow>();
   }

   protected override void OnRightClick()
   {
      DoBack();
   }

   protected override IEnumerator ProcessOpen(WindowParams parameters)
   {
      // Any earlier connection is torn down first, so each opening starts from a fresh
      // initialisation for the "us" region.
      GameNetworkManager.instance.Disconnect();
      GameNetworkManager.instance.InitialiseNetwork("us");
      if (!GameNetworkManager.instance.IsConnectionInitialised())
      {
         // Yields one frame at a time until the connection is ready. There is no timeout, so the
         // window stays in its opening step for as long as initialisation takes.
         while (!GameNetworkManager.instance.IsConnectionInitialised())
         {
            yield return null;
         }
      }

      // If the public list has not arrived yet, this draws nothing and the fetching group stays
      // visible; the polling in Update draws the list later.
      RefreshAll();

      yield return base.ProcessOpen(parameters);
   }

   public override void FinaliseDestroy()
   {
      ClearRows();
      // Flushes PlayerPrefs to disk when the window goes away.
      PlayerPrefs.Save();
      base.FinaliseDestroy();
   }

   void RefreshAll()
   {
      RefreshPublic();
   }

   void RefreshPublic()
   {
      // Until the first list arrives, the fetching indicator and the current rows are left
      // untouched.
      if (!GameNetworkManager.instance.HasReceivedPublicGames())
      {
         return;
      }

      fetchingGrp.SetActive(false);
      newRoomGameIdHash.Clear();

      // Rooms are keyed by their GameID property. Rooms without one are left out of the comparison
      // set, and rooms that share one count once.
      foreach (string gameId in GameNetworkManager.instance.GetPublicGames())
      {
         string scenarioName = GameNetworkManager.instance.GetPublicRoomProperty(gameId, "GameID");
         if (!string.IsNullOrEmpty(scenarioName))
         {
            newRoomGameIdHash.Add(scenarioName);
         }
      }

      // The sets match when their sizes agree and every old id is in the new set; because neither
      // side has duplicates, this is full set equality. For example, old {A, B} and new {A, C}
      // have equal counts, but B is missing, so the rows are rebuilt.
      bool isSame = true;
      if (newRoomGameIdHash.Count != currentRoomGameIds.Count)
      {
         isSame = false;
      }
      else
      {
         foreach (var gameId in currentRoomGameIds)
         {
            if (!newRoomGameIdHash.Contains(gameId))
            {
               isSame = false;
               break;
            }
         }
      }

      // This is set before the early return, so the empty notice follows the latest list even when
      // no rebuild happens.
      noGamesGrp.SetActive(newRoomGameIdHash.Count == 0);

      if (isSame)
      {
         return;
      }

      // Stores the new set so the next poll compares against it.
      currentRoomGameIds.Clear();
      foreach (var gameId in newRoomGameIdHash)
      {
         currentRoomGameIds.Add(gameId);
      }

      ClearRows();

      Debug.LogFormat("GameNetworkManager.instance.GetPublicGames(): {0}", GameNetworkManager.instance.GetPublicGames().Count);
      int rowCount = 0;
      // Rows are built from every public room, not only those counted in the hash set, and they
      // show each room's ScenarioName, Host and player count properties.
      foreach (string gameId in GameNetworkManager.instance.GetPublicGames())
      {
         string scenarioName = GameNetworkManager.instance.GetPublicRoomProperty(gameId, "ScenarioName");
         string host = GameNetworkManager.instance.GetPublicRoomProperty(gameId, "Host");
         string settings = GameNetworkManager.instance.GetPublicRoomProperty(gameId, "Settings");
         // A missing or non-numeric count leaves activePlayerCount at 0.
         int.TryParse(GameNetworkManager.instance.GetPublicRoomProperty(gameId, "ActivePlayerCount"), out var activePlayerCount);

         MultiplayerGameSettings decompressedSettings = new MultiplayerGameSettings();
         // The "Settings" property is expected to hold Base64; a room with a missing or malformed
         // value gets no row.
         byte[] settingsBytes;
         try
         {
            settingsBytes = System.Convert.FromBase64String(settings);
         }
         catch (System.FormatException)
         {
            continue;
         }
         catch (System.ArgumentNullException)
         {
            continue;
         }
         // Unpacks the decoded bytes, starting at offset 0, into the settings shown on the row.
         decompressedSettings.Deserialise(settingsBytes, 0);

         PlayMultiplayerPublicGameRowUI playMultiplayerPublicGameRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<PlayMultiplayerPublicGameRowUI>();
         playMultiplayerPublicGameRowUI.Init(gameId, scenarioName, host, activePlayerCount, decompressedSettings);
         playMultiplayerPublicGameRowUI.Activate(joinRowHolder);
         // Selecting a row routes to SelectPublicGame, which joins using that row's game name.
         playMultiplayerPublicGameRowUI.onSelect += SelectPublicGame;
         rowCount++;
      }
   }

   /// <summary>
   /// Opens the download-and-join window for the chosen row. The click is ignored while toggles are
   /// being set or while the network manager is busy.
   /// </summary>
   void SelectPublicGame(PlayMultiplayerPublicGameRowUI obj)
   {
      if (isSettingToggles)
      {
         return;
      }

      if (GameNetworkManager.instance.IsBusy())
      {
         return;
      }

      WindowManager.instance.OpenWindow<JoinMultiplayerDownloadingWindow>(new JoinMultiplayerDownloadingWindowParams
      {
         joinSource = MultiplayerManager.JoinSource.MultiplayerLobby,
         gameId = obj.gameName
      });
   }

   /// <summary>
   /// Joins by the id typed in the input field. Whitespace-only input is ignored, and the trimmed
   /// text is passed on, so "  X1 " joins "X1".
   /// </summary>
   void DoJoinGame()
   {
      if (GameNetworkManager.instance.IsBusy())
      {
         return;
      }

      if (string.IsNullOrEmpty(joinNameIpt.text.Trim()))
      {
         return;
      }

      WindowManager.instance.OpenWindow<JoinMultiplayerDownloadingWindow>(new JoinMultiplayerDownloadingWindowParams
      {
         joinSource = MultiplayerManager.JoinSource.MultiplayerLobby,
         gameId = joinNameIpt.text.Trim()
      });
   }

   protected override void Update()
   {
      base.Update();

      // Once more than one second has built up and neither guard blocks, the timer resets and the
      // public list is refreshed.
      refreshTimer += Time.unscaledDeltaTime;
      if (refreshTimer > 1.0f)
      {
         if (isSettingToggles)
         {
            return;
         }
         if (GameNetworkManager.instance.IsBusy())
         {
            return;
         }
         refreshTimer = 0.0f;
         RefreshPublic();
      }

      // Enter, from either key, joins only when this window is enabled, is on top and has focus on
      // the id field.
      if (isEnabled)
      {
         if (WindowManager.instance.GetCurrentWindow() == this)
         {
            if (EventSystem.current.currentSelectedGameObject == joinNameIpt.gameObject)
            {
               if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
               {
                  DoJoinGame();
               }
            }
         }
      }
   }

   public void ClickClose()
   {
      DoBack();
   }

   public void ClickJoinGame()
   {
      DoJoinGame();
   }

   public void ClickHostPublicGame()
   {
      // Public and private hosting open the same window and differ only in the isPrivate flag.
      WindowManager.instance.OpenWindow<HostMultiplayerMenuWindow>(new HostMultiplayerMenuWindow.Params
      {
         isPrivate = false,
      });
   }
   public void ClickHostPrivateGame()
   {
      WindowManager.instance.OpenWindow<HostMultiplayerMenuWindow>(new HostMultiplayerMenuWindow.Params
      {
         isPrivate = true,
      });
   }

   public void ClickContinueGame()
   {
      // Continuing opens the load window filtered to network saves.
      WindowManager.instance.OpenWindow<LoadGameWindow>(new LoadGameWindow.Params
      {
         sourceType = LoadGameWindow.SourceType.MultiplayerDefault,
         filterMode = LoadGameWindow.Params.FilterMode.Network,
      });
   }
}
