namespace LSDPool
{
	/// <summary>
	/// Pool sizes: base capacity, growth step and the share of a step added at once when the pool runs dry.
	/// </summary>
	[System.Serializable]
	public class OnlyNumberPoolParams
	{
		public int PoolBaseCapacity;
		public int PoolExtendStep;
		public float ImmidiatelyExtendPercentOfStep;
	}

	/// <summary>
	/// Pool sizes together with the prefab that the pool copies.
	/// </summary>
	public class PoolParams<T> : OnlyNumberPoolParams
	{
		public T ElementForPooling;
	}
}
