/*
 * A beam shell that stays at its shooter position and damages the first enemy region found in a
 * vertical strip above it. CheckHit runs from FixedUpdate and from a coroutine at the gun's
 * fire-rate interval. It moves the end point, line end, hit effect and particle effect to where
 * the beam stops. Update scrolls the material texture and counts down disableTimer, a copy of the
 * gun's shoot time, then deactivates the object at its minimum.
 */
using UnityEngine;
using System.Collections;

public class MITLaserRay : MITShell
{
	public LineRenderer lineRenderer;
	public Transform hitEffectObject;
	public ParticleSystem additionalEffect;
	public float maxLength = 10f;
	public float offsetSpeed = 1f;

	protected Material mat;
	protected Transform endPoint;
	protected MITClampedValue disableTimer = new MITClampedValue(1f);

	Coroutine mHitCoroutine;
	float mLastHitTime;

	protected override void Awake()
	{
		base.Awake();

		if (lineRenderer == null)
            lineRenderer = GetComponent<LineRenderer>();

		if (lineRenderer != null)
		{
			// Renderer.material returns this renderer's own material instance, so the texture
			// scrolling in Offset changes only this beam.
			mat = lineRenderer.material;
		}
		else
		{
			Debug.LogError("Not found 'LineRenderer' component on " + name, gameObject);
			return;
		}

		if (mat == null)
		{
			Debug.LogError("Not found 'Material' on " + name, gameObject);
		}

		// SetEndPosition and the polyline subclass write to this child by name.
		endPoint = transform.Find("endPoint");
	}

	protected override void Update()
	{
		if (gameObject.activeSelf)
		{
			Offset();

			if (!disableTimer.minimum)
			{
				disableTimer.current -= Time.deltaTime;
			}
			else
			{
				gameObject.SetActive(false);
			}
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
		// Depth is dropped so the strip test and distances work in the x/y plane.
		Vector3 shooterPosition = new Vector3(transf.position.x, transf.position.y, 0);
		
		// Damage covers the time since the last check, so total damage is damage per second times
		// beam duration, however often FixedUpdate and the hit routine check.
		var damage = gun.DamagePerSecond * (Time.time - mLastHitTime);
		mLastHitTime = Time.time;
		for(int i = 0; i<MITGameController.instance.enemies.Count; i++)
		{
			var e = MITGameController.instance.enemies[i];
			if(e == null || !e.gameObject.activeSelf)
				continue;

			foreach (MITDamagableRegion region in e.damagableRegions)
			{
				Vector3 regionPosition = region.position;
				regionPosition.z = shooterPosition.z;
				// A region qualifies when it is above the shooter and its horizontal span overlaps
				// the strip of half-width hitRadius. For example, shooter x 0, hitRadius 0.5,
				// region x 1.2 with radius 0.8 spans 0.4..2.0 and overlaps -0.5..0.5.
				if (regionPosition.y > shooterPosition.y && regionPosition.x - region.radius <= shooterPosition.x + hitRadius && regionPosition.x + region.radius >= shooterPosition.x - hitRadius)
				{
					// Screen position and radius are cached on the region and recomputed only
					// while it is flagged dirty. The screen radius is the horizontal pixel
					// distance from the centre to the right edge.
					if (region.dirty)
					{
						region.screenPosition = MITGameController.mainCamera.WorldToScreenPoint(regionPosition);
							
						Vector3 rightBorderRegionPosition = new Vector3(regionPosition.x + region.radius, regionPosition.y, regionPosition.z);
						Vector2 rightBorderRegionScreenPosition =  MITGameController.mainCamera.WorldToScreenPoint(rightBorderRegionPosition);					
						region.screenRadius = Mathf.Abs(region.screenPosition.x - rightBorderRegionScreenPosition.x);
                        region.dirty = false;
					}

					// Regions whose screen circle lies wholly off screen take no damage, and the
					// search moves on.
					if (region.screenPosition.y - region.screenRadius > Screen.height || region.screenPosition.y + region.screenRadius < 0 ||
					    region.screenPosition.x - region.screenRadius > Screen.width || region.screenPosition.x + region.screenRadius < 0)
						continue;
					
					e.ChangeHealth(damage, region.group);
					
					float horizontalDistance = Mathf.Abs(regionPosition.x - shooterPosition.x);
					
					// A nearly centred region stops the beam at its bottom edge, clamped to
					// 0..maxLength. The first qualifying region ends the whole check.
					if (horizontalDistance < 0.01f)
					{
						var endPositionZ = Mathf.Clamp(regionPosition.y - region.radius - shooterPosition.y, 0, maxLength);
						SetEndPosition(new Vector3(0, 0, endPositionZ));
						return;
					}

					float distanceToRegion = Vector3.Distance(regionPosition, shooterPosition);
					float distanceProport = Mathf.Min(horizontalDistance / distanceToRegion, 1f);
					// Otherwise the beam stops delta below the centre. For example, horizontal
					// 0.3, distance 5 and radius 1 give cos(asin(0.06)) ≈ 0.998.
					float delta = region.radius * Mathf.Cos(Mathf.Asin(distanceProport));

					var endPositionZ2 = Mathf.Clamp(regionPosition.y - delta - shooterPosition.y, 0, maxLength);
					SetEndPosition(new Vector3(0, 0, endPositionZ2));
					return;
				}
			}
		}

		// Default

		SetEndPosition(new Vector3(0, 0, maxLength));
	}

	protected void Offset()
	{
		if (mat != null)
		{
			// The texture scrolls sideways by offsetSpeed units per second.
			mat.SetTextureOffset("_MainTex", 
				mat.mainTextureOffset + Vector2.right * offsetSpeed * Time.deltaTime);
		}
	}

	protected virtual void SetEndPosition(Vector3 pos)
	{
		if (lineRenderer != null)
		{
			endPoint.localPosition = pos;
			lineRenderer.SetPosition(1, pos);

			hitEffectObject.localPosition = pos;

			if (additionalEffect != null)
			{
				// The particle effect sits at the beam's midpoint with a shape radius of a third
				// of its length. A length of 9 gives z 4.5 and radius 3.
				additionalEffect.transform.localPosition = new Vector3(0, 0, pos.z / 2);
				
				var shape = additionalEffect.shape;
				shape.radius = pos.z / 3;
			}
		}
	}

	protected virtual void SetStartPosition(Vector3 pos)
	{
		if (lineRenderer != null)
		{
			lineRenderer.SetPosition(0, pos);
		}
	}

	IEnumerator HitRoutine()
	{
		// Same routine repeats CheckHit at the gun's fire-rate interval, on top of the FixedUpdate
		// calls; CheckHit deals only the damage of the time since the last check.
		var waiter = new WaitForSeconds(gun.rateTimer.max);
		while (true)
		{
			CheckHit();
			yield return waiter;
		}
	}

	protected virtual void OnEnable()
	{
		if (gun == null)
			return;

		// Each activation copies the gun's shoot time afresh and resets mLastHitTime, so the first
		// CheckHit charges no damage for time spent disabled.
		disableTimer = gun.ShootTime.Clone();
		mLastHitTime = Time.time;

		if (lineRenderer != null)
		{
			SetEndPosition(new Vector3(0, 0, maxLength));
			mHitCoroutine = StartCoroutine(HitRoutine());
		}
	}

	protected virtual void OnDisable()
	{
		if (mHitCoroutine != null)
		{
			// The handle is cleared so a later enable starts exactly one new hit loop.
			StopCoroutine(mHitCoroutine);
			mHitCoroutine = null;
		}

		disableTimer.Refresh();
	}
}
