// Stand-in for Unity's static services: Time, Input, Screen, Application, Debug, PlayerPrefs, and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class Time
	{
		static float sTime, sRealtime, sDelta, sUnscaledDelta, sSavedDelta, sTimeScale = 1f;

		public static float time { get { return sTime; } }
		public static float deltaTime { get { return sDelta; } }
		public static float unscaledDeltaTime { get { return sUnscaledDelta; } }
		public static float realtimeSinceStartup { get { return sRealtime; } }
		public static float timeScale { get { return sTimeScale; } set { sTimeScale = Math.Max(0f, value); } }

		internal static void Reset() { sTime = sRealtime = sDelta = sUnscaledDelta = 0f; sTimeScale = 1f; }

		internal static void BeginFrame(float dt)
		{
			sUnscaledDelta = dt;
			sDelta = dt * sTimeScale;
			sTime += sDelta;
			sRealtime += dt;
		}

		internal static void BeginFixed(float step) { sSavedDelta = sDelta; sDelta = step * sTimeScale; }

		internal static void EndFixed() { sDelta = sSavedDelta; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode { None = 0, Escape = 27, Alpha1 = 49, Alpha2 = 50 }

	/// <summary>Input as the console player injects it: one finger and a second one's taps, keys pressed for one frame.</summary>
	public static class Input
	{
		static readonly List<Touch> sTouches = new List<Touch>();
		static readonly HashSet<KeyCode> sKeysDown = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> sNextKeys = new HashSet<KeyCode>();
		static Vector2? sNextPosition, sSecond;
		static bool sNextDown, sHeld, sSecondDown;
		static Vector2 sPosition;

		public static int touchCount { get { return sTouches.Count; } }
		public static Touch GetTouch(int index) { return sTouches[index]; }
		public static bool GetKeyDown(KeyCode key) { return sKeysDown.Contains(key); }

		internal static void Reset() { sTouches.Clear(); sKeysDown.Clear(); sNextKeys.Clear(); sNextPosition = sSecond = null; sNextDown = sHeld = sSecondDown = false; }

		/// <summary>The finger is down (or moved to) this point from the next frame on.</summary>
		public static void SetTouch(Vector2 position) { sNextPosition = position; sNextDown = true; }

		/// <summary>The finger lifts at the next frame.</summary>
		public static void ReleaseTouch() { sNextDown = false; }

		/// <summary>A second finger (fingerId 1) touches this point at the next frame and lifts at the one after.</summary>
		public static void TapSecond(Vector2 position) { sSecond = position; }

		public static void PressKey(KeyCode key) { sNextKeys.Add(key); }

		internal static void BeginFrame()
		{
			sKeysDown.Clear();
			foreach (KeyCode k in sNextKeys) sKeysDown.Add(k);
			sNextKeys.Clear();
			sTouches.Clear();
			if (sNextDown)
			{
				Vector2 p = sNextPosition ?? sPosition;
				TouchPhase phase = !sHeld ? TouchPhase.Began : (p != sPosition ? TouchPhase.Moved : TouchPhase.Stationary);
				sTouches.Add(new Touch { fingerId = 0, position = p, phase = phase });
				sPosition = p;
				sHeld = true;
			}
			else if (sHeld)
			{
				sTouches.Add(new Touch { fingerId = 0, position = sPosition, phase = TouchPhase.Ended });
				sHeld = false;
			}
			if (sSecond == null) return;
			sTouches.Add(new Touch { fingerId = 1, position = sSecond.Value, phase = sSecondDown ? TouchPhase.Ended : TouchPhase.Began });
			if (sSecondDown) sSecond = null;
			sSecondDown = !sSecondDown;
		}

	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		public static int width { get { return 1080; } }
		public static int height { get { return 1920; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public enum SystemLanguage { English = 10, Russian = 30, Belarusian = 2, Ukrainian = 39, Unknown = 42 }

	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		public static string version { get { return "1.0.0"; } }
		public static string buildGUID { get { return "00000000000000000000000000000000"; } }

		/// <summary>LANG decides it (ru* is Russian), else English.</summary>
		public static SystemLanguage systemLanguage
		{
			get
			{
				string lang = Environment.GetEnvironmentVariable("LANG") ?? "";
				return lang.StartsWith("ru") ? SystemLanguage.Russian : SystemLanguage.English;
			}
		}

		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "Assets", "StreamingAssets"); } }

		/// <summary>GAME_DATA_DIR, else a folder under the user's home.</summary>
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if (string.IsNullOrEmpty(dir))
					dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "TapGame");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static void OpenURL(string url) { Debug.Log("[Application] OpenURL " + url); }

		public static bool QuitRequested { get; private set; }

		public static void Quit()
		{
			Debug.Log("[Application] Quit");
			QuitRequested = true;
		}

		internal static void Log(string text, string trace, LogType type) { logMessageReceived?.Invoke(text, trace, type); }
	}

	public static class Debug
	{
		static readonly object sLock = new object();

		static void Write(object message, LogType type, string trace = "")
		{
			string text = message == null ? "Null" : message.ToString();
			string prefix = type == LogType.Error ? "ERROR: " : type == LogType.Warning ? "WARNING: " : type == LogType.Exception ? "EXCEPTION: " : "";
			lock (sLock) Console.Out.WriteLine(prefix + text + (string.IsNullOrEmpty(trace) ? "" : "\n" + trace));
			Application.Log(text, trace, type);
		}

		public static void Log(object message) { Write(message, LogType.Log); }
		public static void LogWarning(object message) { Write(message, LogType.Warning); }
		public static void LogError(object message) { Write(message, LogType.Error); }
		public static void LogError(object message, Object context) { Write(message, LogType.Error); }
		public static void LogException(Exception exception) { Write(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }
	}

	/// <summary>PlayerPrefs kept in a JSON file in persistentDataPath, written by Save and on quit.</summary>
	public class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, float> floats = new Dictionary<string, float>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}

		static Store sStore;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

		static Store Data
		{
			get
			{
				if (sStore == null)
					sStore = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath)) ?? new Store() : new Store();
				return sStore;
			}
		}

		internal static void Reload() { sStore = null; }

		public static bool HasKey(string key) { return Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key); }

		public static void DeleteKey(string key) { Data.ints.Remove(key); Data.floats.Remove(key); Data.strings.Remove(key); }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Data.ints.TryGetValue(key, out int v) ? v : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Data.floats.TryGetValue(key, out float v) ? v : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Data.strings.TryGetValue(key, out string v) ? v : defaultValue; }

		public static void SetInt(string key, int value) { DeleteKey(key); Data.ints[key] = value; }
		public static void SetFloat(string key, float value) { DeleteKey(key); Data.floats[key] = value; }
		public static void SetString(string key, string value) { DeleteKey(key); Data.strings[key] = value; }

		public static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Data, Formatting.Indented)); }
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
}
