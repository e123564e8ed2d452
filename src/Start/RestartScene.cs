using UnityEngine;

/// <summary>
/// Builds the "Restart" scene: the Game scene and one more object, whose Restart starts after the
/// game's own objects and, when a reset was asked for, wipes the saved state before it is loaded.
/// </summary>
public static class RestartScene
{
	public static void Build()
	{
		GameScene.Build();
		new GameObject("Restart").AddComponent<Restart>();
	}
}
