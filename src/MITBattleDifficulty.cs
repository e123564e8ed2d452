/*
 * Maps grow ratios to pairs of mob speed and spawn interval multipliers. SetCoefs adds or replaces
 * the entry for a ratio, and GetCoefs returns the entry whose key is nearest the requested ratio.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MITBattleDifficulty
{
	public class CoefPair
	{
		public float mob_speed_multiplyier = 1f;
		public float spawn_interval_multiplyier = 1f;
		public CoefPair(float mob_speed_multiplyier, float spawn_interval_multiplyier)
		{
			this.mob_speed_multiplyier = mob_speed_multiplyier;
			this.spawn_interval_multiplyier = spawn_interval_multiplyier;
		}
	}
	
	internal Dictionary<float, CoefPair> coefs;
	
	public void SetCoefs(float grow_reation, float mob_speed_multiplyier, float spawn_interval_multiplyier)
	{
		if (coefs == null)
			coefs = new Dictionary<float, CoefPair>();
			
		coefs[grow_reation] = new CoefPair(mob_speed_multiplyier, spawn_interval_multiplyier);
	}
	
	public CoefPair GetCoefs(float grow_reation)
	{
		// With no entries set, falls back to a speed multiplier of 1 and a spawn interval
		// multiplier of 10.
		if (coefs == null)
			return new CoefPair(1f, 10f);
			
		// find closest grow ratio to the given one
		float grow_ratio = float.MaxValue;
		
		// Starts from float.MaxValue so any ordinary key is closer; e.g. keys 1 and 2 with a
		// request of 1.4 pick 1, since 0.4 < 0.6, and on a tie the key enumerated first is kept
		// because the test is strict.
		foreach (float ratio in coefs.Keys)
		{
			if (Mathf.Abs(grow_reation - ratio) < Mathf.Abs(grow_ratio - grow_reation))
				grow_ratio = ratio;
		}
		
		// If the dictionary exists but is empty, grow_ratio stays float.MaxValue, the lookup
		// throws and the same default pair is returned.
		try
		{
			return coefs[grow_ratio];
		}
		catch
		{
			return new CoefPair(1f, 10f);
		}
	}
}
