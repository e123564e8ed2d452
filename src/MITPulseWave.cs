/*
 * An expanding pulse that damages each enemy at most once while its radius grows toward hitRadius
 * over gun.ShellSpeed seconds. OnEnable calls Init: the first call starts a coroutine that waits
 * for gun before sizing the particle system and timers, and later calls resize them directly.
 * Update advances lifeTime, sets radius to the same percent, and pools the pulse once lifeTime
 * peaks. FixedUpdate checks hits each physics step.
 */
using UnityEngine;

public class MITPulseWave : MITShell
{
	[Header("Wave settings")]
        
	public MITClampedValue radius = new MITClampedValue();
	public MITClampedValue lifeTime = new MITClampedValue();
		
	/// <summary>
	/// Enemies already hit by this pulse. FakeDestroy clears it so a reused pulse can hit them
	/// again.
	/// </summary>
	private System.Collections.Generic.List<MITEnemy> damagedEnemies = new System.Collections.Generic.List<MITEnemy>();
	private ParticleSystem particle;
	private bool inited;
	Coroutine mWaitGunAndInitCoroutine;

	protected override void Update()
	{
		if(!inited)
			return;

		if(!lifeTime.peaked)
		{
			lifeTime.current += Time.deltaTime;
			
			radius.SetPercent(lifeTime.percent);
		}
		else
		{
            FakeDestroy();
		}
	}

	protected override void FixedUpdate()
	{
		if (gun == null)
			return;

		CheckHit();
	}

	protected override void CheckHit()
	{
		for(int i = 0; i<MITGameController.instance.enemies.Count; i++)
		{
			var e = MITGameController.instance.enemies[i];
			if(e == null || !e.gameObject.activeSelf)
				continue;
            
			if (damagedEnemies.Contains(e))
				continue;
			
			// Each hit deals the gun's full Damage once, not a per-second amount.
			MITNumberValue damage = gun.Damage;
			
			Vector3 direction = e.transform.position - transf.position;
			direction.z = 0;
			
			Vector3 pos = transf.position;
			pos.z = 0;
			Vector3 enemyPos = e.transform.position;
			enemyPos.z = 0;
			
			// An enemy is hit if its centre lies inside the radius. Failing that, it is hit if any
			// region's circle overlaps the pulse, with the centre distance compared squared
			// against the sum of both radii.
			if (Vector3.Distance(enemyPos, pos) < radius.current)
			{
				if (!e.IsDead)
				{
					e.ChangeHealth(damage, 0);
					damagedEnemies.Add(e);
					MITEffectDispatcher.PlayEffect(hitEffect, e.transform.position, Quaternion.identity, false, true);
				}
			}
			else
			{
                foreach (MITDamagableRegion region in e.damagableRegions)
				{
                    direction = region.transform.position - transf.position;
                    direction.z = 0;
                    
					float tempD = region.radius + radius.current;
					var sqrDistanceLimit = tempD * tempD;
				
					if (direction.sqrMagnitude < sqrDistanceLimit)
					{
                        if (!e.IsDead)
                        {
	                        e.ChangeHealth(damage, 0);
	                        damagedEnemies.Add(e);
	                        MITEffectDispatcher.PlayEffect(hitEffect, e.transform.position, Quaternion.identity, false, true);
	                        break;
                        }
					}
				}
			}
		}
	}

	public void Init()
	{
		if(inited)
		{
			var main = particle.main;
			// Particle lifetime and size are set from the pulse duration and final radius.
			main.startLifetime = gun.ShellSpeed;
			main.startSize = hitRadius;
			radius = new MITClampedValue(0, 0f, hitRadius);
			lifeTime = new MITClampedValue(0, 0f, gun.ShellSpeed);
			return;
		}
		
		particle = GetComponent<ParticleSystem>();
		mWaitGunAndInitCoroutine = StartCoroutine(WaitGunAndInit());
		// inited becomes true at once, while the timer sizing waits in the coroutine until gun is
		// set.
		inited = true;
	}

	protected System.Collections.IEnumerator WaitGunAndInit()
	{
		while(gun == null)
			yield return null;

		if(gun != null)	
		{
			var main = particle.main;
			main.startLifetime = gun.ShellSpeed;
			main.startSize = hitRadius;
			radius = new MITClampedValue(0, 0f, hitRadius);
			lifeTime = new MITClampedValue(0, 0f, gun.ShellSpeed);

			lifeTime.Reset();
			radius.Reset();

			if(particle != null)
			{
				particle.Stop(true);
				particle.Play(true);
			}
		}
	}

    protected override void FakeDestroy()
    {
        LSDPoolManager.SharedInstance.ReturnShellToPool(path, this);
        gameObject.SetActive(false);
        // Detaching from the parent and clearing damagedEnemies prepare the pulse for reuse from
        // the pool.
        transf.SetParent(null);
        
		damagedEnemies.Clear();
    }

    void OnEnable()
    {
		Init();
		
        lifeTime.Reset();
        radius.Reset();

        if (particle != null)
        {
            particle.Stop(true);
            particle.Play(true);
        }
    }

    void OnDisable()
    {
        if (mWaitGunAndInitCoroutine != null)
        {
            StopCoroutine(mWaitGunAndInitCoroutine);
            mWaitGunAndInitCoroutine = null;
        }
    }

    void OnDrawGizmos()
    {
		if(inited)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(transf.position, (float)radius);
		}
    }
}
