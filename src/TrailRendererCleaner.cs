/*
 * Clears the sibling TrailRenderer on every enable, so a reused object starts without its old
 * trail.
 */
using UnityEngine;

public class TrailRendererCleaner : MonoBehaviour 
{
	[HideInInspector]
	private TrailRenderer trail;
	
	
	#region  UNITY_EVENTS
	
	private void Awake()
	{
		trail = GetComponent<TrailRenderer>();
	}
	
	private void OnEnable()
	{
		trail.Clear(); 
	}
	
	#endregion
}
