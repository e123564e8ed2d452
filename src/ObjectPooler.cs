/*
 * Keeps inactive copies of one prefab component on a stack. The constructor prebuilds
 * BasePoolCapacity copies. GetPooledObject pops one, growing the stack first when it is empty, and
 * ReturnObjectToPool deactivates an object and pushes it back. UpdateSizeIfNeed tops the stock up
 * when it runs low. Objects come out still inactive, so the caller activates them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LSDPool;

public class ObjectPooler<T> where T : MonoBehaviour
{
	public int BasePoolCapacity { get; private set; }

	public int PoolExtendStep { get; private set; }

	public int ImmidiatelyPoolExtendCount { get; private set; }

	public ObjectPooler(PoolParams<T> poolInfo)
	{
		this._objectToPool = poolInfo.ElementForPooling;
		this.BasePoolCapacity = poolInfo.PoolBaseCapacity;
		this.PoolExtendStep = poolInfo.PoolExtendStep;
		// A step of 10 at 0.3 gives 3; the cast truncates, so a result of 0 leaves an empty pool
		// unable to grow in GetPooledObject, and Pop then throws InvalidOperationException.
		this.ImmidiatelyPoolExtendCount = (int)(this.PoolExtendStep * poolInfo.ImmidiatelyExtendPercentOfStep);
		this.Init();
	}

	public void Init()
	{
		this.ExtendPool(this.BasePoolCapacity);
	}

	public void UpdateSizeIfNeed()
	{
		// With a step of 10, another 10 copies are made once 5 or fewer remain.
		if (this._unusedPoolObjects.Count <= this.PoolExtendStep / 2)
		{
			this.ExtendPool(this.PoolExtendStep);
		}
	}

	private void ExtendPool(int count)
	{
		for (int i = 0; i < count; i++)
		{
			T t = UnityEngine.Object.Instantiate<T>(this._objectToPool);
			t.gameObject.SetActive(false);
			this._unusedPoolObjects.Push(t);
		}
	}

	public void ReturnObjectToPool(T obj)
	{
		obj.gameObject.SetActive(false);
		this._unusedPoolObjects.Push(obj);
	}

	public T GetPooledObject()
	{
		if (this._unusedPoolObjects.Count > 0)
		{
			return this._unusedPoolObjects.Pop();
		}
		this.ExtendPool(this.ImmidiatelyPoolExtendCount);
		return this._unusedPoolObjects.Pop();
	}

	private readonly T _objectToPool;

	private readonly Stack<T> _unusedPoolObjects = new Stack<T>();
}
