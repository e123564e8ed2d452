/*
 * Spawns enemies over time from a list of waves at random spawn points, through one static
 * instance. StartSpawn loops through the waves forever. It pauses while a money storm runs outside
 * boss stages, and while the enemy limit is reached. MoneyStormCoroutine spawns money mobs at
 * bossPoint while a storm lasts. Reset restarts the wave loop, OnDisable stops both coroutines,
 * and OnEnable starts them again once Start has built the money mob element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MITSpawner : MonoBehaviour
{
	private void Awake()
	{
		MITSpawner.instance = this;
	}

	private void Start()
	{
		this.mMoneyMobSpawnElement = new MITSpawnElement();
		this.mMoneyMobSpawnElement.name = "money_mob";
		this.mMoneyMobSpawnElement.objectType = MITPool.ObjectType.Enemy;
		this.mMoneyMobSpawnElement.path = "Prefabs/Enemies/Level_1/1_money_enemy";
		this.mMoneyMobSpawnElement.isMoneyMob = true;
		// Through Reset, which stops the run a stage change may have started before Start.
		this.Reset();
		this.mMoneyStormCoroutine = base.StartCoroutine(this.MoneyStormCoroutine());
	}

	public void Reset()
	{
		// Coroutines cannot start on an inactive object; stopping the previous run first keeps
		// only one wave loop going.
		if (base.gameObject.activeSelf)
		{
			if (this.mStartSpawnCoroutine != null)
			{
				base.StopCoroutine(this.mStartSpawnCoroutine);
			}
			this.mStartSpawnCoroutine = base.StartCoroutine(this.StartSpawn());
		}
	}

	public IEnumerator StartSpawn()
	{
		while (!MITGameController.Initialized || !LSDPoolManager.SharedInstance.IsInitialized)
		{
			yield return null;
		}
		// Read once per run, so a change of stage takes effect only after Reset.
		bool boss_mode = MITGameController.CurrentStage.isBoss;
		for (;;)
		{
			if (MITGameController.instance.moneyStormMode && !boss_mode)
			{
				yield return null;
				continue;
			}
			for (int i = 0; i < this.waves.Count; i++)
			{
				MITSpawnWave curWave = this.waves[i];
				// A wave spawns spawnCount elements, timeBetweenSpawns apart, and then waits
				// timeBetweenWaves.
				for (int k = 0; k < curWave.spawnCount; k++)
				{
					// In boss mode the cap is ignored once the boss is gone, so spawning carries
					// on even at the limit.
					while (MITGameController.MaxEnemies && (!boss_mode || MITGameController.instance.boss != null))
					{
						yield return null;
					}
					this.lastPoint = this.spawnPoints[UnityEngine.Random.Range(0, this.spawnPoints.Count)];
					// Boss mode and single-element waves always use the first element and skip the
					// weighted draw.
					if (boss_mode || curWave.elements.Count == 1)
					{
						curWave.elements[0].Spawn(this.lastPoint);
					}
					else
					{
						// With chances 1 and 3 and sumChance 4, a draw of 2.5 passes the first
						// threshold (1) and stops at the second (4), spawning the second element.
						// The lower bound above zero means an element with chance 0 is never
						// picked.
						float randomNum = UnityEngine.Random.Range(float.Epsilon, curWave.sumChance);
						float accum = 0f;
						for (int j = 0; j < curWave.elements.Count; j++)
						{
							float chance = curWave.elements[j].chance;
							if (randomNum <= chance + accum)
							{
								curWave.elements[j].Spawn(this.lastPoint);
								break;
							}
							accum += chance;
						}
					}
					// Waits count frame time, so each delay rounds up to a whole frame.
					for (float elementWaiter = 0f; elementWaiter < this.timeBetweenSpawns * this.spawnTimeFactor; elementWaiter += Time.deltaTime)
					{
						yield return null;
					}
				}
				for (float waveWaiter = 0f; waveWaiter < this.timeBetweenWaves; waveWaiter += Time.deltaTime)
				{
					yield return null;
				}
			}
			// Unless infinity is set, each full pass takes one off activateCount while it is
			// positive; when activateCount.minimum is true the next pass begins without yielding a
			// frame.
			if (!this.infinity && this.activateCount.current > 0f)
			{
				this.activateCount.current -= 1f;
				if (this.activateCount.minimum)
				{
					continue;
				}
			}
			// A frame between rounds, so a spawner without waves does not spin forever.
			yield return null;
		}
	}

	private IEnumerator MoneyStormCoroutine()
	{
		for (;;)
		{
			if (MITGameController.instance.moneyStormMode)
			{
				// Money mobs always appear at bossPoint, and this loop does not check the enemy
				// limit.
				this.mMoneyMobSpawnElement.Spawn(this.bossPoint);
				for (float elementWaiter = 0f; elementWaiter < this.timeBetweenSpawns * this.spawnTimeFactor; elementWaiter += Time.deltaTime)
				{
					yield return null;
				}
			}
			yield return null;
		}
	}

	public void EnableMoneyMobGeneration()
	{
		this.mMoneyMobAvailable = true;
	}

	private void OnEnable()
	{
		// Once Start has run, a spawner enabled again takes up the waves and the money storm that
		// OnDisable stopped.
		if (this.mMoneyMobSpawnElement != null)
		{
			this.Reset();
			this.mMoneyStormCoroutine = base.StartCoroutine(this.MoneyStormCoroutine());
		}
	}

	private void OnDisable()
	{
		if (this.mStartSpawnCoroutine != null)
		{
			base.StopCoroutine(this.mStartSpawnCoroutine);
			// Cleared so that Reset and OnEnable start fresh runs instead of stopping coroutines
			// that have already ended.
			this.mStartSpawnCoroutine = null;
		}
		if (this.mMoneyStormCoroutine != null)
		{
			base.StopCoroutine(this.mMoneyStormCoroutine);
			this.mMoneyStormCoroutine = null;
		}
	}

	private void OnDrawGizmos()
	{
		if (this.drawGizmos)
		{
			for (int i = 0; i < this.spawnPoints.Count; i++)
			{
				Gizmos.color = Color.red;
				// The spawn point that is also bossPoint is drawn larger.
				Gizmos.DrawSphere(this.spawnPoints[i].position, (this.bossPoint == this.spawnPoints[i]) ? 0.5f : 0.2f);
			}
		}
	}

	public List<Transform> spawnPoints = new List<Transform>();

	public bool infinity;

	public List<MITSpawnWave> waves = new List<MITSpawnWave>();

	public float timeBetweenWaves = 1f;

	public float timeBetweenSpawns = 1f;

	public MITClampedValue activateCount = new MITClampedValue(0f, 10f, 10f);

	/// <summary>
	/// Scales timeBetweenSpawns in both coroutines but not timeBetweenWaves.
	/// </summary>
	public float spawnTimeFactor = 1f;

	public float moneyMobPropability = 0.1f;

	public float moneyMobTimeout = 300f;

	public bool drawGizmos = true;

	public Transform bossPoint;

	private Transform lastPoint;

	private MITSpawnElement mMoneyMobSpawnElement;

	public bool mMoneyMobAvailable;

	public static MITSpawner instance;

	private Coroutine mStartSpawnCoroutine;

	private Coroutine mMoneyStormCoroutine;
}
