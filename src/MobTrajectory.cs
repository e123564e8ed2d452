/*
 * Editor helper that draws each trajectory point as a small red wire sphere and the current point
 * as a larger blue one.
 */
using System.Collections.Generic;
using UnityEngine;

public class MobTrajectory : MonoBehaviour
{
	private void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		for (int i = 0; i < this.points.Count; i++)
		{
			Gizmos.DrawWireSphere(this.points[i].position, 0.3f);
		}
		Gizmos.color = Color.blue;
		Gizmos.DrawWireSphere(this.current_point.position, 0.5f);
	}

	public List<Transform> points;

	public Transform current_point;
}
