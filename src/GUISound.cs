/*
 * Plays the assigned clip through the shared MITSoundDispatcher instance when PlaySound is called.
 */
using UnityEngine;

public class GUISound : MonoBehaviour {
	public AudioClip sound;
	
	public void PlaySound () {
		MITSoundDispatcher.instance.PlaySound (sound);
	}
}
