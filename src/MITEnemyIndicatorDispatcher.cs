/*
 * Shows on-screen indicators for boss and money enemies that sit above the player, driven by the
 * enemy spawn, destroy and visibility events it subscribes to in Awake and drops in OnDestroy.
 * Indicators are reused: one whose target is null counts as free. New ones come from a Resources
 * prefab until maxIndicators exist. indicatorsDict links each tracked enemy to the indicator
 * currently pointing at it.
 */
using UnityEngine;
using System.Collections.Generic;
public class MITEnemyIndicatorDispatcher : MonoBehaviour
{
	public static MITEnemyIndicatorDispatcher instance;
	public bool showIndicators = true;
	public int maxIndicators = 3;
	public List<MITUIEnemyIndicator> indicators = new List<MITUIEnemyIndicator> ();
	public Transform parent;
	Object EnemyIndicatorObj;
	void Awake()
	{
		instance = this;
		indicators.Clear ();
		indicatorsDict.Clear ();
		Subscribe ();
		EnemyIndicatorObj = Resources.Load ("Prefabs/GUI/EnemyIndicator");
	}
	/// <summary>
	/// Holds each enemy at most once. Entries leave only through DeactivateIndicator, which looks
	/// them up by the indicator's target.
	/// </summary>
	public Dictionary<MITEnemy,MITUIEnemyIndicator> indicatorsDict = new Dictionary<MITEnemy,MITUIEnemyIndicator> ();
	void OnEnemySpawn(MITEnemy enemy)
	{
		ActivateIndicator (enemy);
	}
	/// <summary>
	/// Returns the first indicator with no target. When none is free it asks AddNewIndicator, which
	/// yields null once the cap is reached.
	/// </summary>
	MITUIEnemyIndicator GetFreeIndicator()
	{
		for (int i = 0; i < indicators.Count; i++) {
			if (indicators [i].target == null) {
				return indicators [i];
			}
		}
		return AddNewIndicator ();
	}
	void OnEnemyDestroy(MITEnemy enemy)
	{
		if (enemy.tracking && indicatorsDict.ContainsKey (enemy)) {
			DeactivateIndicator (indicatorsDict [enemy]);
		}
	}
	void OnEnemyVisible(MITEnemy enemy, bool val)
	{
		if (enemy != null) {
			// An enemy coming into view loses its indicator. One leaving view gets one, subject to
			// ActivateIndicator's filters.
			if(val){
				if(enemy.tracking && indicatorsDict.ContainsKey(enemy)){
					DeactivateIndicator(indicatorsDict[enemy]);
				}
			}else{
				ActivateIndicator(enemy);
			}
		}
	}
	MITUIEnemyIndicator AddNewIndicator()
	{
		// With the default cap of 3 and three busy indicators, nothing is created and the enemy
		// stays unmarked.
		if (maxIndicators == indicators.Count)
			return null;
		var obj = Instantiate (EnemyIndicatorObj, MITGameController.instance.player.transform.position, Quaternion.identity) as GameObject;
		if (obj != null) {
			var ind = obj.GetComponent<MITUIEnemyIndicator> ();
			if (ind != null) {
				ind.myRectTransform.anchoredPosition = new Vector2 (0f, 0f);
				// The anchored position set before reparenting is kept as a local one, so the
				// instance starts at the parent's local origin.
				ind.transform.SetParent (parent, false);
				ind.myRectTransform.localScale = new Vector3 (0.5f, 0.5f, 0.5f);
				indicators.Add (ind);
				return ind;
			} else {
				Debug.LogError ("Component MITUIEnemyIndicator from EnemyInditator is null");
				return null;
			}
		} else {
			Debug.LogError ("Instantiate EnemyIndicator is null");
			return null;
		}

	}
	/// <summary>
	/// Static, so it relies on instance having been set in Awake.
	/// </summary>
	public static void DeactivateIndicator(MITUIEnemyIndicator ind)
	{
		if (ind.target != null && instance.indicatorsDict.ContainsKey (ind.target)) {
			instance.indicatorsDict.Remove(ind.target);
		}
		ind.SetTarget (null);
	}
	void ActivateIndicator(MITEnemy enemy)
	{
		if (enemy == null || (!enemy.isBoss && !enemy.isMoney))
			return;

		// Only enemies higher than the player's model get an indicator.
		if (enemy.transform.position.y <= MITGameController.instance.player.modelPos.y)
			return;
		MITUIEnemyIndicator ind = GetFreeIndicator ();
		if (ind == null) {
			return;
		}

		if (!indicatorsDict.ContainsKey (enemy)) {
			indicatorsDict.Add(enemy, ind);
			ind.SetTarget (enemy);
		} else {
			// An enemy already mapped is detached first. Its entry is removed through the
			// indicator's target, so the repeated call then takes the add branch.
			DeactivateIndicator(indicatorsDict[enemy]);
			ActivateIndicator(enemy);
		}
	}
	void Subscribe()
	{
		MITGameController.EnemyDestroyEvent += OnEnemyDestroy;
		MITGameController.EnemySpawnEvent += OnEnemySpawn;
		MITGameController.EnemyVisibleEvent += OnEnemyVisible;
	}
	void UnSubscribe()
	{
		MITGameController.EnemyDestroyEvent -= OnEnemyDestroy;
		MITGameController.EnemySpawnEvent -= OnEnemySpawn;
		MITGameController.EnemyVisibleEvent -= OnEnemyVisible;
	}
	void OnDestroy()
	{
		// The events are static, so they would keep calling this destroyed object if it stayed
		// subscribed.
		UnSubscribe ();
	}
}
