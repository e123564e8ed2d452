/*
 * Links one gun to its upgrade panel and handles buying its levels. Init creates the panel from a
 * prefab chosen by upgrade type if none is assigned, links panel and gun back to this unit, shows
 * price, damage and icon, and subscribes to the controller's upgrade and empty-touch events.
 * Upgrade checks body level and money, deducts the price, levels the gun through LevelUp, advances
 * rank for secondary weapons, refreshes the texts and reports the upgrade. MultiUpgrade repeats
 * Upgrade in multi mode so the controller's upgrade notification fires once. Displayed and charged
 * prices pass through GetPrice, which applies enhancement multipliers to the stored base price.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CyroNor;

[Serializable]
public class MITBoosterUnit
{
	public int id = -1;
	public string name;
	public string stringID;
	/// <summary>
	/// Base price of the next level, stored by SetPrice; GetPrice applies the multipliers.
	/// </summary>
	public MITNumberValue price = MITNumberValue.Zero;

	[Space]
	[HideInInspector]
	public MITUpgrades upgrades = new MITUpgrades();

	public MITUpgradeType type;
	public MITGun gun;
	public Color iconColor = Color.white;
	/// <summary>
	/// Paid upgrades need MITPlayer.curBodyLevel to be at least this value.
	/// </summary>
	public int needBodyLevel;

	[HideInInspector]
	public int sortIndex;

	[Header("GUI")]
	public MITUIBoosterPanel panel;
	public Sprite icon;

	/// <summary>
	/// Mirrors gun.Level after Init and LevelUp.
	/// </summary>
	public int unitLevel;
	[HideInInspector]
	public bool maxUpgraded = false;

	/// <summary>
	/// Levels at which a Secondary booster gains a rank, indexed by curRank.
	/// </summary>
	internal int[] rankUpLevels = new int [] { 5, 10, 30, 50, 100 };

	private bool inited = false;
	private int nextRankLevel;
	private int curRank;

	public void Init()
	{
		// Init runs only once, so Subscribe is not called twice.
		if (inited) return;

		if (panel == null)
		{
			GameObject panelObj = null;
			// No assigned panel: MainWeapon and Secondary each get their own prefab, and every
			// other type gets the super weapon prefab.
			if (type == MITUpgradeType.MainWeapon)
				panelObj = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/GUI/MainWeaponBooster"));
			else if (type == MITUpgradeType.Secondary)
				panelObj = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/GUI/WeaponBooster"));
			else
				panelObj = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/GUI/SuperWeaponBooster"));

			if (panelObj == null)
			{
				Debug.LogError("panelObj == null, name: " + name);
				// These early returns leave inited false, so a later Init tries again.
				return;
			}
			panel = panelObj.GetComponent<MITUIBoosterPanel>();
			if (panel == null)
			{
				Debug.LogError("panel == null, name: " + name);
				return;
			}
			panel.transform.SetParent(MITUI.WeaponBoostersGrid);
			panel.transform.localScale = Vector3.one;
		}

		panel.booster = this;
		panel.Init();
		panel.ChangeRankImage(curRank);

		gun.mBooster = this;
		// Price and next-level delta are set only when the gun has level parameters; at gun level
		// 3, the price shown is level 4's.
		if (gun.gunData.parametersByLevel.Count > 0)
		{
			SetPrice(gun.gunData.GetParametersByLevel(gun.Level + 1).price);

			if (panel.levelUpDeltaText != null)
			{
				UpdateNextLevelDamageText();
			}
			else
			{
				Debug.LogError("panel.levelUpDeltaText");
			}

			unitLevel = gun.Level;
		}

		panel.SetLevel(unitLevel);
		UpdateCurrentDamageText();
		panel.weaponIcon.color = iconColor;
		if (panel.nameText == null)
		{
			Debug.LogError("panel.nameText == null", panel.gameObject);
		}
		panel.nameText.SetValue(stringID);

		if (panel.weaponRank != null)
			panel.weaponRank.color = new Color(iconColor.r, iconColor.g, iconColor.b, 0.5098039f);

		// Level 0 is raised to 1, so an unbought gun still shows its first icon.
		SetIcon(gun.gunData.GetParametersByLevel(unitLevel < 1 ? 1 : unitLevel).iconName);
		Subscribe();
		// Rank progress starts at the first threshold, level 5.
		nextRankLevel = rankUpLevels[0];
		inited = true;
	}

	/// <summary>
	/// Super1 and Super2 show a localized DPS label, or a blank when DPS is zero; other types show
	/// the bare number.
	/// </summary>
	private void UpdateCurrentDamageText()
	{
		if (type == MITUpgradeType.Super1 || type == MITUpgradeType.Super2)
		{
			MITNumberValue dps = CalculateDamage();
			if (dps == MITNumberValue.Zero)
			{
				panel.damageText.text = "";
			}
			else
			{
				panel.damageText.text = CyroNor.Utils.LocaleManager.GetString("PANEL_UPGRADES_DPS") + ": " + dps.ToRoundedString();
			}
		}
		else
		{
			panel.damageText.text = CalculateDamage().ToRoundedString();
		}
	}

	/// <summary>
	/// Secondary: gain = next level's DPS × DamageMultiplyer − current DPS, and the percent is gain
	/// ÷ current × 100. Other types first scale next-level damage by current damage ÷ base damage
	/// (1 when the base is at most 0); damage 12 on a base of 10 gives 1.2, so a next damage of 15
	/// becomes 18 before CalculateDPS. The percent is skipped when current DPS is zero, which
	/// avoids dividing by zero.
	/// </summary>
	private void UpdateNextLevelDamageText()
	{
		int nextLvl = gun.Level + 1;
		MITGunParameter nextLvlParams = gun.gunData.GetParametersByLevel(nextLvl);
		if (type == MITUpgradeType.Secondary)
		{
			MITNumberValue delta = nextLvlParams.DamagePerSecond * gun.DamageMultiplyer - gun.DamagePerSecond;
			panel.levelUpDeltaText.text = "+" + delta.ToRoundedString();
			if (panel.levelUpDescriptionText != null && gun.DamagePerSecond != MITNumberValue.ZERO)
			{
				float level_up_percent = (float)(delta / gun.DamagePerSecond).Value * 100;
				panel.levelUpDescriptionText.SetValue("PANEL_UPGRADES_SUPER_UPGRADE_DESCRIPTION", "%value%", level_up_percent.ToString("F1"));
			}
		}
		else
		{
			double damageMultiplier = gun.parameters.damage <= 0 ? 1 : (double)(gun.Damage / gun.parameters.damage);
			double nextDPS = nextLvlParams.CalculateDPS(damageMultiplier * nextLvlParams.damage) * gun.DamageMultiplyer;
			
			// считаем, что название текста и его цвет обеспечивают интуитивное понимание того,
			// что показывается прирост именно урона
			panel.levelUpDeltaText.text = "+" + (nextDPS - gun.DamagePerSecond).ToRoundedString();
			if (panel.levelUpDescriptionText != null && gun.DamagePerSecond != MITNumberValue.ZERO)
			{
				float level_up_percent = (float)((nextDPS / gun.DamagePerSecond).Value - 1) * 100;
				panel.levelUpDescriptionText.SetValue("PANEL_UPGRADES_SUPER_UPGRADE_DESCRIPTION", "%value%", level_up_percent.ToString("F1"));
			}
		}
	}

	public void SetIcon(string newIcon)
	{
		// Nothing happens for an empty name or one matching the current sprite, and the panel
		// keeps its sprite when the name isn't found.
		if (string.IsNullOrEmpty(newIcon) || (icon != null && icon.name == newIcon))
			return;

		icon = GetIconSprite(newIcon);
		if (icon != null)
		{
			panel.weaponIcon.sprite = icon;
		}
	}

	/// <summary>
	/// Shared by all boosters; loaded on the first lookup and then searched linearly by sprite
	/// name.
	/// </summary>
	private static Sprite[] mIcons = null;

	public static Sprite GetIconSprite(string icon_name)
	{
		if (string.IsNullOrEmpty(icon_name))
			return null;
		
		if (mIcons == null)
		{
			mIcons = Resources.LoadAll<Sprite>("Prefabs/GUI/Sprites/WeaponIcons/WeaponIcons");
		}
		
		for (int i = 0; i < mIcons.Length; i++)
		{
			var icon = mIcons[i];
			if (icon.name == icon_name)
			{
				return icon;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Checks direct children first, then searches each subtree depth-first; returns the first
	/// match or null.
	/// </summary>
	public Transform FindInChildren(Transform parent, string name)
	{
		Transform child = parent.Find(name);
		if (child == null)
		{
			foreach (Transform subchild in parent)
			{
				child = FindInChildren(subchild, name);
				if (child != null)
					break;
			}
		}

		return child;
	}

	/// <summary>
	/// Ignored while the gun's object is inactive.
	/// </summary>
	public void StartShoot()
	{
		if (gun.gameObject.activeSelf)
		{
			gun.SetShooting(true);
		}
	}

	public void SingleShoot(bool forcible = false)
	{
		if (gun.gameObject.activeSelf)
		{
			gun.Shoot(forcible);
		}
	}

	public bool CheckForUpgrades()
	{
		return true;
	}

	/// <summary>
	/// A paid upgrade checks body level first (showing the body-upgrade skin and stopping), then
	/// money, and then deducts. With free set, all checks, the charge, the buy sound, the animation
	/// and achievements are skipped.
	/// </summary>
	public void Upgrade(bool multi = false, bool free = false)
	{
		if (maxUpgraded) return;

		// Read before LevelUp, so the charge is the price of the level being bought.
		MITNumberValue curPrice = GetPrice();

		if (!free)
		{
			if (MITPlayer.instance.curBodyLevel < needBodyLevel)
			{
				panel.ApplySkin(BoosterButtonSkinType.BodyUpgradeNeeded);
				return;
			}
			else if (!MITGameController.HaveMoney(curPrice) || !CheckForUpgrades())
			{
				return;
			}

			MITGameController.instance.ChangeMoney(curPrice * -1d, MITGameController.Currency.Unspecified);
		}

		LevelUp(multi);
		// Level 1 means the first purchase, so the gun's use button is shown.
		if (unitLevel == 1)
		{
			if (gun.useButton != null) gun.useButton.gameObject.SetActive(true);
			if (!free && gun.buySound != null)
				MITSoundDispatcher.instance.PlaySound(gun.buySound);
		}
		if (!free && panel.animBuy != null)
			panel.animBuy.Play("Feedback");
		
		var dict = new System.Collections.Generic.Dictionary<string, object>();
		dict["level"] = unitLevel;
		dict["string_id"] = stringID;
		Statistics.TrackEvent("Weapon bought", dict);

		SetIcon(gun.gunData.GetParametersByLevel(gun.Level < 1 ? 1 : gun.Level).iconName);

		// At level 5, rank 0 becomes 1 and the next threshold becomes 10. After the last threshold
		// (100), nextRankLevel stays at 100, and since the level only rises past it, no further
		// ranks follow.
		if (type == MITUpgradeType.Secondary && nextRankLevel == unitLevel)
		{
			curRank++;
			panel.ChangeRankImage(curRank);
			if (rankUpLevels.Length > curRank)
			{
				nextRankLevel = rankUpLevels[curRank];
			}
		}

		// Refreshed here even for multi steps, where LevelUp skips it.
		SetPrice(gun.gunData.GetParametersByLevel(gun.Level + 1).price);
		UpdateCurrentDamageText();

		// NOTE: на данный момент эти кнопки все бывают Кнопка Улучшить/Апгрейд
		// NOTE: если это изменишь, постарайся не забыть везде переделать
		panel.buttonText.SetValue("PANEL_UPGRADES_UPGRADE");

		// Multi steps skip the notification; MultiUpgrade sends it once at the end.
		if (!multi)
		{
			MITGameController.OnUpgrade(this);
		}

		if (!free)
		{
			AchievementsController.AddTaskValue(AchievementTaskType.UpgradeWeapon, 1, true);
			if (type == MITUpgradeType.MainWeapon)
			{
				AchievementsController.AddTaskValue(AchievementTaskType.UpgradeMainGun, 1, true);
			}
		}
	}

	/// <summary>
	/// Each step does its own checks and charge; a step that fails the checks does nothing, the
	/// loop carries on, and the notification is still sent.
	/// </summary>
	public void MultiUpgrade(int count, bool free = false)
	{
		for (int i = 0; i < count; i++)
		{
			Upgrade(true, free);
		}

		MITGameController.OnUpgrade(this);
	}

	/// <summary>
	/// Sums base prices from level Level+1 to Level+lvlsUp; at level 3 with 2, it adds the prices
	/// of levels 4 and 5. GetPrice's multipliers are not applied.
	/// </summary>
	public MITNumberValue GetMultiPrice(int lvlsUp)
	{
		int lvl = gun.Level + 1;
		MITNumberValue newPrice = MITNumberValue.Zero;
		for (int i = lvl; i < lvl + lvlsUp; i++)
		{
			newPrice = newPrice + gun.gunData.GetParametersByLevel(i).price;
		}

		return newPrice;
	}

	/// <summary>
	/// The DPS gained at the target level, worked out as the one-level delta is.
	/// </summary>
	public MITNumberValue GetMultiDeltaDamage(int lvlsUp)
	{
		MITGunParameter lvlParams = gun.gunData.GetParametersByLevel(gun.Level + lvlsUp);
		double damageMultiplier = gun.parameters.damage <= 0 ? 1 : (double)(gun.Damage / gun.parameters.damage);
		return lvlParams.CalculateDPS(damageMultiplier * lvlParams.damage) * gun.DamageMultiplyer - gun.DamagePerSecond;
	}

	private void SetPrice(MITNumberValue prc)
	{
		price = prc;
		UpdateTextPrice();
	}

	public void UpdateTextPrice()
	{
		if (panel != null && panel.priceText != null)
		panel.priceText.text = GetPrice().ToRoundedString();
	}

	/// <summary>
	/// Each matching effect multiplies in turn, so a price of 100 with effects of 0.8 and 0.5
	/// becomes 40. MainWeapon and Secondary use the common-weapon effect; every other type uses the
	/// super-weapon effect.
	/// </summary>
	public MITNumberValue GetPrice()
	{
		MITNumberValue result = price.Clone();

		bool isCommonGun = type == MITUpgradeType.MainWeapon || type == MITUpgradeType.Secondary;
		foreach (var effect in MITGameController.instance.ActiveEnhancementEffects)
		{
			if ((isCommonGun && effect.type == EnhancementType.CommonWeaponsPriceMultiplyer) ||
				(!isCommonGun && effect.type == EnhancementType.SuperWeaponsPriceMultiplyer))
			{
				result.Value *= effect.value;
			}
		}

		return result;
	}

	/// <summary>
	/// Does nothing when there is no gun. Reaching level 1 activates the gun.
	/// </summary>
	public void LevelUp(bool multi)
	{
		if (gun == null)
			return;

		gun.LevelUp();
		unitLevel = gun.Level;
		panel.SetLevel(unitLevel);
		UpdateNextLevelDamageText();

		if (!multi)
		{
			SetPrice(gun.gunData.GetParametersByLevel(unitLevel + 1).price);
		}

		if (unitLevel == 1)
		{
			gun.Activate(true);
		}
	}

	private MITNumberValue CalculateDamage()
	{
		return gun.DamagePerSecond;
	}

	#region [event's radipient]

	/// <summary>
	/// Recomputes the gun's multiplier first, because both texts read DamageMultiplyer.
	/// </summary>
	public void RecalculateDamage()
	{
		gun.RecalculateDamageMultiplyer();
		UpdateCurrentDamageText();
		UpdateNextLevelDamageText();
	}

	public void SetActive(MonoBehaviour _obj, bool val)
	{
		if (_obj == null)
			return;

		GameObject obj = _obj.gameObject;
		if (obj != null)
			obj.SetActive(val);
	}

	private void SetActive(GameObject obj, bool val)
	{
		if (obj != null)
			obj.SetActive(val);
	}

	/// <summary>
	/// Runs on every subscribed booster after any upgrade. It passes whether another booster was
	/// the one upgraded, and disables the button when this booster's price can't be paid.
	/// </summary>
	private void OnUpgrade(MITBoosterUnit upgraded_booster)
	{
		panel.UpdateMultipliers(upgraded_booster != this);
		panel.DisableCurButton(!MITGameController.HaveMoney(GetPrice()));
	}

	private void OnEmptyTouch(bool val)
	{
		panel.UpdateMultipliers(true);
	}

	/// <summary>
	/// The handlers are attached to the controller's static events and stay attached until
	/// UnSubscribe removes them.
	/// </summary>
	public void Subscribe()
	{
		MITGameController.UprgadeEvent += OnUpgrade;
		MITGameController.EmptyTouchEvent += OnEmptyTouch;
	}

	public void UnSubscribe()
	{
		MITGameController.UprgadeEvent -= OnUpgrade;
		MITGameController.EmptyTouchEvent -= OnEmptyTouch;
	}
	#endregion
}
