// The start: does the engine's part and no more. It sets the data folders, runs the load-time statics, registers
// the scene builders, loads InitLoad and runs frames until the game is idle; each argument after the options is a
// click (Window.Method(args), Window.buttonField, Window[n].Method for the n-th one, Window.inputField=text, Window.dropdownField=entry, tile=x,y for the terrain, unit=Type[n] for a unit such as a boat, key=K for a key, or wait=Window.member for another player), delivered as the engine would, after which it prints what a
// person would see.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MiroRix.Network;
using MiroRix.UI;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
	const int IdleFrames = 90;

	public static int Main(string[] args)
	{
		string root = FindRoot();
		string data = Path.Combine(Directory.GetCurrentDirectory(), "data");
		int maxFrames = 20000;
		var clicks = new List<string>();
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--data") data = Path.GetFullPath(args[++i]);
			else if (args[i] == "--max-frames") maxFrames = int.Parse(args[++i]);
			else clicks.Add(args[i]);
		}

		Boot(root, data);
		RunUntilIdle(maxFrames);
		foreach (string click in clicks)
		{
			if (EngineLoop.quitRequested) break;
			Console.WriteLine("> " + click);
			if (click.StartsWith("frames="))
			{
				for (int n = int.Parse(click.Substring(7)); n > 0 && !EngineLoop.quitRequested; n--) EngineLoop.Frame();
			}
			else if (click.StartsWith("wait="))
			{
				WaitFor(click.Substring(5));
				RunUntilIdle(maxFrames);
			}
			else if (click.StartsWith("key="))
			{
				PressKey(click.Substring(4));
				RunUntilIdle(maxFrames);
			}
			else if (click.StartsWith("tile="))
			{
				PointAtTile(click.Substring(5));
				RunUntilIdle(maxFrames);
			}
			else if (click.StartsWith("unit="))
			{
				PointAtUnit(click.Substring(5));
				RunUntilIdle(maxFrames);
			}
			else
			{
				Click(click);
				RunUntilIdle(maxFrames);
			}
		}
		Print();
		EngineLoop.Quit();
		return 0;
	}

	/// <summary>The engine's part up to the first scene: folders, load-time statics, scene builders, InitLoad.</summary>
	public static void Boot(string root, string data)
	{
		EngineLoop.Init(root, data, Path.Combine(root, "StreamingAssets"));
		// The network: what the game asks of its servers reaches their stand-in on this machine (GameServerAddress).
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		EngineLoop.RunInitializeOnLoadMethods(typeof(CoreManager).Assembly);
		// Prefab data: the challenge rows and the challenge-complete window hold one medal row per achievement of a challenge.
		BlankObjects.ArrayLengths[typeof(ChallengeWindowChallengeAchievementRowUI)] = ChallengeData.challengeAchievementDict[0].Count;
		// Prefab data: the info panel's section panels start inactive; the Init of the section shown gives it its entity (the
		// timestamps panel's OnEnable subscribes to it, a vehicle's stops panel adds stops to it), then activates it.
		foreach (Type section in typeof(EntitySubInfoUI).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(EntitySubInfoUI)))) BlankObjects.StartInactive.Add(section);
		// Prefab data: a scenario panel's cash balance row starts inactive; its Init gives it the victory condition it draws, then activates it.
		BlankObjects.StartInactive.Add(typeof(GameScenarioPanelCashMoneyBalanceUI));
		EngineLoop.RegisterScene("InitLoad", () => BlankObjects.BuildScene(typeof(InitLoad)));
		EngineLoop.RegisterScene("Loading", () => BlankObjects.BuildScene(typeof(LoadingManager)));
		EngineLoop.RegisterScene("Audio", () => BlankObjects.BuildScene(typeof(AudioManager)));
		EngineLoop.RegisterScene("UI", () => SetGameCompleteBesideGameUI(BlankObjects.BuildScene(roots => { SetAchievementIcons(roots); AddMapEditorModeIcons(roots); SetTrackIcons(roots); AddInfoPanelSectionToggles(roots); AddTechTreeColumns(roots); AddTopLeftButtonsAndPanels(roots); }, typeof(UIManager), typeof(WindowManager), typeof(IconManager),
			typeof(GameUI), typeof(ScenarioUI), typeof(MapEditorUI), typeof(Tooltip2UI), typeof(UnityEngine.EventSystems.EventSystem))));
		EngineLoop.RegisterScene("Core", () => AddEntityRenderPrefabs(BlankObjects.BuildScene(roots => { AddUnitRenderPrefabs(roots); AddBoatRenderPrefabs(roots); AddTradeTerminalShipRenderPrefabs(roots); }, typeof(CoreManager), typeof(PrefabManager), typeof(InputManager),
			typeof(GameNetworkManager))));
		// The camera (with its intro sequencer, which the landing removes) belongs to the game's scene: a fresh one per game.
		EngineLoop.RegisterScene("GameRender", () => SetFloorColliderLayers((GameRender)BlankObjects.BuildScene(SetCameraBesideCameraManager, typeof(GameRender), typeof(CameraManager))[0]));
		AddCampaignMissionIcons();
		UnityEngine.SceneManagement.SceneManager.LoadScene("InitLoad");

	}

	/// <summary>Prefab data: the campaign window holds one mission icon per mission of each of its campaigns, in id order,
	/// in that campaign's content group.</summary>
	static void AddCampaignMissionIcons()
	{
		PlayScenario3Window window = Resources.Load<PlayScenario3Window>("Windows/" + nameof(PlayScenario3Window));
		var icon = Resources.Load<PlayScenario3WindowScenarioItemUI>(nameof(PlayScenario3WindowScenarioItemUI));
		foreach (ScenarioID id in Enum.GetValues(typeof(ScenarioID)))
		{
			(List<PlayScenario3WindowScenarioSpec> specs, GameObject group) = id.GetScenarioGameType() switch
			{
				ScenarioGame.Type.Core => (window.baseScenarioSpecs, window.baseContentGrp),
				ScenarioGame.Type.Core_DLC1 => (window.dlc1ScenarioSpecs, window.dlc1ContentGrp),
				ScenarioGame.Type.Core_Multiplayer_Coop1 => (window.mpCoop1ScenarioSpecs, window.mpCoop1ContentGrp),
				_ => (null, null),
			};
			specs?.Add(new PlayScenario3WindowScenarioSpec { scenarioId = id, iconUI = UnityEngine.Object.Instantiate(icon, group.transform) });
		}
	}

	/// <summary>The scene's building prefab list: a building whose entity has a render class of its own (the headquarters)
	/// gets a blank prefab of that render, as its prefab in the scene would carry it.</summary>
	static void AddEntityRenderPrefabs(Component[] roots)
	{
		PrefabManager prefabManager = roots.OfType<PrefabManager>().First();
		RemoveProductionRender(prefabManager.defaultBuildingRender);
		foreach (BuildingID id in Enum.GetValues(typeof(BuildingID)))
		{
			Type entityType = SerialiseFactory.Create<Building>((byte)id).GetType();
			Type renderType = typeof(BuildingRender).Assembly.GetType(entityType.Name + "Render");
			if (entityType == typeof(Building) || renderType == null || !typeof(BuildingRender).IsAssignableFrom(renderType)) continue;
			Component prefab = (Component)Resources.Load(id.ToString(), renderType);
			// Prefab data: the landing's close-up camera mount sits above and behind the colony ship.
			if (prefab is HeadquartersRender hq) hq.camCloseUp.localPosition = new Vector3(0f, 6f, -10f);
			AddAnimTriggerGroups<Building.State>(((BuildingRender)prefab).animTriggerGroups, (group, state) => group.buildingState = state);
			RemoveProductionRender((BuildingRender)prefab);
			prefabManager.AddPrefab(EntityInfo.Type.BUILDING, (int)id, prefab.gameObject);
		}
	}

	// Prefab data: a blank building has no production child (ProcessChildren makes a production render from one, for the
	// workers it animates), so its render holds no production render.
	static void RemoveProductionRender(BuildingRender render)
	{
		UnityEngine.Object.Destroy(render.productionRender.gameObject);
		render.productionRender = null;
	}

	/// <summary>The scene's unit prefab list: a unit whose entity has a render class of its own (the boat captain, kept on
	/// its boat) gets a blank prefab of that render.</summary>
	static void AddUnitRenderPrefabs(Component[] roots)
	{
		PrefabManager prefabManager = roots.OfType<PrefabManager>().First();
		foreach (UnitID id in Enum.GetValues(typeof(UnitID)))
		{
			Type entityType = Entity.GenerateObject<Unit>((byte)id)?.GetType();
			Type renderType = entityType == null ? null : typeof(UnitRender).Assembly.GetType(entityType.Name + "Render");
			if (renderType == null || renderType == typeof(UnitRender) || !typeof(UnitRender).IsAssignableFrom(renderType)) continue;
			prefabManager.units.Add(new UnitPrefabReference { id = id, prefab = (UnitRender)Resources.Load(id.ToString(), renderType) });
			AddAnimTriggerGroups<Unit.State>(prefabManager.units[^1].prefab.animTriggerGroups, (group, state) => group.unitState = state);
		}
	}

	// Prefab data: a render's animation trigger groups, one for each state its trigger dictionary is keyed by, each with a
	// blank clip and one blank trigger (a group reads its first trigger at once).
	static void AddAnimTriggerGroups<TState>(List<AnimationTriggerGroup> groups, Action<AnimationTriggerGroup, TState> setState) where TState : struct, Enum
	{
		foreach (TState state in Enum.GetValues<TState>())
		{
			var group = new AnimationTriggerGroup { animClip = new AnimationClip(), triggers = new[] { new AnimationTrigger { triggerSFX = "" } } };
			setState(group, state);
			groups.Add(group);
		}
	}

	/// <summary>The scene's boat prefab list: each boat gets a blank boat render whose box collider sits on the layer the input
	/// states pick entities on, as its prefab carries one.</summary>
	static void AddBoatRenderPrefabs(Component[] roots)
	{
		PrefabManager prefabManager = roots.OfType<PrefabManager>().First();
		foreach (BoatID id in Enum.GetValues(typeof(BoatID)))
		{
			if (id == BoatID.None) continue;
			var prefab = (BoatRender)Resources.Load(id.ToString(), typeof(BoatRender));
			prefab.gameObject.AddComponent<BoxCollider>();
			prefab.gameObject.layer = LayerMask.NameToLayer("Content");
			prefabManager.boats.Add(new BoatPrefabReference { id = id, prefab = prefab });
		}
	}

	/// <summary>The scene's trade ship prefab list: each building with trade terminal data (own or allied) gets a blank ship
	/// render, as the scene holds one per trade terminal.</summary>
	static void AddTradeTerminalShipRenderPrefabs(Component[] roots)
	{
		PrefabManager prefabManager = roots.OfType<PrefabManager>().First();
		foreach (BuildingInfo info in Buildings.buildings)
		{
			if (!info.componentInfos.Any(c => c is BuildingTradeTerminalDataInfo || c is BuildingAlliedTradeTerminalDataInfo)) continue;
			prefabManager.tradeTerminalShipRenders.Add(new TradeTerminalShipPrefabReference { id = info.typeId, prefab = Resources.Load<TradeTerminalShipRender>(info.typeId.ToString()) });
		}
	}

	// Scene data: the game-complete screen sits beside the game UI, not in it (GameUI hides itself while the screen shows).
	static void SetGameCompleteBesideGameUI(Component[] roots)
	{
		GameUI gameUI = roots.OfType<GameUI>().First();
		gameUI.gameCompleteUI.transform.SetParent(roots.OfType<UIManager>().First().transform, false);
	}

	// Scene data: the icon manager holds an achieved and an unachieved icon per achievement, each named with a five-letter
	// prefix and the achievement's number, as its Awake reads them.
	static void SetAchievementIcons(Component[] roots)
	{
		IconManager iconManager = roots.OfType<IconManager>().First();
		foreach (AchievementID id in Enum.GetValues(typeof(AchievementID)))
		{
			foreach (var icons in new[] { iconManager.unachievedAchievementSpriteIconsTextures, iconManager.achievedAchievementSpriteIconsTextures })
				AddBlankIcon(icons, (int)id);
		}
	}

	// Scene data: the icon manager holds a blank icon per track and per structure type (the track category draws the
	// signs too), each named with a five-letter prefix and the type's number, as its Awake reads them.
	static void SetTrackIcons(Component[] roots)
	{
		IconManager iconManager = roots.OfType<IconManager>().First();
		foreach ((List<Sprite> icons, Type ids) in new[] { (iconManager.trackSpriteIconsTextures, typeof(TrackID)), (iconManager.structureSpriteIconsTextures, typeof(StructureID)) })
			foreach (object id in Enum.GetValues(ids).Cast<object>().Distinct())
				AddBlankIcon(icons, System.Convert.ToInt32(id));
	}

	// A blank icon named as the icon manager's Awake reads it: "icon_" and the type's number.
	static void AddBlankIcon(List<Sprite> icons, int number)
	{
		icons.Add(Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f)));
		icons[^1].name = "icon_" + number;
	}

	// Scene data: the entity info panel holds one section toggle per section (not the _NONE and _AUTO markers) in its tab
	// holder and toggle group, as its Awake reads them.
	static void AddInfoPanelSectionToggles(Component[] roots)
	{
		EntityInfo2PanelUI panel = roots.OfType<GameUI>().First().entityInfoPanel2UI;
		foreach (EntityInfo2PanelUI.Section section in Enum.GetValues(typeof(EntityInfo2PanelUI.Section)))
		{
			if (section == EntityInfo2PanelUI.Section._NONE || section == EntityInfo2PanelUI.Section._AUTO) continue;
			EntityInfo2SectionToggleUI toggle = UnityEngine.Object.Instantiate(Resources.Load<EntityInfo2SectionToggleUI>(section.ToString()), panel.tabHolder);
			toggle.section = section;
			toggle.mainTgl.group = panel.sectionToggleGrp;
			panel.sectionMenuToggles.Add(toggle);
		}
	}

	// Scene data: the game UI's top-left group holds one button per panel type that has a panel (as its OnEnable maps them),
	// and lists the panels under its "Top Left Panels" header as its top-left panels (Reset hides them, InitGame starts them).
	static void AddTopLeftButtonsAndPanels(Component[] roots)
	{
		GameUI gameUI = roots.OfType<GameUI>().First();
		gameUI.topLeftPanels.AddRange(new CorePanelUI[] { gameUI.gameScenarioPanel, gameUI.transportPriorityPanel, gameUI.buildingConstructionPriorityPanel,
			gameUI.multiplayerPlayersPanel, gameUI.marketPanel, gameUI.buildingsPanel, gameUI.boatsPanel, gameUI.colonyStatsPanel, gameUI.challengePanel,
			gameUI.infoPanel, gameUI.advisorPanel, gameUI.debugAIPanel });
		foreach (GameUI.TopLeftPanelType type in Enum.GetValues(typeof(GameUI.TopLeftPanelType)))
		{
			if (type == GameUI.TopLeftPanelType.Research || type == GameUI.TopLeftPanelType.Map) continue;
			GameTopLeftButton button = UnityEngine.Object.Instantiate(Resources.Load<GameTopLeftButton>(type.ToString()), gameUI.topLeftButtonsGrp.transform);
			button.panelType = type;
			gameUI.topLeftButtons.Add(button);
		}
	}

	// Scene data: the tech tree holds one column per age that techs are researched at, as its draw reads them.
	static void AddTechTreeColumns(Component[] roots)
	{
		TechResearchOverview2PanelUI tree = roots.OfType<GameUI>().First().techResearchOverview2PanelUI;
		foreach (Age age in Techs.techs.SelectMany(t => t.researchBuildingAges).Select(b => b.age).Distinct().OrderBy(a => a))
		{
			TechResearchOverview2TechGroupMainPanelUI column = UnityEngine.Object.Instantiate(Resources.Load<TechResearchOverview2TechGroupMainPanelUI>(age.ToString()), tree.techItemHolderTfm);
			column.age = age;
			tree.techGroupPanels.Add(column);
		}
	}

	// Scene data: the map editor's top menu holds one toggle icon per editor input mode, god selection first (the editor
	// takes the first toggle for it).
	static void AddMapEditorModeIcons(Component[] roots)
	{
		ToggleGroup group = roots.OfType<MapEditorUI>().First().menuIconsTglGrp;
		foreach (InputManager.InputMode mode in new[] { InputManager.InputMode.GOD_SELECT, InputManager.InputMode.GOD_SCULPT, InputManager.InputMode.GOD_BLOCK_SCULPT,
			InputManager.InputMode.SCULPT_RESET, InputManager.InputMode.GOD_PAINT_TERRAIN, InputManager.InputMode.GOD_PAINT_DETAIL, InputManager.InputMode.GOD_PAINT_FLORA,
			InputManager.InputMode.GOD_PAINT_NATURAL_RESOURCES, InputManager.InputMode.GOD_PAINT_MOUNTAIN_MINES, InputManager.InputMode.GOD_PAINT_FISH,
			InputManager.InputMode.GOD_PAINT_WATER, InputManager.InputMode.GOD_PAINT_ICE, InputManager.InputMode.GOD_CLEAR_ENTITIES, InputManager.InputMode.GOD_PAINT_RUNESTONES })
		{
			var go = new GameObject(mode.ToString());
			go.transform.SetParent(group.transform, false);
			MapEditorInputModeIcon icon = go.AddComponent<MapEditorInputModeIcon>();
			icon.inputMode = mode;
			icon.mainTgl = go.AddComponent<Toggle>();
			icon.mainTgl.SetIsOnWithoutNotify(mode == InputManager.InputMode.GOD_SELECT);
			icon.mainTgl.group = group;
		}
	}

	// Scene data: the camera is the camera manager's own object (its intro sequencer turns that object), not a child of it.
	static void SetCameraBesideCameraManager(Component[] roots)
	{
		CameraManager cameraManager = roots.OfType<CameraManager>().First();
		UnityEngine.Object.Destroy(cameraManager.cam.gameObject);
		cameraManager.cam = cameraManager.gameObject.AddComponent<Camera>();
	}

	// Scene data: the floor chunk prefab's colliders sit on the layers the input manager picks the terrain with.
	static void SetFloorColliderLayers(GameRender gameRender)
	{
		FloorChunkRender chunk = gameRender.floorRender.floorChunkPrefab.GetComponent<FloorChunkRender>();
		chunk.landCollider.gameObject.layer = LayerMask.NameToLayer("Floor");
		chunk.wallCollider.gameObject.layer = LayerMask.NameToLayer("Wall");
		chunk.waterCollider.gameObject.layer = LayerMask.NameToLayer("CustomWater");
		chunk.waterMarshCollider.gameObject.layer = LayerMask.NameToLayer("CustomWater");
	}

	public static string FindRoot()
	{
		for (string d = Directory.GetCurrentDirectory(); d != null; d = Path.GetDirectoryName(d))
			if (Directory.Exists(Path.Combine(d, "StreamingAssets"))) return d;
		for (string d = AppContext.BaseDirectory; d != null; d = Path.GetDirectoryName(d))
			if (Directory.Exists(Path.Combine(d, "StreamingAssets"))) return d;
		return Directory.GetCurrentDirectory();
	}

	// Idle: the game has loaded and the mode and open windows have stayed the same for a while.
	public static void RunUntilIdle(int maxFrames)
	{
		string last = null;
		int same = 0;
		for (int f = 0; f < maxFrames && !EngineLoop.quitRequested; f++)
		{
			EngineLoop.Frame();
			string now = CoreManager.hasLoaded ? Screen() : null;
			same = now != null && now == last && !now.Contains(nameof(LoadingGameWindow)) ? same + 1 : 0;
			last = now;
			if (same >= IdleFrames) return;
		}
	}

	static string HierarchyOrder(UnityEngine.Object o)
	{
		var indices = new List<string>();
		for (Transform t = (o as Component)?.transform ?? (o as GameObject)?.transform; t != null; t = t.parent) indices.Insert(0, t.GetSiblingIndex().ToString("D6"));
		return string.Join(".", indices);
	}

	public static string Screen()
	{
		string windows = WindowManager.instance == null ? "" : string.Join(", ",
			WindowManager.instance.GetComponentsInChildren<Window>(true).Select(w => w.GetType().Name));
		return "mode: " + CoreManager.instance?.mode + "\nwindows: " + windows;
	}

	/// <summary>
	/// `wait=Type.member`: runs frames, in real time, until the member of the first live object of that type is true
	/// (a Button that can be clicked, a bool field, property or method) or two minutes have passed; another program
	/// on this machine (a second player) has that time to act. `wait=Type` waits for a live object of the type,
	/// `wait=N` runs frames for N seconds.
	/// </summary>
	public static void WaitFor(string what)
	{
		var watch = System.Diagnostics.Stopwatch.StartNew();
		int firstFrame = Time.frameCount;
		if (double.TryParse(what, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double seconds))
		{
			while (watch.Elapsed.TotalSeconds < seconds && !EngineLoop.quitRequested) PacedFrame(watch, firstFrame);
			return;
		}
		int dot = what.LastIndexOf('.');
		string typeName = dot < 0 ? what : what.Substring(0, dot);
		Type type = typeof(CoreManager).Assembly.GetTypes().FirstOrDefault(t => t.Name == typeName || t.FullName == typeName);
		string member = dot < 0 ? null : what.Substring(dot + 1);
		const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		while (watch.Elapsed.TotalMinutes < 2 && !EngineLoop.quitRequested)
		{
			UnityEngine.Object target = type == null ? null : UnityEngine.Object.FindObjectsOfType(type).FirstOrDefault();
			object value = target == null || member == null ? target != null : type.GetField(member, all)?.GetValue(target) ?? type.GetProperty(member, all)?.GetValue(target)
				?? type.GetMethods(all).FirstOrDefault(m => m.Name == member && m.GetParameters().Length == 0)?.Invoke(target, null);
			if (value is Selectable selectable ? selectable.interactable && selectable.gameObject.activeInHierarchy : value is bool b && b) return;
			PacedFrame(watch, firstFrame);
		}
		Console.WriteLine("  waited in vain for " + what);
	}

	// A frame at the engine's pace (one fixed step of real time), so that game time keeps up with the other program.
	static void PacedFrame(System.Diagnostics.Stopwatch watch, int firstFrame)
	{
		EngineLoop.Frame();
		double ahead = (Time.frameCount - firstFrame) * (double)Time.Step - watch.Elapsed.TotalSeconds;
		if (ahead > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(ahead));
	}

	/// <summary>
	/// `tile=x,y[,frames[,key]]`: moves the mouse over the terrain tile (x,y) as the camera sees it, holds the left
	/// button for the given frames (1 by default; with an optional key such as LeftShift held) and lets go.
	/// </summary>
	public static void PointAtTile(string args)
	{
		string[] a = args.Split(',', StringSplitOptions.TrimEntries);
		int x = int.Parse(a[0]), y = int.Parse(a[1]);
		int hold = a.Length > 2 ? int.Parse(a[2]) : 1;
		KeyCode key = a.Length > 3 ? Enum.Parse<KeyCode>(a[3], true) : KeyCode.None;
		FloorTile tile = Game.instance?.floorData?.GetFloorTile(x, y);
		Camera cam = CameraManager.instance?.cam;
		if (tile == null || cam == null) { Console.WriteLine("  no tile " + x + "," + y); return; }
		FloorTileLayer top = tile.layers[tile.layers.Count - 1];
		// Aims at the tile's centre, then corrects by where the pointer lands on the terrain, as a person would.
		Vector3 aim = new Vector3(x + 0.5f, top.topHeight * 0.1f, y + 0.5f);
		// A tile out of view is brought into view first, as a person pans the camera to it.
		Vector3 view = cam.WorldToViewportPoint(aim);
		if (view.z <= 0f || view.x < 0f || view.x > 1f || view.y < 0f || view.y > 1f)
		{
			CameraManager.instance.CentreOnLocation(new Vector3(aim.x, 10000f, aim.z));
			EngineLoop.Frame();
		}
		for (int i = 0; i < 4; i++)
		{
			Input.mousePosition = cam.ViewportToScreenPoint(cam.WorldToViewportPoint(aim));
			if (!Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 4000f)) break;
			Vector3 miss = new Vector3(x + 0.5f - hit.point.x, 0f, y + 0.5f - hit.point.z);
			if (Mathf.Abs(miss.x) < 0.25f && Mathf.Abs(miss.z) < 0.25f) break;
			aim += miss;
		}
		Press(hold, key);
	}

	/// <summary>
	/// `unit=Type[n]`: moves the mouse over the n-th (0 the first, in the order they were made) unit of that class, such as
	/// `TransportBoat`, where the camera sees its collider, and clicks; the game's own raycast picks what is under the pointer.
	/// </summary>
	public static void PointAtUnit(string what)
	{
		string typeName = ParseNth(what, out int? nth);
		EntityRender render = UnityEngine.Object.FindObjectsOfType<EntityRender>().Where(r => r.entity != null && IsOf(r.entity.GetType(), typeName))
			.OrderBy(r => r.entity.uid).ElementAtOrDefault(nth ?? 0);
		Camera cam = CameraManager.instance?.cam;
		if (render == null || cam == null) { Console.WriteLine("  no unit " + what); return; }
		Vector3 aim = render.GetComponentInChildren<Collider>() is BoxCollider box ? box.transform.TransformPoint(box.center) : render.transform.position;
		Vector3 view = cam.WorldToViewportPoint(aim);
		if (view.z <= 0f || view.x < 0f || view.x > 1f || view.y < 0f || view.y > 1f)
		{
			CameraManager.instance.CentreOnLocation(new Vector3(aim.x, 10000f, aim.z));
			EngineLoop.Frame();
		}
		Input.mousePosition = cam.ViewportToScreenPoint(cam.WorldToViewportPoint(aim));
		Press(1, KeyCode.None);
	}

	// `Type[n]`: the type's name, and n (null where no [n] is given).
	static string ParseNth(string what, out int? nth)
	{
		int open = what.IndexOf('[');
		nth = open > 0 ? int.Parse(what.Substring(open + 1, what.IndexOf(']') - open - 1)) : null;
		return open > 0 ? what.Substring(0, open) : what;
	}

	static bool IsOf(Type type, string name)
	{
		for (; type != null; type = type.BaseType) if (type.Name == name) return true;
		return false;
	}

	// Holds the left button for the given frames (with the key, if any, held too) where the mouse is, and lets go.
	static void Press(int hold, KeyCode key)
	{
		EngineLoop.Frame();
		if (key != KeyCode.None) EngineLoop.SetKey(key, true);
		EngineLoop.SetKey(KeyCode.Mouse0, true);
		for (int i = 0; i < hold; i++) EngineLoop.Frame();
		EngineLoop.SetKey(KeyCode.Mouse0, false);
		if (key != KeyCode.None) EngineLoop.SetKey(key, false);
		EngineLoop.Frame();
	}

	/// <summary>`key=Space`: presses a key for one frame and lets go.</summary>
	public static void PressKey(string key)
	{
		KeyCode code = Enum.Parse<KeyCode>(key, true);
		EngineLoop.SetKey(code, true);
		EngineLoop.Frame();
		EngineLoop.SetKey(code, false);
	}

	public static void Click(string click)
	{
		// Typing: `Type.inputField=text` fills a text field as the user would type it.
		int equals = click.IndexOf('=');
		string typed = null;
		if (equals > 0 && (click.IndexOf('(') < 0 || equals < click.IndexOf('(')))
		{
			typed = click.Substring(equals + 1);
			click = click.Substring(0, equals);
		}
		int paren = click.IndexOf('(');
		string path = paren < 0 ? click : click.Substring(0, paren);
		string[] callArgs = paren < 0 ? new string[0] :
			click.Substring(paren + 1).TrimEnd(')').Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
		int dot = path.LastIndexOf('.');
		// `Type[n].Method`: the n-th live object of the type (0 is the first), e.g. the third row of a list.
		string typeName = ParseNth(path.Substring(0, dot), out int? nth);
		Type type = typeof(CoreManager).Assembly.GetType(typeName) ?? typeof(CoreManager).Assembly.GetTypes()
			.FirstOrDefault(t => t.Name == typeName);
		string member = path.Substring(dot + 1);
		UnityEngine.Object[] live = type == null ? new UnityEngine.Object[0] : UnityEngine.Object.FindObjectsOfType(type);
		// The n-th as a person sees them: in the order of the hierarchy (a row taken back from a pool sits where it is drawn now).
		UnityEngine.Object target = nth != null ? live.OrderBy(HierarchyOrder, StringComparer.Ordinal).ElementAtOrDefault(nth.Value) : live.FirstOrDefault();
		if (target == null) { Console.WriteLine("  nothing open of " + path.Substring(0, dot)); return; }

		const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		object value = type.GetField(member, all)?.GetValue(target);
		// As the engine's event system does, an exception from what the click reaches is logged and the frames go on.
		try
		{
			if (typed != null)
			{
				if (value is TMPro.TMP_InputField tmpField) tmpField.text = typed;
				else if (value is InputField field) field.text = typed;
				// A dropdown: `Type.dropdownField=entry` picks the entry of that text, or of that number (0 is the first).
				else if (value is Dropdown dropdown) dropdown.value = dropdown.options.FindIndex(o => o.text == typed) is int i && i >= 0 ? i : int.Parse(typed);
				else Console.WriteLine("  no text field " + member + " on " + type.Name);
				return;
			}
			if (value is Button button) { button.onClick.Invoke(); return; }
			// A toggle takes the click as the engine hands it over: one that can't be clicked (locked) stays as it is.
			if (value is Toggle toggle) { toggle.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current)); return; }
			MethodInfo method = type.GetMethods(all).FirstOrDefault(m => m.Name == member && m.GetParameters().Length == callArgs.Length);
			if (method == null) { Console.WriteLine("  no " + member + " on " + type.Name); return; }
			object[] values = method.GetParameters().Select((p, i) => Convert(callArgs[i], p.ParameterType)).ToArray();
			object result = method.Invoke(target, values);
			if (result is System.Collections.IEnumerator co) ((MonoBehaviour)target).StartCoroutine(co);
		}
		catch (Exception e) { Debug.LogException(e is TargetInvocationException ? e.InnerException : e); }
	}

	static object Convert(string text, Type type)
	{
		if (type.IsEnum) return Enum.Parse(type, text, true);
		return System.Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
	}

	static void Print()
	{
		Console.WriteLine(Screen());
		Game game = Game.instance;
		ScenarioGame map = game?.editorCurrentScenarioGame;
		if (map != null && CoreManager.instance.mode == CoreManager.Mode.SCENARIO_EDITOR)
		{
			game.RefreshScenarioEditorMapVerification();
			Console.WriteLine("map: " + map.title + " (" + map.filename + "), size " + game.floorData?.width + ", teams " + map.scenarioData.teams.Count
				+ ", players " + (map.scenarioData.players.Count + map.scenarioData.teams.Sum(t => t.players.Count)) + ", victory conditions " + map.scenarioData.victoryConditionGroups.Sum(g => g.victoryConditionInfos.Count)
				+ ", playable " + map.isVerifiedPlayable + "; input " + InputManager.instance?.currentInputState?.inputMode);
			Console.WriteLine("  verification: " + string.Join(", ", map.tempVerificationErrors.Select(e => e.type)));
		}
		if (game == null || game.playerManager == null) return;
		Console.WriteLine("tick: " + game.gameTick);
		Console.WriteLine("panels: " + string.Join(", ", GameUI.instance.topLeftPanels.Where(p => p.gameObject.activeInHierarchy).Select(p => p.GetType().Name)));
		TutorialManager2 tutorial = game.tutorialManager2;
		if (tutorial != null && tutorial.IsActive()) Console.WriteLine("tutorial: step " + (tutorial.currentSegmentIndex + 1) + " of " + tutorial.currentTutorial.segments.Count);
		foreach (Player player in game.playerManager.players)
		{
			Console.WriteLine("player " + player.name + ": buildings " + player.buildings.Count + ", units " + player.units.Count + ", tracks " + player.tracks.Count);
			if (player == Player.me) Console.WriteLine("  " + string.Join(", ", player.buildings.Select(b => b.typeId + " " + b.state + " at " + b.occupierData.mainBaseLayer?.coord
				+ " flag " + b.flag?.layer?.coord)) + "; input " + InputManager.instance?.currentInputState?.inputMode + ", shown: " + GameUI.instance?.lastErrorMessage
				+ (InputManager.instance?.currentInputState is InputBuildState build ? " (" + typeof(InputBuildState)
				.GetField("validityResult", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(build) + ")" : "")
				+ (InputManager.instance?.currentInputState is InputTrackState track ? " (" + track.validityResult + ")" : ""));
			if (player == Player.me && player.trains.Count > 0) Console.WriteLine("  trains: " + string.Join(", ", player.trains.Select(t => t.typeId + " at " + t.dockedStation?.occupierData.mainBaseLayer.coord + " stops " + string.Join(" ", t.vehicleStops.Select(v => v.building.occupierData.mainBaseLayer.coord)))));
			if (player == Player.me && player.boats.Count > 0) Console.WriteLine("  boats: " + string.Join(", ", player.boats.OfType<TransportBoat>().Select(b => b.typeId + " at " + b.boatLocomotorData.currentLayer?.coord + " docked " + b.dockedPort?.occupierData.mainBaseLayer.coord + " stops " + string.Join(" ", b.vehicleStops.Select(v => v.building.occupierData.mainBaseLayer.coord)))));
			var stock = player.itemQuantityDict?.Where(kv => kv.Value > 0).Select(kv => kv.Key + " " + kv.Value);
			if (stock != null) Console.WriteLine("  stock: " + string.Join(", ", stock) + "; cash " + player.cashMoneyData?.GetAmount().ToString("0.##"));
		}
	}
}
