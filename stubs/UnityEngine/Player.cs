// Stand-in for the Unity player on a device: the console player that runs the game on typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine
{
	/// <summary>
	/// Reads one command a line and runs the game at 30 frames a second of game time:
	/// wait S | tap [X Y] | tap2 [X Y] | hold S [X Y] | drag X1 Y1 X2 Y2 | swipe up|down | press NAME | slide NAME VALUE | key escape|1|2 | screen | focus off|on | quit
	/// </summary>
	public static class Player
	{
		static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

		static Vector2 Point(string[] a, int i) { return a.Length > i + 1 ? new Vector2(F(a[i]), F(a[i + 1])) : new Vector2(Screen.width / 2f, Screen.height / 2f); }

		/// <summary>Starts the scene and runs the commands; returns the exit code.</summary>
		public static int Run(TextReader input, string firstScene)
		{
			Engine.LoadSceneNow(firstScene);
			string line;
			while ((line = input.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				Console.Out.WriteLine("> " + line);
				if (!Execute(line)) break;
				if (Application.QuitRequested) { Engine.Quit(); break; }
			}
			Console.Out.Flush();
			return 0;
		}

		/// <summary>Runs one command; false when the player quits.</summary>
		public static bool Execute(string line)
		{
			string[] a = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			try
			{
				switch (a[0].ToLowerInvariant())
				{
					case "wait": Engine.Run(F(a[1])); break;
					case "tap": Tap(Point(a, 1)); break;
					case "tap2": Input.SetTouch(Point(a, 1)); Engine.Frame(); Input.TapSecond(Point(a, 1)); Engine.Frame(); Tap(Point(a, 1)); break;
					case "hold": Hold(F(a[1]), Point(a, 2)); break;
					case "drag": Drag(new Vector2(F(a[1]), F(a[2])), new Vector2(F(a[3]), F(a[4])), 10); break;
					case "swipe":
						float x = Screen.width / 2f;
						if (a[1] == "up") Drag(new Vector2(x, Screen.height * 0.05f), new Vector2(x, Screen.height * 0.5f), 3);
						else Drag(new Vector2(x, Screen.height * 0.95f), new Vector2(x, Screen.height * 0.5f), 3);
						break;
					case "press": Press(string.Join(" ", a.Skip(1))); break;
					case "slide": Press(a[1], F(a[2])); break;
					case "key":
						Input.PressKey(a[1] == "escape" ? KeyCode.Escape : a[1] == "1" ? KeyCode.Alpha1 : a[1] == "2" ? KeyCode.Alpha2 : KeyCode.None);
						Engine.Frame();
						break;
					case "screen": Console.Out.Write(ScreenText()); break;
					case "focus": Engine.SendToAll("OnApplicationFocus", a[1] == "on"); Engine.SendToAll("OnApplicationPause", a[1] != "on"); Engine.Frame(); break;
					case "quit": Engine.Quit(); return false;
					default: Debug.LogWarning("Unknown command: " + line); break;
				}
			}
			catch (Exception e) when (!(e is IndexOutOfRangeException) && !(e is FormatException))
			{
				Debug.LogException(e);
			}
			catch (Exception)
			{
				Debug.LogWarning("Bad command: " + line);
			}
			return true;
		}

		public static void Tap(Vector2 p)
		{
			Input.SetTouch(p);
			Engine.Frame();
			Input.ReleaseTouch();
			Engine.Frame();
		}

		public static void Hold(float seconds, Vector2 p)
		{
			Input.SetTouch(p);
			Engine.Run(seconds);
			Input.ReleaseTouch();
			Engine.Frame();
		}

		public static void Drag(Vector2 from, Vector2 to, int frames)
		{
			Input.SetTouch(from);
			Engine.Frame();
			for (int i = 1; i <= frames; i++)
			{
				Input.SetTouch(Vector2.Lerp(from, to, i / (float)frames));
				Engine.Frame();
			}
			Input.ReleaseTouch();
			Engine.Frame();
		}

		/// <summary>Clicks the active Button, or flips the active Toggle (with a value, slides the active Slider), whose GameObject has this name (or whose path ends with it),
		/// else the one whose label (a Text on it or under it) reads it, as in a list of copied items.</summary>
		public static bool Press(string name, float? value = null)
		{
			var all = Object.FindObjectsOfType<Selectable>();
			foreach (Selectable s in all.Where(s => s.gameObject.name == name || PathOf(s.transform).EndsWith("/" + name)).Concat(all.Where(s => s.GetComponentsInChildren<Text>().Any(t => t.text == name))))
			{
				if (value != null) { if (s is Slider sl) { sl.Slide(value.Value); Engine.Frame(); return true; } continue; }
				if (s is Button b) { b.Press(); Engine.Frame(); return true; }
				if (s is Toggle t) { t.Press(); Engine.Frame(); return true; }
			}
			Debug.LogWarning((value == null ? "press: no active button or toggle" : "slide: no active slider") + " named '" + name + "'");
			return false;
		}

		public static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

		/// <summary>Every active Text as "path: text", and each AudioSource that sounds.</summary>
		public static string ScreenText()
		{
			var sb = new System.Text.StringBuilder();
			foreach (Text t in Object.FindObjectsOfType<Text>())
				if (t.enabled && !string.IsNullOrEmpty(t.text)) sb.Append(PathOf(t.transform)).Append(": ").Append(t.text.Replace("\n", "\\n")).Append('\n');
			foreach (AudioSource s in Object.FindObjectsOfType<AudioSource>())
				foreach (AudioClip c in s.Sounding())
					sb.Append("audio ").Append(PathOf(s.transform)).Append(": ").Append(c.name).Append(s.loop && c == s.clip ? " (loop)" : "").Append('\n');
			return sb.ToString();
		}
	}
}
