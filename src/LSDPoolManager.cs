/*
 * Holds object pools for shells, effects, enemies, and gold and sphere coins. Pools for the first
 * three are keyed by the prefab's path field. A shared instance gives out and takes back pooled
 * objects. Awake builds shell and effect pools from every prefab under their resource folders.
 * Enemy and coin pools exist only after InitPools, and only then does IsInitialized become true.
 * Pool sizes come from the serialized parameter blocks at the bottom, which Unity fills from the
 * inspector before Awake runs.
 */
using System.Collections.Generic;
using UnityEngine;
using LSDPool;

[System.Serializable]
public class LSDPoolManager : MonoBehaviour
{
	#region Fields

	/// <summary>
	/// Assigned in Awake, so the last instance to wake is the one used.
	/// </summary>
	[HideInInspector]
	public static LSDPoolManager SharedInstance;

	#region private

	/// <summary>
	/// Keyed by the path field of each loaded enemy prefab; null until LoadEnemies runs.
	/// </summary>
	Dictionary<string, ObjectPooler<MITEnemy>>_enemyPoolers = null;

	ObjectPooler<MITCoin> _coinGoldPooler = null;
	ObjectPooler<MITCoin> _coinSpherePooler = null;
	Dictionary<string, ObjectPooler<MITEffect>>_effectPoolers = null;
	Dictionary<string, ObjectPooler<MITShell>>_shellPoolers = null;

	/// <summary>
	/// IsInitialized needs all three flags. The coin pools have no flag of their own; InitPools
	/// creates them alongside the enemy pools.
	/// </summary>
	bool _isShellPoolersInitialized = false;
	bool _isEffectPoolersInitialized = false;
	bool _isEnemyPoolersInitialized = false;
	#endregion
	#region props
	public bool IsInitialized { get { return _isShellPoolersInitialized && _isEffectPoolersInitialized && _isEnemyPoolersInitialized; } }
	public bool IsEffectsInitialized { get { return _isEffectPoolersInitialized; } }
	#endregion
	#endregion

	#region LifeCycle
	void Awake()
    {
        SharedInstance = this;
		_isShellPoolersInitialized = LoadShells();
        _isEffectPoolersInitialized = LoadEffects();
	}
	void Start()
    {
    }
#endregion
	#region Additional methods
	#region Load|Init
	public bool LoadEnemies()
	{
        // Cleared first so IsInitialized reads false while pools are rebuilt. The new dictionary
        // replaces any earlier enemy pools rather than adding to them.
        _isEnemyPoolersInitialized = false;
		_enemyPoolers = new Dictionary<string, ObjectPooler<MITEnemy>>();
		// One params object is reused; only ElementForPooling changes for each prefab before its
		// pooler is constructed.
		PoolParams<MITEnemy> _poolParams = new PoolParams<MITEnemy>
		{
            PoolExtendStep = CommonEnemyParams.PoolExtendStep,
			PoolBaseCapacity = CommonEnemyParams.PoolBaseCapacity,
			ImmidiatelyExtendPercentOfStep = CommonEnemyParams.ImmidiatelyExtendPercentOfStep
		};

		MITEnemy[] enemies = Resources.LoadAll<MITEnemy>("Prefabs/Enemies/");
		foreach (MITEnemy enemy in enemies)
		{
			_poolParams.ElementForPooling = enemy;
			// Dictionary.Add throws if two loaded prefabs share the same path value.
			_enemyPoolers.Add(enemy.path, new ObjectPooler<MITEnemy>(_poolParams));
		}
		return true;
	}
    public bool LoadEffects()
    {
        _effectPoolers = new Dictionary<string, ObjectPooler<MITEffect>>();

        PoolParams<MITEffect> _poolParams = new PoolParams<MITEffect>
        {
            PoolExtendStep = CommonEffectParams.PoolExtendStep,
			PoolBaseCapacity = CommonEffectParams.PoolBaseCapacity,
			ImmidiatelyExtendPercentOfStep = CommonEffectParams.ImmidiatelyExtendPercentOfStep
        };

        var e = Resources.LoadAll<MITEffect>("Prefabs/Effects/");
        foreach (var b in e)
        {
            _poolParams.ElementForPooling = b;
            _effectPoolers.Add(b.path, new ObjectPooler<MITEffect>(_poolParams));
        }
        return true;
	}
	public bool LoadShells()
	{
		_shellPoolers = new Dictionary<string, ObjectPooler<MITShell>>();

		PoolParams<MITShell> _poolParams = new PoolParams<MITShell>
		{
            PoolExtendStep = CommonShellParams.PoolExtendStep,
			PoolBaseCapacity = CommonShellParams.PoolBaseCapacity,
			ImmidiatelyExtendPercentOfStep = CommonShellParams.ImmidiatelyExtendPercentOfStep
		};

		var e = Resources.LoadAll<MITShell>("Prefabs/Shells/");
        foreach (var b in e)
		{
			_poolParams.ElementForPooling = b;
			_shellPoolers.Add(b.path, new ObjectPooler<MITShell>(_poolParams));
		}
		return true;
	}

    /// <summary>
    /// Must run before any coin or enemy getter or returner, because those fields are null until it
    /// does.
    /// </summary>
    public void InitPools()
    {
		var Coin = Resources.Load<MITCoin>("Prefabs/Coins/Coin");
		var poolParamsGold = new PoolParams<MITCoin>
		{
            ElementForPooling = Coin,
			ImmidiatelyExtendPercentOfStep = CommonGoldCoinsParams.ImmidiatelyExtendPercentOfStep,
			PoolBaseCapacity = CommonGoldCoinsParams.PoolBaseCapacity,
			PoolExtendStep = CommonGoldCoinsParams.PoolExtendStep
		};
		_coinGoldPooler = new ObjectPooler<MITCoin>(poolParamsGold);

		var Sphere = Resources.Load<MITCoin>("Prefabs/Spheres/Sphere");
		var poolParamsSphere = new PoolParams<MITCoin>
		{
			ElementForPooling = Sphere,
			ImmidiatelyExtendPercentOfStep = CommonSphereCoinsParams.ImmidiatelyExtendPercentOfStep,
			PoolBaseCapacity = CommonSphereCoinsParams.PoolBaseCapacity,
			PoolExtendStep = CommonSphereCoinsParams.PoolExtendStep
		};
		_coinSpherePooler = new ObjectPooler<MITCoin>(poolParamsSphere);
		_isEnemyPoolersInitialized = LoadEnemies();
	}
	#endregion

	#region Getters

	/// <summary>
	/// An unknown path throws KeyNotFoundException; the key is the prefab's path field.
	/// </summary>
	public MITShell GetShellFromPool(string path)
	{
		return _shellPoolers[path].GetPooledObject();
	}
	public MITEffect GetEffectFromPool(string path)
    {
		return _effectPoolers[path].GetPooledObject();
	}
	public MITEnemy GetEnemyFromPool(string path)
	{
		return _enemyPoolers[path].GetPooledObject();
	}

	#endregion
	#region Returners
	/// <summary>
	/// Objects must be returned under the same path they were taken with, so they reach the pool
	/// that created them.
	/// </summary>
	public void ReturnEnemyToPool(string path, MITEnemy obj)
	{
		_enemyPoolers[path].ReturnObjectToPool(obj);
	}
	public void ReturnShellToPool(string path, MITShell obj)
	{
		_shellPoolers[path].ReturnObjectToPool(obj);
	}
	public void ReturnEffectToPool(string path, MITEffect obj)
	{
		_effectPoolers[path].ReturnObjectToPool(obj);
	}

	public MITCoin GetGoldFromPool(){
		return _coinGoldPooler.GetPooledObject();
	}
	public MITCoin GetSphereFromPool(){
		return _coinSpherePooler.GetPooledObject();
	}
	public void ReturnGoldToPool(MITCoin obj){
		_coinGoldPooler.ReturnObjectToPool(obj);
	}
	public void ReturnSphereToPool(MITCoin obj){
		_coinSpherePooler.ReturnObjectToPool(obj);
	}
	#endregion
	#endregion

	public enum ObjectType
    {
        Shell,
        Enemy,
        Back,
        Effect,
    }

	[Header("Pooled objects settings")]
	public OnlyNumberPoolParams CommonGoldCoinsParams = new OnlyNumberPoolParams { PoolExtendStep = 20, PoolBaseCapacity = 40, ImmidiatelyExtendPercentOfStep = 0.3f };
	public OnlyNumberPoolParams CommonSphereCoinsParams = new OnlyNumberPoolParams { PoolExtendStep = 20, PoolBaseCapacity = 40, ImmidiatelyExtendPercentOfStep = 0.3f };
	public OnlyNumberPoolParams CommonEnemyParams = new OnlyNumberPoolParams { PoolBaseCapacity = 20, PoolExtendStep = 10, ImmidiatelyExtendPercentOfStep = 0.3f };
    public OnlyNumberPoolParams CommonEffectParams = new OnlyNumberPoolParams { PoolBaseCapacity = 20, PoolExtendStep = 10, ImmidiatelyExtendPercentOfStep = 0.3f };
    public OnlyNumberPoolParams CommonShellParams = new OnlyNumberPoolParams { PoolBaseCapacity = 20, PoolExtendStep = 10, ImmidiatelyExtendPercentOfStep = 0.3f };

	[Header("Common pool settings")]
	public float NextUpdateTimeInSeconds = 1f;
}
