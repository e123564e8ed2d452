/*
 * One clip variant of a sound effect, with its volume, loop flag and selection weight.
 */
using System;
using UnityEngine;

[Serializable]
public class MITSoundEffectParameter
{
	public AudioClip clip;

	public bool loop;

	public float volume = 1f;

	public float probability = 1f;
}
