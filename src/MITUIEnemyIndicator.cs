/*
 * An on-screen arrow that points toward one tracked enemy. SetTarget attaches the arrow to an
 * enemy or releases it. Each frame, when the dispatcher shows indicators, UpdateTrack pins the
 * arrow inside the canvas margins and turns it toward the enemy. The sprite frame changes with the
 * enemy's distance, and the arrow is handed back to the dispatcher when the enemy is gone, too low
 * or already close to the arrow's position.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MITUIEnemyIndicator : MITUIWidjet
{
	protected override void Awake()
	{
		base.Awake();
		this.color = this.image.color;
		// Starts on the last frame, which is the one used for the farthest distance.
		this.image.sprite = this.frames[this.frames.Length - 1];
	}

	protected override void Update()
	{
		this.EnemyIndicatorsControl();
	}

	private void EnemyIndicatorsControl()
	{
		if (!MITEnemyIndicatorDispatcher.instance.showIndicators)
		{
			return;
		}
		this.UpdateTrack();
	}

	public void SetTarget(MITEnemy trg)
	{
		if (trg != null)
		{
			if (this.target != null)
			{
				// Replacing a target without clearing it first is logged, and the old enemy's
				// tracking flag is left set.
				Debug.LogError("target != null: " + trg.name + " / " + this.target.name, trg.gameObject);
			}
			trg.tracking = true;
			this.image.sprite = (trg.isBoss || trg.isMoney) ? this.bossImage : this.frames[this.frames.Length - 1];
			this.image.gameObject.SetActive(true);
			this.isDisplaying = true;
		}
		else
		{
			if (this.target != null)
			{
				this.target.tracking = false;
			}
			this.image.gameObject.SetActive(false);
			this.isDisplaying = false;
		}
		this.target = trg;
	}

	public void UpdateTrack()
	{
		// Covers destroyed or pooled-away enemies as well as those deactivated in place.
		if (this.target == null || !this.target.gameObject.activeSelf)
		{
			MITEnemyIndicatorDispatcher.DeactivateIndicator(this);
			return;
		}
		if (this.target != null)
		{
			Vector2 canvasPosition = MITUI.WorldToCanvasPosition(this.target.transform.position);
			if (canvasPosition.y < -300f)
			{
				MITEnemyIndicatorDispatcher.DeactivateIndicator(this);
				return;
			}
			Vector2 anchoredPosition = canvasPosition;
			// Keeps 100 canvas units of margin on the left and 150 on the right; the vertical
			// clamp keeps 150 at the bottom and 200 at the top.
			anchoredPosition.x = Mathf.Clamp(canvasPosition.x, -MITUI.MainCanvasRect.sizeDelta.x * 0.5f + 100f, MITUI.MainCanvasRect.sizeDelta.x * 0.5f - 150f);
			anchoredPosition.y = Mathf.Clamp(canvasPosition.y, -MITUI.MainCanvasRect.sizeDelta.y * 0.5f + 150f, MITUI.MainCanvasRect.sizeDelta.y * 0.5f - 200f);
			this.myRectTransform.anchoredPosition = anchoredPosition;
			Vector3 normalized = canvasPosition - this.myRectTransform.anchoredPosition;
			normalized.Normalize();
			float angle = Mathf.Atan2(normalized.y, normalized.x);
			// Radians converted to degrees, minus 90 so that an upward-drawn sprite points along
			// the direction to the enemy.
			this.myRectTransform.rotation = Quaternion.Euler(0f, 0f, angle * 57.29578f - 90f);
			float distance = Vector2.Distance(canvasPosition, anchoredPosition);
			// A target within 200 canvas units of the clamped position is treated as visible, so
			// the arrow is released.
			if (distance < 200f)
			{
				if (this.isDisplaying)
				{
					MITEnemyIndicatorDispatcher.DeactivateIndicator(this);
				}
				return;
			}
			if (!this.target.isBoss && !this.target.isMoney)
			{
				// The frame grows with distance: with 10 frames, distance 1000 gives frames[4],
				// 2000 or more gives frames[9], and the minimum of 200 gives frames[0].
				this.image.sprite = this.frames[(int)(Mathf.Clamp(distance, 1f, 2000f) / 2000f * this.frames.Length - 1f)];
			}
		}
	}

	public MITEnemy target;

	public Image image;

	public Sprite[] frames = new Sprite[0];

	public Color color;

	public Sprite bossImage;

	private bool isDisplaying;
}
