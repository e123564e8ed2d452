/*
 * Animates a pooled coin or sphere pickup in two phases. Refresh picks a random scatter target,
 * delay and size, and Update then lerps the pickup toward that sinking target while scaling it by
 * a curve. Once the delay runs out, Harvesting flies it to a harvesting point on the game
 * controller and hands it back to the matching pool. Refresh must run before each reuse so both
 * timers restart.
 */
using UnityEngine;

public class MITCoin : MonoBehaviour, MITIPoolable
{
    public ParticleSystem particle;
    public bool moneyMobCoin;
    public bool isSphere;
    public AnimationCurve sizeAnimation;
    public AnimationCurve flyAnimation;
    public MITClampedValue delay = new MITClampedValue(1f,2f,3f);
    public MITClampedValue harvestingTime = new MITClampedValue(3f);
    public float minSize;
    public float maxSize;
    float startSize;

    MITClampedValue delayTimer = new MITClampedValue(1f);

    public float fallingSpeed = 1f;

    Vector3 direction;

    Vector3 position;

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

    // Update is called once per frame
    void Update ()
    {
        if (delayTimer.minimum == false)
        {
            // The target sinks by fallingSpeed every frame, without scaling by frame time.
            direction += Vector3.down * fallingSpeed;

            delayTimer.current -= Time.deltaTime;
            // The lerp factor is 1 minus the delay timer's percent, so the pull toward the target
            // changes as the timer runs down. The extra downward step is added on top of the lerp.
            transform.localPosition = Vector3.Lerp(transform.localPosition, direction, (1f - delayTimer.percent)) + Vector3.down * fallingSpeed;
            transform.localScale = Vector3.one * sizeAnimation.Evaluate(delayTimer.percent) * startSize;
        }
        else
        {
            Harvesting();
        }
    }

    void Harvesting()
    {
        if (harvestingTime.minimum == false)
        {
            harvestingTime.current -= Time.deltaTime;
            if (moneyMobCoin)
            {
                transform.position = Vector3.Lerp(transform.position, MITGameController.instance.coinsHarvestingPointMoneyMob.position, flyAnimation.Evaluate(1 - harvestingTime.percent));
            }
            else
            {
                transform.position = Vector3.Lerp(transform.position, MITGameController.instance.coinsHarvestingPoint.position, flyAnimation.Evaluate(1 - harvestingTime.percent));
            }

            // Before the harvest timer hits its minimum, the coin stays in flight unless it is
            // within 1 unit vertically of coinsHarvestingPoint. This check uses
            // coinsHarvestingPoint even for money-mob coins.
            if ((Mathf.Abs(transform.position.y - MITGameController.instance.coinsHarvestingPoint.position.y) < 1f) == false)
            {
                return;
            }
        }

        // Reached when harvest time is used up or the coin is close enough. isSphere decides which
        // pool takes it back.
        if (isSphere)
        {
            LSDPoolManager.SharedInstance.ReturnSphereToPool(this);
        }
        else
        {
            LSDPoolManager.SharedInstance.ReturnGoldToPool(this);
        }
    }

    public void Refresh( float dir )
    {
        harvestingTime.Refresh();
        delayTimer = new MITClampedValue(delay.RandomValue());
        // The scatter target's x is within ±dir of the current x, its y is raised by 0 to dir, and
        // its z is 0.
        direction = new Vector3(transform.localPosition.x + UnityEngine.Random.Range(-dir, dir), transform.localPosition.y + UnityEngine.Random.Range(0f, dir), 0f);
        startSize = UnityEngine.Random.Range(minSize, maxSize);
    }
}
