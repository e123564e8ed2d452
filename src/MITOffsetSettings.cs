/*
 * Scrolls one texture property of a material: each Move call adds speed upward and the player's
 * current side speed times sideSpeed sideways, scaled by frame time, then writes the offset.
 */
using System;
using UnityEngine;

[Serializable]
public class MITOffsetSettings
{
	public void Move(Material material, float deltaTime)
	{
		this.currentOffset += Vector2.up * this.speed * deltaTime;
		this.currentOffset += Vector2.right * MITPlayer.instance.currentSideSpeed * this.sideSpeed * deltaTime;
		material.SetTextureOffset(this.texture, this.currentOffset);
	}

	public string texture = "_MainTex";

	public float speed = 1f;

	public float sideSpeed = 1f;

	/// <summary>
	/// Grows without wrapping for as long as Move keeps being called.
	/// </summary>
	private Vector2 currentOffset = Vector2.zero;
}
