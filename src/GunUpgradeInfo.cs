/*
 * Serializable value type describing one gun upgrade: its type, its price, and a bonus held both
 * as a string and as a float.
 */
using UnityEngine;
[System.Serializable]
public struct GunUpgradeInfo {

	public MITGunUpgrade.MITGunUpgradeType type;
	public int price;
    public string bonusNominal;
    public float bonus;
}
