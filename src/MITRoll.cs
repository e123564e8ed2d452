/*
 * Tilts the object around z by its x movement since the last move. Frames without x movement keep
 * the current tilt.
 */
using UnityEngine;

public class MITRoll : MonoBehaviour {
	public float rollFactor = 100f;
	
	Vector2 oldPosition;
	Vector3 curRotation;
	void Update()
	{
		var newZ = this.transform.position.x - this.oldPosition.x;
		if (newZ == 0f) {
			return;
		}
		curRotation.z = newZ * rollFactor;
		transform.localEulerAngles = curRotation;
		this.oldPosition = this.transform.position;
	}
	
	public void Reset()
	{
		this.oldPosition = Vector3.up;
		this.transform.localEulerAngles = Vector3.zero;
	}
}
