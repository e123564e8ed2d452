/*
 * A shell that flies straight, then after a random delay turns toward the nearest enemy for a
 * random time. Start replaces each range setting with one value drawn from it. Update counts down
 * homingDelay, then captures a target and rotates by rotateSpeed each frame while homingTime
 * lasts. FakeDestroy refreshes both timers and drops the target for pool reuse.
 */
using UnityEngine;

public class MITMissile : MITShell
{
	[Header("Missile settings")]
	public MITClampedValue homingDelay = new MITClampedValue(0.25f, 0.5f, 0.75f);
	public MITClampedValue homingTime = new MITClampedValue(1f, 1.5f, 2f);
	public MITClampedValue rotateSpeed = new MITClampedValue(1f, 2f, 3f);

	private MITEnemy target;
	float angleToTarget;

	protected override void Start()
	{
		base.Start();

		homingDelay = new MITClampedValue(0, 0, homingDelay.RandomValue());
		homingTime = new MITClampedValue(0, 0, homingTime.RandomValue());
		rotateSpeed = new MITClampedValue(0, 0, rotateSpeed.RandomValue());
		
		homingDelay.Refresh();
		homingTime.Refresh();
		rotateSpeed.Refresh();
	}

	protected override void Update()
	{
		base.Update();

		if (!active)
			return;
		
		if (!homingDelay.minimum)
		{
			homingDelay.current -= Time.deltaTime;
		}
		else
		{
			// A dead target is dropped, and capture is retried on the next frame.
			if (target == null)
			{
				TargetCapture();
				
				if (target == null)
					return;
			}
			else if (target.IsDead)
			{
				target = null;
				return;
			}
			
			if (!homingTime.minimum)
			{
				// The sign of this dot product picks the turn direction, and zero gives no turn.
				angleToTarget = Vector3.Dot(transform.right.normalized, (transform.position - target.transform.position).normalized);

				if (angleToTarget < 0)
				{
					transf.Rotate(0, 0, -(float)rotateSpeed);
				}
				else if (angleToTarget > 0)
				{							
					transf.Rotate(0, 0, (float)rotateSpeed);
				}

				homingTime.current -= Time.deltaTime;
			}


		}
	}

	private void TargetCapture()
	{
		target = MITGameController.GetNearestEnemy(transform);
	}

    protected override void FakeDestroy()
    {
        base.FakeDestroy();

		homingDelay.Refresh();
		homingTime.Refresh();

		target = null;
    }
}
