/*
 * Tracks health for an object split into region groups, each with its own clamped health, and
 * plays a destroy effect and sound once every group is at its minimum. Init resolves the sound and
 * the critical effect, and RegionsInit collects hit regions and scales their radius. ChangeHealth
 * damages one group and calls Death on the killing blow, and Respawn refills all groups.
 * Subclasses can override Init, ChangeHealth, Death, PlayExplosionEffect and Respawn.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class MITDamagable : MonoBehaviour
{
    public float baseHealth = 100;
    public int team;
    public List<MITClampedNumber> health = new List<MITClampedNumber>(1);

    public string destroyEffect = "none";
    public string destroySound="";
    public string destroyEffectCritical = "";
    public string destroyCriticalCameraAnimation = "";

    bool withoutRegions;

    MITSoundEffect destroySoundEffect = new MITSoundEffect();

    public List<MITDamagableRegion> damagableRegions = new List<MITDamagableRegion>(10);
    List<float> damagableRegionsInitialRadius = new List<float>(10);

    public bool isWeak;

    void Start()
    {
        Init();
    }

    protected virtual void Init()
    {
        if(destroySound != "")
        {
            destroySoundEffect = MITSoundDispatcher.GetEffect(destroySound, MITSoundEffectType.Explosion);
        }

        // A blank or "none" critical effect falls back to the normal destroy effect, so weak
        // deaths reuse it.
        if(string.IsNullOrEmpty(destroyEffectCritical) || destroyEffectCritical.ToLower() == "none")
        {
            destroyEffectCritical = destroyEffect;
        }
    }

    protected void RegionsInit(float scaleMult)
    {
        if(withoutRegions)
        {
            return;
        }
        // Each call multiplies the radii again, so two calls with scaleMult 2 turn a radius of 3
        // into 12.
        if (damagableRegions.Count > 0)
        {
            for (int i = 0; i < damagableRegions.Count; i++)
            {
                MITDamagableRegion reg = damagableRegions[i];
                reg.radius *= scaleMult;
            }
        }
        else
        {
            // Without a preset list, regions come from the direct children of a child named
            // "regions" that carry MITDamagableRegion. If that child is absent, the error is
            // logged once and later calls return early.
            Transform f = transform.Find("regions");
            if (f != null)
            {
                damagableRegions.Clear();
                MITDamagableRegion drg;
                for (int i = 0; i < f.childCount; i++)
                {
                    drg = f.GetChild(i).GetComponent<MITDamagableRegion>();
                    if (drg != null)
                    {
                        drg.radius *= scaleMult;
                        damagableRegions.Add(drg);
                    }
                }
            }
            else
            {
                Debug.LogError(name + " Damagable without regions!", gameObject);
                withoutRegions = true;
            }
        }
    }
    
    public bool IsDead
    {
        get
        {
            // True only when every group is at its minimum, and an empty health list also counts
            // as dead.
            for (int i = 0; i < health.Count; i++)
            {
                if (health[i].minimum == false)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public virtual void ChangeHealth(MITNumberValue delta, int region_group=0, bool ignore=true)
    {
        // ignore defaults to true, so callers must pass false for the damage to land.
        if (ignore)
        {
            return;
        }
        if (IsDead)
        {
            return;
        }
        MITClampedNumber par;
        
        // Damage aimed at an out-of-range group is dropped rather than applied elsewhere.
        if (region_group >= 0 && region_group < health.Count)
        {
            try
            {
                par = health[region_group];
            }
            catch (Exception)
            {
                par = health[0];
            }
            
        }
        else
        {
            return;
        }
        // delta is subtracted, so a negative value heals, and only the lower bound is clamped
        // here. For example, current 20 with delta 35 gives -15, which is raised to min.
        par.current -= delta;
        if (par.current < par.min)
        {
            par.current = par.min;
        }

        if (IsDead)
        {
            Death();
        }
    }

    public virtual MITClampedNumber GetTotalHealth()
    {
        // Sums max and current over all groups, so groups at 50/100 and 0/60 give 50/160.
        MITClampedNumber res = new MITClampedNumber();
        for (int i = 0; i < health.Count; i++)
        {
            var h = health[i];
            res.max += h.max;
            res.current += h.current;
        }
        return res;
    }

    protected virtual void Death()
    {
        PlayExplosionEffect(transform.position);
    }

    protected virtual void PlayExplosionEffect( Vector3 pos )
    {
        // isWeak selects the critical effect and, when a trigger name is set, fires the camera
        // animation.
        if (isWeak && !string.IsNullOrEmpty(destroyCriticalCameraAnimation))
        {
            MITGameController.MainCameraAnimator.SetTrigger(destroyCriticalCameraAnimation);
        }
        MITEffectDispatcher.PlayEffect(isWeak ? destroyEffectCritical : destroyEffect, pos, Quaternion.identity);
        MITSoundDispatcher.PlayEffect(destroySoundEffect);
    }

	public virtual void Respawn()
	{
        for (int i = 0; i < health.Count; i++)
        {
            var h = health[i];
            h.Refresh();
        }
	}
}
