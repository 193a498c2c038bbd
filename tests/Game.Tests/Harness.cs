using System;
using System.IO;
using MiroRix.UI;
using UnityEngine;
using Xunit;

/// <summary>
/// Boots the game once per test run the way the start does, and lets a test click and run frames.
/// Every test class joins the "Game" collection: the engine stand-in is one process-wide world.
/// </summary>
public static class Harness
{
	public const int MaxFrames = 20000;
	static bool booted;

	public static string DataPath { get; private set; }

	public static void Boot()
	{
		if (booted) return;
		booted = true;
		DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Program.Boot(Program.FindRoot(), DataPath);
		Program.RunUntilIdle(MaxFrames);
	}

	/// <summary>Delivers each click as the start does and runs frames until the game is idle.</summary>
	public static void Click(params string[] clicks)
	{
		Boot();
		foreach (string click in clicks)
		{
			Program.Click(click);
			Program.RunUntilIdle(MaxFrames);
		}
	}

	public static void Frames(int count)
	{
		for (int i = 0; i < count; i++) EngineLoop.Frame();
	}

	public static T Open<T>() where T : Window => UnityEngine.Object.FindObjectOfType<T>();
}

[CollectionDefinition("Game", DisableParallelization = true)]
public class GameCollection { }
