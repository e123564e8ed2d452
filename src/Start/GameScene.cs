using UnityEngine;

/// <summary>
/// Builds the "Game" scene: the objects the scene file would hold and the prefabs it loads.
/// </summary>
public static class GameScene
{
	public static void Build()
	{
	}
}
