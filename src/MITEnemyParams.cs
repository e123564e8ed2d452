/*
 * Holds the serializable base stats for one enemy prefab, which MITEnemy.Init reads by path. The
 * constructors all funnel into Init, and spawnChance is stored for use elsewhere.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MITEnemyParams
{
    public string path = "";
    public List<MITNumberValue> health = new List<MITNumberValue>();
    public float sideSpeedMin;
    public float sideSpeedMax;
    public float turnDelay;
    public float turnTime;
    public float speed = 5.0f;
    public MITNumberValue reward = new MITNumberValue(1);
    public MITGameController.Currency rewardCurrency = MITGameController.Currency.Gold;
    public float spawnChance = 1f;

    /// <summary>
    /// Wraps a single health value into a one-region list.
    /// </summary>
    public MITEnemyParams (string path, MITNumberValue health, float speed, MITNumberValue reward, float spawnChance)
    {
        List<MITNumberValue> tmpHp = new List<MITNumberValue>();
        tmpHp.Add(health);
        Init(path, tmpHp, speed, reward, spawnChance);
	}

    public MITEnemyParams(string path, List<MITNumberValue> health, float speed, MITNumberValue reward, float spawnChance)
    {
        Init(path, health, speed, reward, spawnChance);
    }

    protected void Init (string path, List<MITNumberValue> health, float speed, MITNumberValue reward, float spawnChance)
    {
        this.path = path;
        // The health list is kept by reference, while the reward is cloned. MITEnemy builds its
        // own health numbers from each entry.
        this.health = health;
        this.speed = speed;
        this.reward = reward.Clone();
        this.spawnChance = spawnChance;
    }

    /// <summary>
    /// Leaves every field at its initializer default.
    /// </summary>
    public MITEnemyParams ()
	{
	
	}
}
