/*
 * Checks that a mod folder written by hand changes the codex of a new game, that broken mod JSON
 * is logged while the game still starts, that the exported base codex reads back as a mod
 * unchanged, and that workshop mods and maps can be published, subscribed and played.
 * WriteLumberjackMod builds a mod from the base codex export, and ChooseMods ticks rows in the
 * random-game mod browser, which fills the profile's last selected mod ids. Local mods are chosen
 * by folder name, workshop ones by "**WS_" plus their published id. Each test's finally block
 * clears the chosen mods, deletes what it wrote and returns to the main menu, so the next test in
 * the "Game" collection starts from a clean state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiroRix.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Steamworks;
using UnityEngine;
using Xunit;

/// <summary>
/// Mods (local folders applied to the codex of a new game) and the workshop (publish, browse, subscribe, play).
/// </summary>
[Collection("Game")]
public class ModsTests
{
	/// <summary>A mod folder written by hand: meta.json and one building taken from the base codex export, changed.</summary>
	static string WriteLumberjackMod(string root, string id, float time, int logs)
	{
		// A fresh codex is exported to CodexExport/buildings.json under persistentDataPath. The
		// hut is copied from that file, so the mod's entry keeps every field the export has and
		// only time and costs differ.
		Codex codex = new Codex();
		codex.Init();
		codex.ExportDefaultToJson();
		JObject export = JObject.Parse(File.ReadAllText(Path.Combine(Application.persistentDataPath, "CodexExport", "buildings.json")));
		// typeId is held in the JSON as a number, so both sides are compared as int.
		JObject hut = (JObject)export["buildings"].First(b => (int)b["typeId"] == (int)BuildingID.Lumberjack_Hut);
		// Json.NET's "$type" value begins with the class name, so a prefix match finds the LEVEL_1
		// construction component.
		JObject construction = (JObject)hut["ageComponentsDict"]["LEVEL_1"].First(c => ((string)c["$type"]).StartsWith(nameof(BuildingConstructionDataInfo)));
		construction["time"] = time;
		// The costs are replaced with a single entry. For example, logs = 1 gives one LOGS cost of
		// quantity 1, which is what LocalModChangesTheCodexOfANewGame asserts.
		construction["costs"] = new JArray(new JObject { ["itemTypeId"] = (int)ItemID.LOGS, ["quantity"] = logs });

		string dir = Path.Combine(root, id);
		Directory.CreateDirectory(dir);
		// The title equals the id, so a test can check that the active mod's name matches its id.
		File.WriteAllText(Path.Combine(dir, "meta.json"), "{\"title\":\"" + id + "\",\"description\":\"test\",\"version\":\"1.0\",\"versionBundle\":1}");
		// The buildings array holds only the changed hut, so every other building keeps its base
		// definition.
		File.WriteAllText(Path.Combine(dir, "buildings.json"), new JObject { ["buildings"] = new JArray(hut) }.ToString());
		return dir;
	}

	static BuildingConstructionDataInfo LumberjackConstruction(Codex codex)
	{
		BuildingInfo info = codex.GetByTypeId<BuildingInfo>(EntityInfo.Type.BUILDING, (byte)BuildingID.Lumberjack_Hut);
		// Returns the first BuildingConstructionDataInfo found across the age lists of the hut's
		// info.
		return info.ageComponentsDict.Values.SelectMany(list => list).OfType<BuildingConstructionDataInfo>().First();
	}

	/// <summary>The mod browser of the random-game window, refreshed: the rows toggled on become the player's mods.</summary>
	static void ChooseMods(params string[] uniqueIds)
	{
		// The refresh makes the browser read the mod folders again, so a folder written just
		// before shows up as a row.
		Harness.Click("MainMenuWindow.ClickRandomGame", "RandomGamePanelUI.ClickChooseMods", "ModBrowserWindow.ClickRefresh");
		foreach (string uid in uniqueIds)
		{
			ModBrowserManageRowUI row = UnityEngine.Object.FindObjectsOfType<ModBrowserManageRowUI>()
				.First(r => r.isActiveAndEnabled && r.modEntry != null && r.modEntry.GetUniqueId() == uid);
			row.ClickActiveToggle(true);
			// Each toggle is allowed to finish before the next row is looked up.
			Program.RunUntilIdle(Harness.MaxFrames);
		}
		Harness.Click("ModBrowserWindow.ClickClose");
	}

	static void ClearChosenMods()
	{
		// The profile's list is emptied and saved, so later random games start with no mods.
		ProjectRomeUser.me.GetLastSelectedModIds().Clear();
		ProjectRomeUser.me.Save();
	}

	[Fact]
	public void LocalModChangesTheCodexOfANewGame()
	{
		Harness.ToMainMenu();
		// The mod's hut takes 7 seconds and costs 1 log, values no base entry is expected to have.
		string dir = WriteLumberjackMod(ResourceSingleton<ModManager>.Instance.GetLocalModDirectory(), "test_cheap_lumberjack", 7f, 1);
		// A map generation spec that gives no fish amount: the map is made with the default fish spec.
		File.WriteAllText(Path.Combine(dir, "map_generation.json"), "{\"fishAmountTypeDict\":{}}");
		try
		{
			ChooseMods("test_cheap_lumberjack");
			Assert.Contains("test_cheap_lumberjack", ProjectRomeUser.me.GetLastSelectedModIds());
			Harness.Click("RandomGamePanelUI.ClickConfirm");

			Assert.Equal(CoreManager.Mode.GAMEPLAY, CoreManager.instance.mode);
			Assert.Empty(Harness.LogicExceptions);
			Game game = Game.instance;
			BuildingConstructionDataInfo modded = LumberjackConstruction(game.codex);
			Assert.Equal(7f, modded.time);
			Assert.Equal(ItemID.LOGS, modded.costs.Single().itemTypeId);
			Assert.Equal(1, modded.costs.Single().quantity);
			Assert.Contains(game.activeModInstances, m => m.id == "test_cheap_lumberjack" && m.name == "test_cheap_lumberjack");
			// The save keeps the base codex as its creation codex and the mods that change it.
			Assert.NotEqual(7f, LumberjackConstruction(game.creationCodex).time);
			// A save made from the modded game must still record the active mod.
			SaveGame save = ResourceSingleton<SaveGameManager>.Instance.CreateSaveGame(game, "mods_test");
			Assert.Contains(save.activeModInstances, m => m.id == "test_cheap_lumberjack");
		}
		finally
		{
			ClearChosenMods();
			// The folder is removed recursively. ToMainMenu then leaves gameplay for the next
			// test.
			Directory.Delete(dir, true);
			Harness.ToMainMenu();
		}
	}

	[Fact]
	public void BrokenModJsonIsReportedAndTheGameStillStarts()
	{
		Harness.ToMainMenu();
		string dir = Path.Combine(ResourceSingleton<ModManager>.Instance.GetLocalModDirectory(), "test_broken_mod");
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "meta.json"), "{\"title\":\"Broken\",\"version\":\"1.0\",\"versionBundle\":1}");
		// The buildings file ends in the middle of an object, so deserialising it throws.
		File.WriteAllText(Path.Combine(dir, "buildings.json"), "{\"buildings\":[{\"typeId\":3,\"ageComponentsDict\":{");
		try
		{
			ChooseMods("test_broken_mod");
			Harness.Click("RandomGamePanelUI.ClickConfirm");

			// The failure is only logged: Harness.Errors holds a "#MOD# ***** Processing failed"
			// line naming JsonSerializationException.
			Assert.Contains(Harness.Errors, e => e.StartsWith("#MOD# ***** Processing failed") && e.Contains("JsonSerializationException"));
			Assert.Equal(CoreManager.Mode.GAMEPLAY, CoreManager.instance.mode);
			// The hut keeps its base construction time of 5 because the broken mod changed
			// nothing.
			Assert.Equal(5f, LumberjackConstruction(Game.instance.codex).time);
		}
		finally
		{
			ClearChosenMods();
			Directory.Delete(dir, true);
			Harness.ToMainMenu();
		}
	}

	/// <summary>
	/// The exported base codex, read back as a mod and exported again, gives the same files: the export has the names
	/// and shapes ModEntry reads. (player.json is left out: Json.NET adds the file's priorities to the list PlayerInfo
	/// starts with, so a mod's player.json lengthens it.)
	/// </summary>
	[Fact]
	public void ExportedBaseCodexReadsBackAsAModUnchanged()
	{
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickModManager", "ModsMenuWindow.ClickMyMods", "ModBrowserWindow.ClickExportBaseCodex");
		Assert.NotNull(Harness.Open<AlertWindow>());
		string export = Path.Combine(Application.persistentDataPath, "CodexExport");
		string dir = Path.Combine(ResourceSingleton<ModManager>.Instance.GetLocalModDirectory(), "test_export");
		Directory.CreateDirectory(dir);
		// Every exported file, meta.json included, is copied into the mod folder, overwriting any
		// earlier copy.
		foreach (string file in Directory.GetFiles(export)) File.Copy(file, Path.Combine(dir, Path.GetFileName(file)), true);
		try
		{
			// The refresh lets GetLocalMod find the new folder.
			ResourceSingleton<ModManager>.Instance.RefreshMods();
			ModEntry mod = ResourceSingleton<ModManager>.Instance.GetLocalMod("test_export");
			Codex modded = new Codex();
			modded.Init();
			// Errors are cleared first, so the assert below counts only errors raised by
			// ProcessContent.
			Harness.Errors.Clear();
			mod.ProcessContent(modded);
			Assert.Empty(Harness.Errors);
			// This export overwrites CodexExport. The loop below therefore compares the mod
			// folder's copy of the first export with the export of the modded codex.
			modded.ExportDefaultToJson();

			// meta.json is skipped because it describes the mod rather than codex content.
			foreach (string file in Directory.GetFiles(dir).Where(f => f.EndsWith(".json") && !f.EndsWith("meta.json") && !f.EndsWith("player.json")))
				Assert.True(File.ReadAllText(file) == File.ReadAllText(Path.Combine(export, Path.GetFileName(file))), Path.GetFileName(file) + " differs");
		}
		finally
		{
			Directory.Delete(dir, true);
			ResourceSingleton<ModManager>.Instance.RefreshMods();
			Harness.ToMainMenu();
		}
	}

	[Fact]
	public void PublishedModIsBrowsedSubscribedAndPlayed()
	{
		Harness.ToMainMenu();
		ModManager modManager = ResourceSingleton<ModManager>.Instance;
		string dir = WriteLumberjackMod(modManager.GetLocalModDirectory(), "test_workshop_mod", 9f, 2);
		// An id of 0 means nothing was published, so the finally block skips unsubscribing.
		ulong id = 0;
		try
		{
			// Publish from the player's own mods.
			Harness.Click("MainMenuWindow.ClickModManager", "ModsMenuWindow.ClickMyMods", "ModBrowserWindow.ClickRefresh", "ModBrowserWindow.ClickMyMods(true)");
			ModBrowserLocalRowUI localRow = UnityEngine.Object.FindObjectsOfType<ModBrowserLocalRowUI>().First(r => r.isActiveAndEnabled && r.modEntry.id == "test_workshop_mod");
			localRow.ClickToggle(true);
			Harness.Click("ModBrowserLocalModPanelUI.ClickPublish", "AlertWindow.ClickYes");
			Assert.NotNull(Harness.Open<PublishingModWindow>());
			// Publishing writes the workshop id as text into PublishedFileId.txt in the mod
			// folder.
			id = ulong.Parse(File.ReadAllText(Path.Combine(dir, "PublishedFileId.txt")));
			Harness.Click("PublishingModWindow.ClickOK", "ModBrowserWindow.ClickClose");

			// Browse the workshop and subscribe: the item is installed and listed as a workshop mod.
			Harness.Click("ModsMenuWindow.ClickModBrowser", "ModBrowserWindow.ClickWorkshop(true)");
			ModBrowserWorkshopRowUI workshopRow = UnityEngine.Object.FindObjectsOfType<ModBrowserWorkshopRowUI>()
				.First(r => r.isActiveAndEnabled && r.workshopModEntryDetails.m_nPublishedFileId.m_PublishedFileId == id);
			Assert.Equal("test_workshop_mod", workshopRow.workshopModEntryDetails.m_rgchTitle);
			workshopRow.ClickToggle(true);
			Harness.Click("ModBrowserWorkshopModPanelUI.ClickSubscribe");
			// Subscribing must leave the item installed and listed among the workshop mods.
			Assert.True(ResourceSingleton<WorkshopManager>.Instance.CheckItemState(id, EItemState.k_EItemStateInstalled));
			Assert.Contains(modManager.GetWorkshopMods(), m => m.workshopPublishedFileId == id);
			Harness.Click("ModBrowserWindow.ClickClose", "ModsMenuWindow.ClickClose");

			// Play a new game with the subscribed copy.
			ChooseMods("**WS_" + id);
			Harness.Click("RandomGamePanelUI.ClickConfirm");
			Assert.Equal(CoreManager.Mode.GAMEPLAY, CoreManager.instance.mode);
			// The 9 seconds come from the published mod, so this proves the subscribed copy was
			// applied.
			Assert.Equal(9f, LumberjackConstruction(Game.instance.codex).time);
			Assert.Contains(Game.instance.activeModInstances, m => m.id == "**WS_" + id);
		}
		finally
		{
			ClearChosenMods();
			if (id != 0) ResourceSingleton<WorkshopManager>.Instance.UnsubscribeItem(id);
			// A few frames let the unsubscribe go through before the local folder is deleted.
			Harness.Frames(3);
			Directory.Delete(dir, true);
			modManager.RefreshMods();
			Harness.ToMainMenu();
		}
	}

	[Fact]
	public void PublishedMapIsSubscribedAndPlayedInOneVisitToTheBrowser()
	{
		// A one-player map made in the editor and published.
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickMapEditor", "MapEditorMenuWindow.ClickNewScenario", "NewScenarioWindow.ClickCreateScenario",
			"MapEditorUI.OnTogglePlayersPanel(true)", "MapEditorPlayersPanelUI.ClickAddPlayer", "MapEditorPlayersPanelRowUI.ClickSetStartingLocation");
		// The added player's starting location is set to tile 60,60.
		Program.PointAtTile("60,60");
		Harness.Click("MapEditorUI.ClickMenu", "ScenarioMenuWindow.ClickSave", "SaveScenarioWindow.nameIpt=workshopmap", "SaveScenarioWindow.ClickSave");
		Harness.ToMainMenu();
		ScenarioFile file = ResourceSingleton<ScenarioManager>.Instance.GetUserScenarioFiles().First(f => f.filename == "workshopmap.colonistsmap");
		// After the publish finishes, file.publishedFileId holds the id the browser rows are
		// matched against.
		ResourceSingleton<WorkshopManager>.Instance.PublishMap(file, 0, "");
		Program.RunUntilIdle(Harness.MaxFrames);
		ulong id = file.publishedFileId;
		try
		{
			// Browse, subscribe and play without leaving the browser.
			Harness.Click("MainMenuWindow.ClickCustomMaps", "ScenarioBrowserWindow.SetSearchType_All(true)");
			// Selecting the row makes it the panel's current map, which the subscribe and play
			// clicks then act on.
			UnityEngine.Object.FindObjectsOfType<ScenarioBrowserRowUI>().First(r => r.isActiveAndEnabled && r.scenarioDetails.m_nPublishedFileId.m_PublishedFileId == id).Select();
			Harness.Click("ScenarioBrowserPanel.ClickSubscribe", "ScenarioBrowserPanel.ClickPlay");
			Assert.Equal(CoreManager.Mode.GAMEPLAY, CoreManager.instance.mode);
			Assert.Empty(Harness.LogicExceptions);
		}
		finally
		{
			ResourceSingleton<WorkshopManager>.Instance.UnsubscribeItem(id);
			Harness.Frames(3);
			// Only the local map file is removed; the workshop item was unsubscribed just above.
			File.Delete(Path.Combine(file.rootDirectory, file.filename));
			Harness.ToMainMenu();
		}
	}

	/// <summary>A map's child item that is gone from the workshop: the download window shows its error and reports failure
	/// instead of waiting on; the resubscribe window passes over a mod that is gone and closes.</summary>
	[Fact]
	public void AWorkshopItemThatIsGoneEndsTheDownloadAndResubscribeWindows()
	{
		Harness.ToMainMenu();
		bool? downloaded = null;
		// completeFunc stores the success flag, so downloaded stays null until the window reports
		// a result.
		WindowManager.instance.OpenWindowOverlay<DownloadingWorkshopItemChildrenWindow>(new DownloadingWorkshopItemChildrenWindowParams
		{
			publishedFileId = 998, childrenFileIds = new List<ulong> { 999 }, completeFunc = success => downloaded = success,
		});
		var window = Harness.Open<DownloadingWorkshopItemChildrenWindow>();
		// Polls up to 50 times at 0.1 s each, about 5 seconds, until the error group shows.
		for (int i = 0; i < 50 && !window.errorGrp.activeSelf; i++) Program.WaitFor("0.1");
		Assert.True(window.errorGrp.activeSelf);
		Harness.Click("DownloadingWorkshopItemChildrenWindow.ClickOK");
		// Comparing with false tells a reported failure apart from null, which would mean no
		// report came.
		Assert.Equal(false, downloaded);

		WindowManager.instance.OpenWindowOverlay<ResubscribingModsWindow>(new ResubscribingModsWindow.Params { workshopIds = new List<ulong> { 999 } });
		// Waits the same way for the resubscribe window to close by itself.
		for (int i = 0; i < 50 && Harness.Open<ResubscribingModsWindow>() != null; i++) Program.WaitFor("0.1");
		Assert.Null(Harness.Open<ResubscribingModsWindow>());
		Assert.Empty(Harness.Exceptions);
		Harness.ToMainMenu();
	}
}
