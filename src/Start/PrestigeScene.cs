using UnityEngine;

/// <summary>
/// Builds the "PrestigeScene" scene: the Game scene and one more object, whose PrestigeReset starts
/// after the game's own objects, wipes the progress the prestige takes and loads "Game" again.
/// </summary>
public static class PrestigeScene
{
	public static void Build()
	{
		GameScene.Build();
		new GameObject("PrestigeReset").AddComponent<PrestigeReset>();
	}
}
