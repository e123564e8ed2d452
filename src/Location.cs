/*
 * Enabling a location parents its own camera under the main camera and returns every other known
 * location's camera to that location's own transform, so only the latest enabled location's camera
 * follows the main one. The static list is seeded once from the scene and grows as new locations
 * enable.
 */
using UnityEngine;
using System.Collections.Generic;

public class Location : MonoBehaviour
{
	public Camera camera;

	private static List<Location> mLocations;

	void OnEnable()
	{
		if (camera != null)
		{
			camera.transform.parent = MITGameController.mainCamera.transform;
		}

		if (mLocations == null)
		{
			mLocations = new List<Location>(FindObjectsOfType<Location>());
		}
		
		bool already_in_the_list = false;
		for (int i = 0; i < mLocations.Count; i++)
		{
			Location location = mLocations[i];
			
			if (location == this)
			{
				already_in_the_list = true;
			}
			else
			{
				if (location.camera != null)
				{
					location.camera.transform.parent = location.transform;
				}
			}
		}

		if (!already_in_the_list)
		{
			mLocations.Add(this);
		}
	}
}
