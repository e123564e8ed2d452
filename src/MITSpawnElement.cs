/*
 * Describes one kind of object a wave can spawn and places it in the scene. Init fixes the prefab
 * path once. Spawn takes an enemy from the shared pool, marks it as a money mob or a boss,
 * positions it, activates it and then notifies the game controller before the enemy's own OnSpawn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MITSpawnElement
{
	public void Init()
	{
		if (!this.inited)
		{
			// An assigned enemy object overrides whatever path was typed in.
			if (this.enemyObj != null)
			{
				this.path = this.enemyObj.path;
			}
			if (this.objectType == MITPool.ObjectType.Enemy && !this.path.Contains("Prefabs/Enemies/Level_"))
			{
				// The folder is named after the first character of the path, so "3_drone" becomes
				// "Prefabs/Enemies/Level_3/3_drone".
				this.path = "Prefabs/Enemies/Level_" + this.path[0].ToString() + "/" + this.path;
			}
			this.inited = true;
		}
	}

	public Transform Spawn(Transform point)
	{
		GameObject gameObject = null;
		this.Init();
		MITEnemy enemy = null;
		// Only the Enemy type creates an object; any other type leaves it null and Spawn returns
		// null.
		switch (this.objectType)
		{
		case MITPool.ObjectType.Enemy:
			enemy = LSDPoolManager.SharedInstance.GetEnemyFromPool(this.path);
			enemy.Respawn();
			enemy.path = this.path;
			enemy.ActivateHPText(MITGameController.instance.hpText);
			enemy.leaving = false;
			gameObject = enemy.gameObject;
			break;
		}
		if (gameObject == null)
		{
			return null;
		}
		Vector3 position = gameObject.transform.position;
		Quaternion rotation = gameObject.transform.rotation;
		if (enemy != null)
		{
			if (this.isMoneyMob)
			{
				enemy.isMoney = true;
				enemy.isMoneyStormItem = MITGameController.instance.moneyStormMode;
			}
			else
			{
				// Non-money enemies take their boss flag from the current stage, so every enemy
				// spawned on a boss stage counts as a boss.
				enemy.isBoss = MITGameController.CurrentStage.isBoss;
			}
			if (enemy.isBoss)
			{
				position = MITGameController.instance.enemySpawner.bossPoint.position;
				rotation = MITGameController.instance.enemySpawner.bossPoint.rotation;
			}
			else
			{
				// Ordinary enemies land up to 1.25 units left or right of the chosen point, at the
				// point's height.
				float offsetX = UnityEngine.Random.Range(-1.25f, 1.25f);
				position = new Vector3(point.position.x + offsetX, point.position.y, point.position.z);
				rotation = point.rotation;
			}
		}
		else
		{
			position = point.position;
			rotation = point.rotation;
		}
		// Z is forced to 0 so that every spawn sits on the same plane, whatever the point's depth.
		position.z = 0f;
		gameObject.transform.position = position;
		gameObject.transform.rotation = rotation;
		gameObject.SetActive(true);
		MITGameController.OnEnemySpawn(enemy);
		if (enemy != null)
		{
			enemy.OnSpawn();
		}
		return gameObject.transform;
	}

	public string name = "new_element";

	public MITPool.ObjectType objectType = MITPool.ObjectType.Enemy;

	public float chance = 1f;

	public string path = "";

	public MITEnemy enemyObj;

	public List<MITNumberValue> enemyHealth;

	public bool isMoneyMob;

	private bool inited;
}
