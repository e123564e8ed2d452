/*
 * Holds one battle stage's settings: spawn list, kill target, enemy multipliers and mob-reward
 * values. Start applies active enhancement effects, pushes the enemy list and limits into the game
 * controller's spawner, and fills the progress display. ChangeKills then counts kills, saves the
 * count to PlayerPrefs and, at the target, marks the stage completed and asks the controller for
 * nextStageNum. While the game state is loading, Reset and ChangeKills do nothing, so a count
 * restored through SetKills is kept. SerializationFields mirrors the fields, with the mob list and
 * colour held as strings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MITBattleStage
{
	/// <summary>
	/// Pairs a weapon ID with a level; instances live in the static warpEnterWeaponCondition list,
	/// which all stages share.
	/// </summary>
	[Serializable]
	public class WarpEnterWeaponCondition
	{
		public int WeaponID;
		public int WeaponLevel;
	}

	public enum BattleStageType
	{
		Regular,
		Warp,
		/// <summary>
		/// Normal has the same underlying value as Regular, so the two compare equal.
		/// </summary>
		Normal = Regular,
	}

	/// <summary>
	/// Case-sensitive substring match on type, so a type of "superboss" also counts as a boss.
	/// </summary>
	public bool isBoss
	{
		get {
			return type.Contains("boss");
		}
	}

	public bool isSuperBoss
	{
		get {
			return type.Contains("superboss");
		}
	}

	public bool completed;

	public int num = -1;
	public string type = "common";
	public List<MITSpawnElement> enemies = new List<MITSpawnElement>();
	/// <summary>
	/// The kill target; Start may scale it with a LessLevelMobs effect.
	/// </summary>
	public int needkill = 5;
	public int enemieslimit = 5;
	public float spawnSpeed = 1.0f;

	public int locationNum;
	public int nextStageNum = -1;
	public double enemyHealthMultiplier = 0.25;
	public double enemyRewardMultiplier = 0.25;
	public MITClampedValue mobScale = new MITClampedValue(1f);
	public MITClampedValue mobSpeed = new MITClampedValue(1f);
	public float mobSpeedMiltiplyier = 1f;
	public int timeToComplete = 300;
	public int difficulty = 500;
	public Color mobsColor = Color.red;

	public MITNumberValue moneyMobRewardGoldAd = MITNumberValue.Zero;
	public MITNumberValue moneyMobRewardSphereAd = MITNumberValue.Zero;
	public MITNumberValue moneyMobRewardGold = MITNumberValue.Zero; // gold reward without ad

	public MITBattleStage.BattleStageType stageType;
	public static List<MITBattleStage.WarpEnterWeaponCondition> warpEnterWeaponCondition;
	public int warpExitNumber;

	internal int killed;

	/// <summary>
	/// Assigned in Start; ChangeKills and UpdateKillsIndicator read these references, so Start must
	/// run before them.
	/// </summary>
	private MITGameController gameController;
	private MITUI uiInstance;

	private MoneyMobReward mMoneyMobReward;

	public class SerializationFields
	{
		public int num = -1;
		public string type = "common";
		public int needkill = 5;
		public int enemieslimit = 5;
		public string mobs;
		public int locationNum;
		public int nextStageNum = -1;
		public double enemyHealthMultiplier = 0.25;
		public double enemyRewardMultiplier = 0.25;
		public MITClampedValue mobScale = new MITClampedValue(1f);
		public MITClampedValue mobSpeed = new MITClampedValue(1f);
		public int difficulty = 500;
		public string mobsColor;

		public MITNumberValue moneyMobRewardGoldAd = MITNumberValue.Zero;
		public MITNumberValue moneyMobRewardSphereAd = MITNumberValue.Zero;
		public MITNumberValue moneyMobRewardGold = MITNumberValue.Zero;
		public int timeToComplete = 300;

		public MITBattleStage.BattleStageType stageType;
		public int warpExitNumber;
	}

	public class SerializationFieldsList
	{
		public List<MITBattleStage.SerializationFields> list = new List<MITBattleStage.SerializationFields>();
	}

	/// <summary>
	/// On a boss stage, only calls with is_boss true count; ordinary kills are ignored. With
	/// needkill 5 and killed 4, the next counted kill completes the stage and skips both the save
	/// and the indicator update.
	/// </summary>
	public void ChangeKills(bool is_boss = false)
	{
		if (MITGameController.instance.LoadingGameState || (isBoss && !is_boss))
			return;
		
		killed++;
		if (killed >= needkill)
		{
			completed = true;
			gameController.ChangeStage(nextStageNum, true, false);
		}
		else
		{
			PlayerPrefs.SetInt("com.cyronor.tapodyssey.LevelKills", killed);
			UpdateKillsIndicator();
		}
	}

	/// <summary>
	/// Sets the count and the display but does not write PlayerPrefs.
	/// </summary>
	internal void SetKills(int value)
	{
		killed = value;
		UpdateKillsIndicator();
	}

	private void UpdateKillsIndicator()
	{
		uiInstance.progressIndicator.textKills.text = killed.ToString() + "/" + needkill.ToString();
		// The float casts avoid integer division; 3 of 5 kills gives 0.6 rather than 0.
		uiInstance.progressIndicator.imageProgress.fillAmount = ((float)killed) / ((float)needkill);
	}

	public void Start()
	{
		// Each start counts kills from zero; while the saved state loads, Reset keeps them.
		Reset();
		bool isBoss = this.isBoss;
		foreach (var effect in MITGameController.instance.ActiveEnhancementEffects)
		{
			if (effect.type == EnhancementType.LessLevelMobs)
			{
				// Rounds to the nearest integer, so a target of 5 with an effect value of 0.8
				// becomes 4.
				needkill = Mathf.RoundToInt(needkill * effect.value);
			}
			else if (isBoss && effect.type == EnhancementType.BossSlower)
			{
				// Changes MITGameController.CurrentStage, not necessarily this instance; the int
				// cast truncates, so 300 × 1.5 gives 450.
				MITGameController.CurrentStage.timeToComplete = (int)(MITGameController.CurrentStage.timeToComplete * effect.value);
			}
		}
		
		gameController = MITGameController.instance;
		// The stage's enemies replace the first wave's elements, so the sum of chances has to be
		// recalculated afterwards.
		gameController.enemySpawner.waves[0].elements = enemies;
		gameController.enemySpawner.waves[0].RecalculateSumChance();
		gameController.enemySpawner.timeBetweenSpawns = spawnSpeed;
		gameController.enemiesLimit = enemieslimit;
		gameController.enemySpawner.Reset();
		uiInstance = MITUI.instance;
		if (stageType == MITBattleStage.BattleStageType.Warp)
		{
			uiInstance.progressIndicator.textCurrentLevel.text = num.ToString();
		}
		else
		{
			uiInstance.progressIndicator.textCurrentLevel.text = num.ToString();
		}

		if (uiInstance.progressIndicator.textPrevLevel != null)
		{
			uiInstance.progressIndicator.textPrevLevel.text = (num - 1).ToString();
		}

		if (uiInstance.progressIndicator.textNextLevel != null)
		{
			uiInstance.progressIndicator.textNextLevel.text = (num + 1).ToString();
		}

		uiInstance.progressIndicator.textKills.text = killed.ToString() + "/" + needkill.ToString();
		uiInstance.progressIndicator.imageProgress.fillAmount = ((float)killed) / ((float)needkill);

		// EnemyObjectsInit runs last, after the spawner has been given the element list it fills.
		gameController.SetLocation(locationNum);
		gameController.ChangeMoney(MITNumberValue.Zero, MITGameController.Currency.Unspecified);
		EnemyObjectsInit();
	}

	/// <summary>
	/// Skipped while loading, so a kill count restored from the save is not wiped.
	/// </summary>
	public void Reset()
	{
		if (MITGameController.instance.LoadingGameState)
			return;
		
		killed = 0;
		PlayerPrefs.SetInt("com.cyronor.tapodyssey.LevelKills", 0);
	}

	/// <summary>
	/// Highest single-enemy reward × enemyRewardMultiplier × needkill; a max of 10 with 0.25 and 8
	/// kills gives 20. It reads enemyObj, which EnemyObjectsInit loads.
	/// </summary>
	public MITNumberValue GetMaxReward()
	{
		MITNumberValue reward = enemies[0].enemyObj.reward;
		for (int i = 0; i < enemies.Count; i++)
		{
			if (enemies[i].enemyObj.reward > reward)
			{
				reward = enemies[i].enemyObj.reward;
			}
		}

		return reward * enemyRewardMultiplier * needkill;
	}

	public void EnemyObjectsInit()
	{
		for (int i = 0; i < enemies.Count; i++)
		{
			enemies[i].Init();
			// The loaded prefab's reward is then replaced by the controller's per-enemy parameters
			// when the enemy's path is not empty.
			enemies[i].enemyObj = Resources.Load<MITEnemy>(enemies[i].path);
			if (enemies[i].enemyObj.path != "")
				enemies[i].enemyObj.reward = MITGameController.GetEnemyParams(enemies[i].enemyObj.path).reward;
		}
	}

	/// <summary>
	/// Cached: later calls return the same reward until reset is true or ResetMoneyMobReward clears
	/// it.
	/// </summary>
	public MoneyMobReward GetMoneyMobReward(bool reset = false)
	{
		if (!reset && mMoneyMobReward != null)
			return mMoneyMobReward;

		mMoneyMobReward = new MoneyMobReward();
		// A roll below 0.1 gives gold without an ad (10%), 0.1 up to 0.2 gives a sphere with an ad
		// (10%), and anything else gives gold with an ad (80%).
		float rnd = UnityEngine.Random.Range(0f, 1f);
		if (rnd < 0.1f)
		{
			// без рекламы, и без сферы
			mMoneyMobReward.ad = false;
			mMoneyMobReward.sphere = false;

			mMoneyMobReward.value = moneyMobRewardGold;
		}
		else if (rnd < 0.2f) {
			// с рекламой, и с сферой
			mMoneyMobReward.ad = true;
			mMoneyMobReward.sphere = true;

			mMoneyMobReward.value = moneyMobRewardSphereAd;
		}
		else
		{
			// с рекламой, но без сферы
			mMoneyMobReward.ad = true;
			mMoneyMobReward.sphere = false;

			mMoneyMobReward.value = moneyMobRewardGoldAd;
		}

		return mMoneyMobReward;
	}

	public void ResetMoneyMobReward()
	{
		mMoneyMobReward = null;
	}
}

/// <summary>
/// Result of one money-mob roll: the amount and whether it is a sphere and needs an ad.
/// </summary>
public class MoneyMobReward
{
	public MITNumberValue value;
	public bool sphere;
	public bool ad;

	public string ToString()
	{
		// For example, an ad sphere reward prints as "ad sphere " followed by the value.
		return (ad ? "ad " : "free ") + (sphere ? "sphere " : "gold ")  + value.ToString();
	}
}
