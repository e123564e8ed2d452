using System;
using UnityEngine;

/// <summary>
/// The start: registers the scenes with the engine and runs the console player on standard input.
/// </summary>
public static class Program
{
	public static void RegisterScenes()
	{
		Engine.RegisterScene("Game", GameScene.Build);
		Engine.RegisterScene("PrestigeScene", PrestigeScene.Build);
		Engine.RegisterScene("Restart", RestartScene.Build);
	}

	public static int Main(string[] args)
	{
		RegisterScenes();
		return Player.Run(Console.In, "Game");
	}
}
