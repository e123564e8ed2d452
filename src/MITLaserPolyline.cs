/*
 * Draws the laser beam as a jagged line whose end vertices are the start and end points and whose
 * middle vertices are randomly pushed sideways. They are rebuilt on enable, whenever the base ray
 * moves the end point, and every updateInterval seconds, so the beam flickers.
 */
using UnityEngine;

public class MITLaserPolyline : MITLaserRay
{
	public int numPoints = 4;
	public float maxDeviationX = 1;
	public float maxDeviationY = 0.5f;
	public float updateInterval = 0.03f;

	/// <summary>
	/// Countdown to the next rebuild. It starts at -1, so Update does nothing until OnEnable sets
	/// it, and a non-positive updateInterval stops the timed rebuilds.
	/// </summary>
	float mUpdateTimeout = -1;
	protected Vector3 mStartPosition = Vector3.zero;

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void Update()
	{
		base.Update();

		if (mUpdateTimeout > 0)
		{
			mUpdateTimeout -= Time.deltaTime;
			if (mUpdateTimeout < 0)
			{
				mUpdateTimeout = updateInterval;
				UpdateLinePoints();
			}
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		mUpdateTimeout = updateInterval;
		UpdateLinePoints();
	}

	protected override void OnDisable()
	{
		base.OnDisable();
	}

	protected override void SetStartPosition(Vector3 pos)
	{
		base.SetStartPosition(pos);
		mStartPosition = pos;
	}

	protected override void SetEndPosition(Vector3 pos)
	{
		endPoint.localPosition = pos;

		hitEffectObject.localPosition = pos;

		if (additionalEffect != null)
		{
			additionalEffect.transform.localPosition = new Vector3(0, 0, pos.z / 2);

			var shape = additionalEffect.shape;
			shape.radius = pos.z / 3;
		}

		UpdateLinePoints();
	}

	protected void UpdateLinePoints()
	{
		if (lineRenderer != null)
		{
			if (numPoints < 2)
				numPoints = 2;

			for (int i = 0; i < numPoints; i++)
			{
				Vector3 pos;

				if (i == 0)
				{
					pos = mStartPosition;
				}
				else if (i == numPoints - 1)
				{
					pos = endPoint.localPosition;
				}
				else
				{
					// With numPoints 4, middle vertices 1 and 2 sit at t = 1/3 and 2/3 along the
					// line, each offset by up to maxDeviationX and maxDeviationY.
					float t = (float)i / (float)(numPoints - 1);
					pos = mStartPosition + (endPoint.localPosition - mStartPosition) * t;

					pos.x += Random.Range(-1 * maxDeviationX, maxDeviationX);
					pos.y += Random.Range(-1 * maxDeviationY, maxDeviationY);
				}

				lineRenderer.SetPosition(i, pos);
			}
		}
	}
}
