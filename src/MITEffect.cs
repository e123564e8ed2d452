/*
 * Runs a pooled visual effect. Activate(true) restarts it, shows the object and plays a start
 * sound, and Update counts lifeTime down for finite effects. StopEffect stops the particles,
 * returns the effect to the pool under path, hides it and resets the timer. Activate(false) makes
 * an infinite effect finite so it winds down through the same countdown.
 */
using UnityEngine;

public class MITEffect : MonoBehaviour, MITIPoolable
{
    public MITEffectGroupName group;
    public string path = "";
    public MITClampedValue lifeTime = new MITClampedValue(2f);
    public bool isPlaying;
    public bool infinity;
    public string startSound = "";
    public string stopSound = "";

    public MITSoundEffectType startSoundType;
    public MITSoundEffectType stopSoundType;

    public ParticleSystem particles;

    bool infinityCash;

    bool inited;

    bool poolable = true;

    public bool Poolable
    {
        get
        {
            return poolable;
        }
        set
        {
            poolable = value;
        }
    }

    void Init()
    {
        particles = gameObject.GetComponent<ParticleSystem>();
        // Keeps the configured infinity so StartEffect can restore it after Activate(false) has
        // cleared it.
        infinityCash = this.infinity;
        inited = true;
    }

    void Update()
    {
        if (!infinity && isPlaying)
        {
            lifeTime.current -= Time.deltaTime;
            if (lifeTime < 0)
            {
                StopEffect();
            }
        }
    }


    public void Activate(bool val)
    {
        if (!inited)
        {
            Init();
        }
        if (val)
        {
            if (isPlaying)
            {
                // Restarts a playing instance without sending it back to the pool.
                StopEffect(false);
            }
            if (group == MITEffectGroupName.Muzzle)
            {
                transform.localPosition = Vector3.zero;
            }
            StartEffect();
        }
        else
        {
            // Stopping the particles leaves the object active. Clearing infinity lets Update's
            // countdown call StopEffect later.
            infinity = false;
            if (particles != null)
            {
                particles.Stop(true);
            }
        }
    }


    void StopEffect(bool returnToPool=true)
    {
        isPlaying = false;
        if (particles != null)
        {
            particles.Stop(true);
        }
        // Instances marked non-poolable by PlayEffect are only hidden.
        if (Poolable)
        {
            if (returnToPool)
            {
                LSDPoolManager.SharedInstance.ReturnEffectToPool(path, this);
            }
        }

        gameObject.SetActive(false);

        // Refilled here so the next use starts with the full lifetime.
        lifeTime.Refresh();

        if (!string.IsNullOrEmpty(stopSound))
        {
            MITSoundDispatcher.PlayEffect(stopSound, stopSoundType);
        }
    }

    void StartEffect()
    {
        infinity = infinityCash;
        isPlaying = true;

        gameObject.SetActive(true);

        if (!string.IsNullOrEmpty(startSound))
        {
            MITSoundDispatcher.PlayEffect(startSound, startSoundType);
        }
    }

    private void OnEnable()
    {
        // Enabling the object from elsewhere also counts as playing.
        isPlaying = true;
    }
}
