using UnityEngine;

/// <summary>
/// Counts rendered frames and keeps the frames per second of the last measured interval.
/// </summary>
public class FPSCounter : MonoBehaviour
{
	public float measurePeriod = 0.5f;

	public static float CurrentValue { get; private set; }

	private int mFrames = 0;
	private float mTime = 0;

	void Update()
	{
		mFrames++;
		mTime += Time.unscaledDeltaTime;
		if (mTime >= measurePeriod)
		{
			CurrentValue = mFrames / mTime;
			mFrames = 0;
			mTime = 0;
		}
	}
}
