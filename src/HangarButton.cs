/*
 * Names the two hangar buttons, Aircraft and Engine, as a serializable enum.
 */
using UnityEngine;
using UnityEngine.UI;


[System.Serializable]
public enum HangarButton
{
	Aircraft,
	Engine
}
