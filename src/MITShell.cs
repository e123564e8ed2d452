/*
 * Base for pooled projectiles. Enabling a shell starts its flight and trail, Update moves it along
 * its up axis with speed growing by speed_acceleration, and FixedUpdate tests it against every
 * enemy's regions. A hit damages one region, plays effect and sound, and pools the shell via
 * FakeDestroy, unless dontDestroy just stops it. Leaving the screen area clears active and
 * schedules FakeDestroy a second later.
 */
using UnityEngine;

public class MITShell : MonoBehaviour, MITIPoolable
{
    public enum ShellType
    {
        Bullet,
        Missile,
        Laser,
        Wave
    }

    public int id;
    public ShellType shellType;
    public MITGun gun;
    public bool flight;
    public bool dontDestroy;
    public Transform trailPoint;
    [HideInInspector]
    public Transform transf;

    public float hitRadius = 0.5f;
    public float explosionRadius = 20;

    public string hitEffect = "none";
    public string muzzleEffect = "none";
    public string trailEffect = "none";
    public string hitSound = "";
    public string path = "";
    protected bool poolable = true;
    protected MITEffect trail;
    protected MITDamagableRegion checkRegion;
    protected MITSoundEffect hitSoundEffect = new MITSoundEffect();
    protected bool active;
    private float mActiveExtraScreenField;

	public float speed_acceleration;
	public float speed;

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

	protected virtual void Awake()
	{
		transf = GetComponent<Transform>();
	}

	protected virtual void Start()
	{
		if (hitSound != "")
		{
			hitSoundEffect = MITSoundDispatcher.GetEffect(hitSound, MITSoundEffectType.Hit);
		}

		// Horizontal off-screen margin of half the screen width; top and bottom use the exact
		// edge.
		mActiveExtraScreenField = Screen.width * 0.5f;
	}
	
    protected virtual void Update()
    {
        if (!flight || gun == null)
            return;

        speed += speed_acceleration * Time.deltaTime;
        transf.position += transf.up * speed * Time.deltaTime;

        Vector2 pos = MITGameController.mainCamera.WorldToScreenPoint(transf.position);

        if (active)
        {
            // On a 1000-pixel-wide screen the shell stays active for x between -500 and 1500.
            if (pos.y > Screen.height || pos.y < 0 || pos.x > Screen.width + mActiveExtraScreenField || pos.x < -mActiveExtraScreenField)
				Deactivate();
        }
    }
    
    protected virtual void FixedUpdate()
    {
        if (!flight || !active || gun == null)
            return;

        CheckHit();
    }

    protected virtual void Deactivate()
    {
        active = false;
        // flight stays true, so Update keeps moving the shell for this second while FixedUpdate
        // stops checking hits.
        Invoke("FakeDestroy", 1f);
    }
    
    protected virtual void FakeDestroy()
    {
		StopTrail();
		flight = false;

        LSDPoolManager.SharedInstance.ReturnShellToPool(path, this);
		
		gameObject.SetActive(false);
    }

	protected virtual void CheckHit()
	{
		bool hit = false;
		
		Vector3 currentPos = transf.position;
		Vector3 hitSourcePos = currentPos;
		
		for(int i = 0; i<MITGameController.instance.enemies.Count; i++)
		{
			var e = MITGameController.instance.enemies[i];
			if(e == null || !e.gameObject.activeSelf || e.IsDead)
				continue;
			
			for (int j = 0; j < e.damagableRegions.Count; j++)
			{    
			    checkRegion = e.damagableRegions[j];

				Vector3 regionPos = checkRegion.transform.position;
				Vector3 direction = regionPos - currentPos;
				direction.z = 0;
				
				// The reach is the sum of both radii, compared squared with the squared distance.
				if (direction.sqrMagnitude < (checkRegion.radius + hitRadius) * (checkRegion.radius + hitRadius))
				{
					e.ChangeHealth(gun.Damage, checkRegion.group);
					hit = true;
					hitSourcePos = regionPos;
					break;
				}
			}
			
			// Only the first matching region of the first matching enemy takes damage per check.
			if(hit) break;
		}
		
		if (hit)
		{
			if (dontDestroy)
			{
                flight = false;
				active = false;
                return;
			}

			try
			{
				// The effect is placed mostly at the shell: shell x 10 and region x 0 give x 8. y
				// is blended only when the shell is below the region centre.
				hitSourcePos.x = currentPos.x * 0.8f + hitSourcePos.x * 0.2f;
				if (currentPos.y < hitSourcePos.y)
				{
					hitSourcePos.y = currentPos.y *  0.8f + hitSourcePos.y * 0.2f;
				}
				MITEffectDispatcher.PlayEffect(hitEffect, hitSourcePos, Quaternion.identity, false, true);
			}
			catch
			{
				Debug.Log("[MITShell] CheckHit - FAILED to PlayEffect: " + hitEffect);
			}

			MITSoundDispatcher.PlayEffect(hitSoundEffect);

			FakeDestroy();
		}
	}

    protected virtual void StartTrail()
    {
        if (trailPoint != null)
        {
			trail = MITEffectDispatcher.PlayEffect(trailEffect, trailPoint.position, trailPoint.rotation, false, true);
			
			if(trail != null)
			{
				trail.transform.SetParent(trailPoint);
			}
        }
    }

	protected virtual void StopTrail()
	{
		if (trail != null)
		{
            // The trail is moved off the shell so it is not carried along when the shell is
            // disabled or reused.
            trail.transform.SetParent(transf.parent);
			trail.Activate(false);
		}
	}

    void OnEnable()
    {
        flight = true;
        active = true;

        StartTrail();
    }

    void OnDisable()
    {
        flight = false;
        active = false;
    }
}
