// The start: does the engine's part and no more. It sets the data folders, runs the load-time statics, registers
// the scene builders, loads InitLoad and runs frames until the game is idle; each argument after the options is a
// click (Window.Method(args) or Window.buttonField), delivered as the engine would, after which it prints what a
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
		EngineLoop.RunInitializeOnLoadMethods(typeof(CoreManager).Assembly);
		EngineLoop.RegisterScene("InitLoad", () => BlankObjects.BuildScene(typeof(InitLoad)));
		EngineLoop.RegisterScene("Loading", () => BlankObjects.BuildScene(typeof(LoadingManager)));
		EngineLoop.RegisterScene("Audio", () => BlankObjects.BuildScene(typeof(AudioManager)));
		EngineLoop.RegisterScene("UI", () => BlankObjects.BuildScene(typeof(UIManager), typeof(WindowManager), typeof(IconManager),
			typeof(GameUI), typeof(ScenarioUI), typeof(MapEditorUI), typeof(Tooltip2UI), typeof(UnityEngine.EventSystems.EventSystem)));
		EngineLoop.RegisterScene("Core", () => BlankObjects.BuildScene(typeof(CoreManager), typeof(PrefabManager), typeof(InputManager),
			typeof(CameraManager), typeof(GameNetworkManager)));
		EngineLoop.RegisterScene("GameRender", () => BlankObjects.BuildScene(typeof(GameRender)));
		UnityEngine.SceneManagement.SceneManager.LoadScene("InitLoad");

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

	public static string Screen()
	{
		string windows = WindowManager.instance == null ? "" : string.Join(", ",
			WindowManager.instance.GetComponentsInChildren<Window>(true).Select(w => w.GetType().Name));
		return "mode: " + CoreManager.instance?.mode + "\nwindows: " + windows;
	}

	public static void Click(string click)
	{
		int paren = click.IndexOf('(');
		string path = paren < 0 ? click : click.Substring(0, paren);
		string[] callArgs = paren < 0 ? new string[0] :
			click.Substring(paren + 1).TrimEnd(')').Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
		int dot = path.LastIndexOf('.');
		Type type = typeof(CoreManager).Assembly.GetType(path.Substring(0, dot)) ?? typeof(CoreManager).Assembly.GetTypes()
			.FirstOrDefault(t => t.Name == path.Substring(0, dot));
		string member = path.Substring(dot + 1);
		UnityEngine.Object target = type == null ? null : UnityEngine.Object.FindObjectsOfType(type).FirstOrDefault();
		if (target == null) { Console.WriteLine("  nothing open of " + path.Substring(0, dot)); return; }

		const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		object value = type.GetField(member, all)?.GetValue(target);
		if (value is Button button) { button.onClick.Invoke(); return; }
		if (value is Toggle toggle) { toggle.isOn = !toggle.isOn; return; }
		MethodInfo method = type.GetMethods(all).FirstOrDefault(m => m.Name == member && m.GetParameters().Length == callArgs.Length);
		if (method == null) { Console.WriteLine("  no " + member + " on " + type.Name); return; }
		object[] values = method.GetParameters().Select((p, i) => Convert(callArgs[i], p.ParameterType)).ToArray();
		object result = method.Invoke(target, values);
		if (result is System.Collections.IEnumerator co) ((MonoBehaviour)target).StartCoroutine(co);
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
		if (game == null || game.playerManager == null) return;
		Console.WriteLine("tick: " + game.gameTick);
		foreach (Player player in game.playerManager.players)
		{
			Console.WriteLine("player " + player.name + ": buildings " + player.buildings.Count + ", units " + player.units.Count);
			var stock = player.team?.availableItemDict.Where(kv => kv.Value > 0).Select(kv => kv.Key + " " + kv.Value);
			if (stock != null) Console.WriteLine("  stock: " + string.Join(", ", stock));
		}
	}
}
