using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test runs the game from a fresh engine and its own data folder, through the start's own scenes,
/// and fails on any exception the game logs unless it expects one.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly List<string> Log = new List<string>();
	protected readonly List<string> Exceptions = new List<string>();
	protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
	protected bool ExpectExceptions;

	protected GameTest()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
		Application.logMessageReceived += OnLog;
		Engine.Reset();
	}

	void OnLog(string text, string trace, LogType type)
	{
		Log.Add(text);
		if (type == LogType.Exception) Exceptions.Add(text + "\n" + trace);
	}

	/// <summary>Builds the scene as the program does and runs its first frames.</summary>
	protected void StartGame(float seconds = 1f, string scene = "Game")
	{
		Program.RegisterScenes();
		Engine.LoadSceneNow(scene);
		Engine.Run(seconds);
	}

	/// <summary>Quits as the player does and starts the program again on the same data folder.</summary>
	protected void Restart(float seconds = 1f)
	{
		Engine.Quit();
		Engine.Reset();
		StartGame(seconds);
	}

	protected void Play(params string[] commands)
	{
		foreach (string c in commands) Player.Execute(c);
	}

	protected bool Logged(string part) { return Log.Any(l => l.Contains(part)); }

	public void Dispose()
	{
		Application.logMessageReceived -= OnLog;
		Engine.Reset();
		try { Directory.Delete(DataDir, true); } catch (IOException) { }
		if (!ExpectExceptions) Assert.True(Exceptions.Count == 0, string.Join("\n", Exceptions));
	}
}
