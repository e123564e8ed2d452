using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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

	protected GameTest()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
		// No test looks up the code's own config host: a closed port here, unless the test serves one.
		Environment.SetEnvironmentVariable("GAME_CONFIG_URL", "http://127.0.0.1:1/gameparams.cfg");
		Application.logMessageReceived += OnLog;
		Engine.Reset();
		ResetGameStatics();
	}

	static Dictionary<FieldInfo, object> sInitialStatics;

	/// <summary>The game's static state as a new process has it: every static field back to a copy of its initial value.</summary>
	static void ResetGameStatics()
	{
		if (sInitialStatics == null)
		{
			sInitialStatics = new Dictionary<FieldInfo, object>();
			foreach (Type t in typeof(MITGameController).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
			{
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsLiteral && !f.IsInitOnly)
						sInitialStatics[f] = Copy(f.GetValue(null));
			}
		}
		foreach (var pair in sInitialStatics)
			pair.Key.SetValue(null, Copy(pair.Value));
	}

	static object Copy(object value)
	{
		if (value == null || value is string || value is Delegate || value is Type || value is UnityEngine.Object || value.GetType().IsValueType)
			return value;
		if (value is Array array)
			return array.Clone();
		if (value is System.Collections.IList list)
		{
			var copy = (System.Collections.IList)Activator.CreateInstance(value.GetType());
			foreach (object item in list) copy.Add(item);
			return copy;
		}
		if (value is System.Collections.IDictionary map)
		{
			var copy = (System.Collections.IDictionary)Activator.CreateInstance(value.GetType());
			foreach (System.Collections.DictionaryEntry e in map) copy.Add(e.Key, e.Value);
			return copy;
		}
		return typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
	}

	void OnLog(string text, string trace, LogType type)
	{
		Log.Add(text);
		if (type == LogType.Exception) Exceptions.Add(text + "\n" + trace);
	}

	/// <summary>Builds the scene as the program does, as a new process would, and runs until the game state is loaded.</summary>
	protected void StartGame(bool tutorial = false, string scene = "Game", Action beforeFirstFrame = null)
	{
		if (!tutorial)
		{
			PlayerPrefs.SetInt("com.cyronor.tapodyssey.TutorialActive", 0);
		}
		UnityEngine.Random.InitState(7);
		Program.RegisterScenes();
		Engine.LoadSceneNow(scene);
		beforeFirstFrame?.Invoke();
		for (int i = 0; i < 300 && (MITGameController.instance == null || MITGameController.instance.LoadingGameState); i++)
			Engine.Frame();
		Engine.Run(0.5f);
	}

	protected static MITGameController Game { get { return MITGameController.instance; } }

	/// <summary>Quits as the player does and starts the program again on the same data folder.</summary>
	protected void Restart()
	{
		Engine.Quit();
		Engine.Reset();
		ResetGameStatics();
		StartGame(true);
	}

	/// <summary>Wipes the progress through the cheats panel's reset and runs until the restarted game has loaded.</summary>
	protected void ResetSavedState()
	{
		MITUI.instance.cheatPanel.SetActive(true);
		Play("press ResetSavedState");
		for (int i = 0; i < 300 && (Engine.ActiveSceneName != "Restart" || Game.LoadingGameState); i++)
			Engine.Frame();
	}

	protected void Play(params string[] commands)
	{
		foreach (string c in commands) Player.Execute(c);
	}

	protected bool Logged(string part) { return Log.Any(l => l.Contains(part)); }

	public virtual void Dispose()
	{
		Application.logMessageReceived -= OnLog;
		Engine.Reset();
		try { Directory.Delete(DataDir, true); } catch (IOException) { }
		Assert.True(Exceptions.Count == 0, string.Join("\n", Exceptions));
	}
}
