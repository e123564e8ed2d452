/*
 * A shell that keeps flying after hits and damages each enemy at most once per life, tracked in
 * damagedEnemies. With regions set, it tests those shell regions against each enemy's regions.
 * Otherwise it tests its own position against the enemy centre, then its regions. Each check
 * damages at most one enemy, and with no FakeDestroy on a hit, the base off-screen test ends the
 * shell.
 */
using UnityEngine;
using System.Collections.Generic;

public class MITWaveShell : MITShell
{		
	public List<MITDamagableRegion> regions = new List<MITDamagableRegion>();
	List<MITEnemy> damagedEnemies = new List<MITEnemy>();
	
	protected override void CheckHit()
	{
		bool hit = false;
		
		Vector3 currentPos = transf.position;
		Vector3 hitSourcePos = currentPos;

		for(int i = 0; i < MITGameController.instance.enemies.Count; i++)
		{
			var e = MITGameController.instance.enemies[i];
			if(e == null || !e.gameObject.activeSelf || e.IsDead || damagedEnemies.Contains(e))
				continue;
			
			// With several shell regions, the first match ends the search, so the enemy is hit
			// once.
			if (regions.Count > 0)
			{
                for (int j = 0; j < regions.Count && !hit; j++)
				{
					MITDamagableRegion sr = regions[j];

                    for (int k = 0; k < e.damagableRegions.Count; k++)
					{
                        checkRegion = e.damagableRegions[k];
                        
						Vector3 direction = checkRegion.transform.position - sr.transform.position;
                        direction.z = 0;
                        
						if (direction.sqrMagnitude < (checkRegion.radius + hitRadius) * (checkRegion.radius + hitRadius))
						{
                            if (!e.IsDead)
                            {
	                            e.ChangeHealth(gun.Damage, checkRegion.group);
	                            damagedEnemies.Add(e);
	                            hit = true;
	                            hitSourcePos = e.transform.position;
	                            break;
                            }
						}
					}
				}
			}
			else
			{
				Vector3 direction = e.transform.position - transf.position;
				direction.z = 0;
				
				// The centre test uses hitRadius alone and group 0, while the region test adds the
				// region radius and uses the region's group.
				if (direction.sqrMagnitude < hitRadius * hitRadius)
				{
					e.ChangeHealth(gun.Damage, 0);
					damagedEnemies.Add(e);
					hit = true;
					hitSourcePos = e.transform.position;
				}
				else
				{
                    for (int j = 0; j < e.damagableRegions.Count; j++)
					{
                        checkRegion = e.damagableRegions[j];

                        direction = checkRegion.transform.position - transf.position;
                        direction.z = 0;
						
						if (direction.sqrMagnitude < (checkRegion.radius + hitRadius) * (checkRegion.radius + hitRadius))
						{
                            if (!e.IsDead)
                            {
	                            e.ChangeHealth(gun.Damage, checkRegion.group);
	                            damagedEnemies.Add(e);
	                            hit = true;
	                            hitSourcePos = e.transform.position;
	                            break;
                            }
						}
					}
				}
			}
			
			if(hit) break;
		}				
			
		if (hit)
		{
			try
			{
				// A shell at (0,10) and enemy at (2,14) put the effect at (1,12).
				MITEffectDispatcher.PlayEffect(hitEffect, (transf.position + hitSourcePos) * 0.5f, Quaternion.identity, false, true);
			}
			catch
			{
				Debug.Log("[MITWaveShell] CheckHit - FAILED to PlayEffect: " + hitEffect);
			}
				
			MITSoundDispatcher.PlayEffect(hitSoundEffect);
		}
	}

    protected override void FakeDestroy()
    {
        LSDPoolManager.SharedInstance.ReturnShellToPool(path, this);
        gameObject.SetActive(false);
        transf.SetParent(null);
        
		damagedEnemies.Clear();
    }

    void OnDisable()
    {
		// Clearing here as well as in FakeDestroy keeps a reused shell from skipping enemies hit
		// on an earlier flight.
		if(damagedEnemies != null)
        	damagedEnemies.Clear();
    }
}
