/*
 * Holds an inspector-assigned list of location objects and has no logic.
 */
using UnityEngine;
using System.Collections.Generic;
 
public class LocationsList : MonoBehaviour
{
	public List<GameObject> locations;
}
