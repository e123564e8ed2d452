/*
 * A named sound effect with several clip variants, a cooldown and a selection mode. Init scales
 * the random weights so they sum to 1. Play picks a variant with GetClip and plays it on the
 * source it is given, unless the cooldown is still running. UpdateCooldown must be called every
 * frame to let the effect play again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MITSoundEffect
{
	/// <summary>
	/// Weights 2 and 6 become 0.25 and 0.75; a second call leaves them as they are, because they
	/// already sum to 1.
	/// </summary>
	public void Init()
	{
		if (this.sequenceType == MITSoundEffect.SequenceType.Random)
		{
			float total = 0f;
			foreach (MITSoundEffectParameter parameter in this.audioClips)
			{
				total += parameter.probability;
			}
			foreach (MITSoundEffectParameter parameter in this.audioClips)
			{
				parameter.probability /= total;
			}
		}
	}

	public void Play(AudioSource audioSource)
	{
		if (this.mCooldownTimeout > 0f)
		{
			return;
		}
		MITSoundEffectParameter clip = this.GetClip();
		if (clip == null)
		{
			return;
		}
		audioSource.volume = clip.volume;
		audioSource.clip = clip.clip;
		audioSource.loop = clip.loop;
		audioSource.Play();
		// The cooldown starts only after a clip has played, so an empty clip list never blocks
		// later calls.
		this.mCooldownTimeout = this.cooldown;
	}

	private MITSoundEffectParameter GetClip()
	{
		if (this.audioClips == null || this.audioClips.Count < 1)
		{
			return null;
		}
		MITSoundEffectParameter result = null;
		if (this.sequenceType == MITSoundEffect.SequenceType.Sequential)
		{
			// Wraps back to the first clip once past the end, which also covers a list that has
			// shrunk.
			if (this.mPrevClipIndex >= this.audioClips.Count)
			{
				this.mPrevClipIndex = 0;
			}
			result = this.audioClips[this.mPrevClipIndex++];
		}
		else
		{
			// With weights 0.25 and 0.75, a roll of 0.4 fails the first test, drops to 0.15 and
			// selects the second clip.
			float roll = UnityEngine.Random.Range(0f, 1f);
			for (int i = 0; i < this.audioClips.Count; i++)
			{
				if (roll < this.audioClips[i].probability)
				{
					result = this.audioClips[i];
					break;
				}
				roll -= this.audioClips[i].probability;
			}
		}
		return result;
	}

	public void UpdateCooldown(float time)
	{
		if (this.mCooldownTimeout > 0f)
		{
			this.mCooldownTimeout -= time;
		}
	}

	public MITSoundEffectType type;

	public string name = "new_effect";

	public float cooldown = 0.2f;

	public MITSoundEffect.SequenceType sequenceType = MITSoundEffect.SequenceType.Random;

	public List<MITSoundEffectParameter> audioClips = new List<MITSoundEffectParameter>();

	private float mCooldownTimeout;

	private int mPrevClipIndex;

	public enum SequenceType
	{
		Sequential,
		Random
	}
}
