/*
 * A named group of spawn elements with a number of spawns per pass. sumChance must be recomputed
 * after any chance changes, because the spawner draws against it.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class MITSpawnWave
{
	public void RecalculateSumChance()
	{
		this.sumChance = 0f;
		for (int i = 0; i < this.elements.Count; i++)
		{
			this.sumChance += this.elements[i].chance;
		}
	}

	public string name = "new_wave";

	public List<MITSpawnElement> elements = new List<MITSpawnElement>();

	public int spawnCount = 5;

	public float sumChance = 1f;
}
