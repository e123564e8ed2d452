//Модель для усилений

using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MITUpgrades
{
	public MITUpgrade nextGrade;
	public List<MITUpgrade> upgrades = new List<MITUpgrade>();
	/// <summary>
	/// Keyed by needLevel, so at most one upgrade can exist per level.
	/// </summary>
	private Dictionary<int, MITUpgrade > upgradesDict = new Dictionary<int, MITUpgrade>();
	
	public void Init()
	{
		for(int i = 0; i < upgrades.Count; i++)
		{
			// Add throws on a duplicate needLevel. A second Init call throws for the same reason.
			upgradesDict.Add(upgrades[i].needLevel, upgrades[i]);
		}
	}
	
	public bool CheckForGrade(int lvl)
	{
		if(upgradesDict.ContainsKey(lvl))
            return true;
        return false;
	}
	
	public void SetNextGrade(int lvl)
	{
		if(upgradesDict.ContainsKey(lvl))
            nextGrade = upgradesDict[lvl];
	}
	
	public void Upgrade(int lvl)
	{
		if(upgradesDict.ContainsKey(lvl))
		{
            upgradesDict[lvl].Buy();
            // Removed after purchase, so each level upgrades at most once. A repeat call for it
            // logs an error.
            upgradesDict.Remove(lvl);
        }
        else
        {
			Debug.LogError("No grade to set up!");
		}
	}
}
