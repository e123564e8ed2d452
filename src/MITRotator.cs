/*
 * While enabled, rotates the object by direction every freq seconds.
 */
using UnityEngine;
using System.Collections;

public class MITRotator : MonoBehaviour {
	public Vector3 direction;
	
	void OnEnable()
	{
		StartCoroutine (FlipRoutine ());
	}
	
	public float freq = 0.05f;
	
	IEnumerator FlipRoutine()
	{
		while (true) {
			transform.Rotate(direction);
			yield return new WaitForSeconds(freq);
		}
	}
}
