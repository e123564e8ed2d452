/*
 * Declares small enums for bottom buttons, effect groups, booster button roles and UI element
 * kinds.
 */
using UnityEngine;
using UnityEngine.Advertisements;


[System.Serializable]
public enum BottomButtonType { Weapon, Hangar, Unlocks }

public enum MITEffectGroupName
{
	Common,
	Explosions,
	Hits,
	Trails,
	Muzzle
}

public enum MITBoosterButtonType
{
	Empty,
	SetUp,
	LevelUp,
	Upgrade
}

public enum MITUIElementType
{
    /// <summary>
    /// Values start at 1, so a default-initialized field holds 0, which names no member.
    /// </summary>
    Text = 1,
    Image = 2
}
