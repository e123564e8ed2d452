/*
 * Tests for the upgrade panel and what it sells: weapon levels and bulk buttons, price and damage
 * growth past the preset levels, body levels, enhancements, skins and super weapons. Most tests
 * give gold through StartRich, open the panel and press buttons by object path. They then compare
 * unitLevel, currency balances, PlayerPrefs keys and labels. Price and damage checks derive their
 * expected values from the gun's own config fields and MITGunLevelParameters. Weapons appear one
 * after another, so the super weapon tests first buy every weapon up to theirs with
 * BuyWeaponsUpTo.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 6-11: upgrade panel, weapons, body, enhancements, skins, super weapons; and the rules they rest on.</summary>
public class UpgradeTests : GameTest
{
	/// <summary>
	/// Looks a weapon up by object name; Single throws if none or more than one matches.
	/// </summary>
	static MITBoosterUnit Weapon(string name) { return MITPlayer.instance.weapons.Single(w => w.name == name); }

	/// <summary>
	/// Reads a Text under Canvas by child path; a missing object or component throws.
	/// </summary>
	static string Label(string path) { return GameObject.Find("Canvas").transform.Find(path).GetComponent<Text>().text; }

	/// <summary>
	/// Starts the game, adds the given gold, and opens the upgrade panel with a one-second wait for
	/// it to show.
	/// </summary>
	void StartRich(double gold)
	{
		StartGame();
		Game.ChangeMoney(new MITNumberValue(gold), MITGameController.Currency.Gold);
		Play("press ShowHideUpgradePanel", "wait 1");
	}

	[Fact]
	public void PanelShowsAndHidesByButtonAndSwipesAndTabsSwitch()
	{
		StartGame();
		Play("press ShowHideUpgradePanel", "wait 1");
		Assert.True(Game.upgradePanelIsActive);
		Assert.True(MITUI.instance.boosterTabs[0].Find("Grid/MainGun").gameObject.activeInHierarchy);
		Play("swipe down", "wait 1");
		Assert.False(Game.upgradePanelIsActive);
		Play("swipe up", "wait 1");
		Assert.True(Game.upgradePanelIsActive);
		Play("press HangarTabButton");
		Assert.True(MITUI.instance.boosterTabs[1].gameObject.activeSelf);
		Assert.False(MITUI.instance.boosterTabs[0].gameObject.activeSelf);
		Assert.False(MITUI.instance.boosterButtons[0].isOn);
		Play("press UnlocksTabButton");
		Assert.True(MITUI.instance.boosterTabs[2].gameObject.activeSelf);
		Play("press ShowHideUpgradePanel", "wait 1");
		Assert.False(Game.upgradePanelIsActive);
	}

	[Fact]
	public void WeaponLevelsByOneTenAndTwentyFiveSpendingGold()
	{
		StartRich(1e9);
		var gun = Weapon("MainGun");
		// The first press buys one level and reveals the bulk buttons; the snapshot below is taken
		// after it.
		Play("press MainGun/button");
		Assert.Equal(1, gun.unitLevel);
		Assert.True(gun.panel.multiplierButtons.gameObject.activeSelf);
		// Snapshots taken before the x10 buy: damage per second, gold, total gold earned, and the
		// price of ten levels.
		MITNumberValue dps = gun.gun.DamagePerSecond, gold = Game.money, earned = Game.totalGold, price = gun.GetMultiPrice(10);
		// Read before buying, because the label shows the gain that the next ten levels would add.
		string gain = Label("UpgradePanel/WeaponsTab/Grid/MainGun/multiplierButtons/multiplierButton10/delta10xText");
		Play("press MainGun/multiplierButtons/multiplierButton10");
		Assert.Equal(11, gun.unitLevel);
		// Gold spent is the old balance minus the new one, plus whatever total earned rose by
		// during the buy; to 6 decimals, that must equal the x10 price.
		Assert.Equal(price.Value, (gold - Game.money + Game.totalGold - earned).Value, 6); // achievement rewards come back out
		Assert.Equal("+" + (gun.gun.DamagePerSecond - dps).ToRoundedString(), gain);
		Play("press MainGun/button");
		Assert.Equal(12, gun.unitLevel);
		// From level 12, the button named multiplierButton100 reaches 37, a step of 25 levels.
		Play("press MainGun/multiplierButtons/multiplierButton100");
		Assert.Equal(37, gun.unitLevel);
		Assert.Equal("37", Label("UpgradePanel/WeaponsTab/Grid/MainGun/levelText"));
	}

	[Fact]
	public void LevelsPastThePresetOnesCostAndHitAsTheirGrowthSays()
	{
		StartRich(1e30);
		var gun = Weapon("MainGun");
		var data = gun.gun.gunData;
		// One press, two x10 presses and four more single presses: 1 + 10 + 10 + 4 = 25.
		Play("press MainGun/button", "press MainGun/multiplierButtons/multiplierButton10", "press MainGun/multiplierButtons/multiplierButton10");
		Play("press MainGun/button", "press MainGun/button", "press MainGun/button", "press MainGun/button");
		Assert.Equal(25, gun.unitLevel); // the last preset level of the config
		double price = gun.GetPrice().Value;
		Play("press MainGun/button");
		// Past the preset levels, each price is price_pow times the previous price plus price_k;
		// for example, price_pow 1.1, price_k 5 and a previous price of 100 give 115.
		Assert.Equal(data.price_pow * price + data.price_k, gun.GetPrice().Value, 3);

		// Grades rise one at a time: level 100 doubles the damage once more.
		Play("press MainGun/multiplierButtons/multiplierButton100", "press MainGun/multiplierButtons/multiplierButton100");
		// From 26, two x100 presses of 25 levels each reach 76, two x10 presses reach 96, and
		// three single presses reach 99.
		Play("press MainGun/multiplierButtons/multiplierButton10", "press MainGun/multiplierButtons/multiplierButton10", "press MainGun/button", "press MainGun/button", "press MainGun/button");
		Assert.Equal(99, gun.unitLevel);
		MITNumberValue dps = gun.gun.DamagePerSecond;
		Play("press MainGun/button");
		// Going from 99 to 100 must multiply damage per second by dmg_grade times dmg_pow,
		// compared to 2 decimals.
		Assert.Equal(MITGunLevelParameters.dmg_grade * data.dmg_pow, (gun.gun.DamagePerSecond / dps).Value, 2);

		// Every 25th level past the last rank-up level is a super level and costs the grade more.
		Play("press MainGun/multiplierButtons/multiplierButton10", "press MainGun/multiplierButtons/multiplierButton10", "press MainGun/button", "press MainGun/button", "press MainGun/button");
		// From 100, two x10 presses and three single presses give 123; the next press reaches 124.
		Assert.Equal(123, gun.unitLevel);
		price = gun.GetPrice().Value;
		Play("press MainGun/button");
		// The new price divided by the ordinary growth formula must equal price_grade, which shows
		// that level 124 is priced as a super level.
		Assert.Equal(MITGunLevelParameters.price_grade, gun.GetPrice().Value / (data.price_pow * price + data.price_k), 6);
	}

	[Fact]
	public void TooLittleGoldBuysNothingAndEnoughForOneLevelSkipsTheBulkOffer()
	{
		StartGame();
		// With no gold, the AutoCannon press buys nothing and the balance stays 0.
		Play("press ShowHideUpgradePanel", "wait 1", "press AutoCannon/button");
		Assert.Equal(0, Weapon("AutoCannon").unitLevel);
		Assert.Equal(0d, Game.money.Value);
		var gun = Weapon("MainGun");
		// Gold for one and a half levels: one buy succeeds, the remainder is too little for the
		// next level, so the bulk buttons stay hidden and the second press changes nothing.
		Game.ChangeMoney(gun.GetPrice() * 1.5, MITGameController.Currency.Gold);
		Play("press MainGun/button");
		Assert.Equal(2, gun.unitLevel);
		Assert.False(gun.panel.multiplierButtons.gameObject.activeSelf);
		Play("press MainGun/button");
		Assert.Equal(2, gun.unitLevel);

		// Adds exactly the ten-level price: the x100 press fails and keeps level 2, while x10
		// succeeds and gives 2 + 10 = 12.
		Game.ChangeMoney(gun.GetMultiPrice(10), MITGameController.Currency.Gold);
		Play("press MainGun/button", "press MainGun/multiplierButtons/multiplierButton100");
		Assert.Equal(2, gun.unitLevel);
		Play("press MainGun/multiplierButtons/multiplierButton10");
		Assert.Equal(12, gun.unitLevel);
	}

	[Fact]
	public void BoughtSecondaryFiresByItselfAndTheNextWeaponShows()
	{
		StartRich(1000);
		Assert.False(Weapon("Missiles").panel.gameObject.activeSelf);
		Play("press AutoCannon/button", "wait 2");
		// A shell whose gun is the AutoCannon's must exist within 2 seconds, with no tap needed.
		Assert.Contains(Object.FindObjectsOfType<MITShell>(), s => s.gun == Weapon("AutoCannon").gun);
		// Buying the AutoCannon reveals the next card, Missiles, but not the one after it.
		Assert.True(Weapon("Missiles").panel.gameObject.activeSelf);
		Assert.False(Weapon("ImpulseGun").panel.gameObject.activeSelf);
	}

	[Fact]
	public void WeaponIconOpensTheInfoWindowWithItsPreviewAndItCloses()
	{
		StartGame();
		Play("press ShowHideUpgradePanel", "wait 1", "press AutoCannon/weaponIcon", "wait 1");
		var window = MITUI.instance.weaponInfoWindow;
		Assert.True(window.gameObject.activeSelf);
		Assert.Equal("Auto Cannon", window.labelWeaponName.text);
		Assert.False(MITUI.instance.topPanel.activeSelf);
		// The preview aircraft opened from the AutoCannon card must carry a gun with id 1.
		Assert.Equal(1, window.aircraft.gun.id);
		Play("press CloseWindow");
		Assert.False(window.gameObject.activeSelf);
		Assert.True(MITUI.instance.topPanel.activeSelf && Game.upgradePanelIsActive);
		// Closing must also destroy every preview aircraft object.
		Assert.Empty(Object.FindObjectsOfType<WeaponInfoWindowAircraft>());
	}

	[Fact]
	public void BodyLevelIsBoughtWithSpheresUpToTheLast()
	{
		StartGame();
		Game.moneySphere = new MITNumberValue(1000);
		Play("press ShowHideUpgradePanel", "wait 1", "press HangarTabButton", "press BuyNextBodyLevel");
		Assert.Equal(1, MITPlayer.instance.curBodyLevel);
		Assert.True(MITPlayer.instance.bodies[1].activeSelf && !MITPlayer.instance.bodies[0].activeSelf);
		Assert.True(MITPlayer.instance.slots[1].activeSelf);
		Assert.True(Game.moneySphere.Value < 1000);
		Assert.Equal(1, PlayerPrefs.GetInt("com.cyronor.tapodyssey.BodyLevel"));
		// Once level 1 is bought, the next body price label must read 60.
		Assert.Equal("60", MITUI.instance.labelBodyPrice.text);
		Play("press BuyNextBodyLevel", "press BuyNextBodyLevel"); // the second is past the last body
		Assert.Equal(2, MITPlayer.instance.curBodyLevel);
		// Past the last body, the level stays at 2 and the price label reads three dashes.
		Assert.Equal("---", MITUI.instance.labelBodyPrice.text);
	}

	[Fact]
	public void EnhancementSpendsItsPriceAddsItsEffectsAndShowsItsNotification()
	{
		StartGame();
		// The first press, with no spheres, leaves the level at 0 and shows a price of 10.
		Play("press ShowHideUpgradePanel", "wait 1", "press HangarTabButton", "press BuyNextEnhanecement");
		Assert.Equal(0, Game.mCurrentEnhancementLevel);
		Assert.Equal("10", MITUI.instance.labelEnhanecementPriceSphere.text);
		// The SpendSphere task is set to 10 ahead of a 10-sphere purchase; the balance must then
		// fall by exactly 10, from 1000 to 990.
		AchievementsController.SetTaskValue(AchievementTaskType.SpendSphere, 10, true);
		Game.moneySphere = new MITNumberValue(1000);
		Play("press BuyNextEnhanecement");
		Assert.Equal(1, Game.mCurrentEnhancementLevel);
		Assert.Equal(990, Game.moneySphere.Value);
		Assert.Contains(Game.ActiveEnhancementEffects, e => e.type == EnhancementType.IdleGoldMultiplyer);
		Assert.Equal(1, PlayerPrefs.GetInt("com.cyronor.tapodyssey.EnhancementLevel"));
		Assert.Equal("Engine Mk 1: gold earned while away x1.5", MITUI.instance.enhancementNotification.textEnhancementName.text);
		Assert.True(MITUI.instance.enhancementNotification.gameObject.activeSelf);
	}

	[Fact]
	public void SkinIsPreviewedBoughtSetAndKeptAfterRestartAndReopeningTheWindowAndItsEffectsAct()
	{
		StartGame();
		// Both tasks are set ahead of buying a 5-crystal skin; the crystal balance must then fall
		// by exactly 5, from 100 to 95.
		AchievementsController.SetTaskValue(AchievementTaskType.SpendCrystal, 5, true);
		AchievementsController.SetTaskValue(AchievementTaskType.BuySkins, 1, true);
		Game.moneyCrystal = new MITNumberValue(100);
		Play("press ShowHideUpgradePanel", "wait 1", "press HangarTabButton", "press ShowSkins");
		Assert.Equal(3, Object.FindObjectsOfType<SkinsWindowItem>().Length);
		Play("press Crimson", "press BuySelectedSkin", "press CloseWindow");
		Assert.Equal(95, Game.moneyCrystal.Value);
		Assert.Equal("Crimson_Skin", PlayerPrefs.GetString("com.cyronor.tapodyssey.CurrentSkin"));
		Assert.Equal("Crimson_Skin", MITPlayer.instance.bodySharedMaterial.mainTexture.name);

		Restart();
		// After Restart, the body still wears the bought skin.
		Assert.Equal("Crimson_Skin", MITPlayer.instance.bodySharedMaterial.mainTexture.name);
		Play("press ShowHideUpgradePanel", "wait 1", "press HangarTabButton", "press ShowSkins", "press Stealth");
		// Selecting a skin previews it on the body without buying it; closing the window puts the
		// stored skin back.
		Assert.Equal("Stealth_Skin", MITPlayer.instance.bodySharedMaterial.mainTexture.name);
		Play("press CloseWindow");
		Assert.Equal("Crimson_Skin", MITPlayer.instance.bodySharedMaterial.mainTexture.name);
		Assert.Equal("Crimson_Skin", PlayerPrefs.GetString("com.cyronor.tapodyssey.CurrentSkin"));
		Play("press ShowSkins", "press Standard", "press BuySelectedSkin", "press CloseWindow");
		// The Standard item is stored as Default_Skin.
		Assert.Equal("Default_Skin", PlayerPrefs.GetString("com.cyronor.tapodyssey.CurrentSkin"));

		// Baseline damage multiplier, read while the Standard skin is set.
		float damage = Weapon("MainGun").gun.DamageMultiplyer;
		Game.moneySphere = new MITNumberValue(1000);
		Play("press ShowSkins", "press Stealth", "press BuySelectedSkin", "press CloseWindow");
		Assert.Equal(damage * 1.1f, Weapon("MainGun").gun.DamageMultiplyer, 3); // the Stealth skin's effect
		// An enhancement bought before Restart must come back as the stored effect string, in the
		// form type;value.
		Play("press BuyNextEnhanecement");
		Restart();
		Assert.Equal(damage * 1.1f, Weapon("MainGun").gun.DamageMultiplyer, 3);
		Assert.Equal("IdleGoldMultiplyer;1.5", PlayerPrefs.GetString("com.cyronor.tapodyssey.ActiveEnhancementEffect"));
		Play("press ShowHideUpgradePanel", "wait 1", "press HangarTabButton", "press ShowSkins", "press Standard", "press BuySelectedSkin", "press CloseWindow");
		// Switching back to Standard removes the 1.1 factor and restores the baseline.
		Assert.Equal(damage, Weapon("MainGun").gun.DamageMultiplyer, 3);
	}

	/// <summary>Buys the weapons in their order (each card shows once the one before it is bought), up to the given one.</summary>
	void BuyWeaponsUpTo(string last)
	{
		foreach (string name in new[] { "AutoCannon", "Missiles", "ImpulseGun", "Laser", "PulseWave", "MoneyMultiplier", "RechargeAccelerator", "DamageMultiplier", "MoneyStorm" })
		{
			Play("press " + name + "/button");
			// Stops right after pressing the named weapon; a name not in the list presses all
			// nine.
			if (name == last) break;
		}
	}

	[Fact]
	public void LaserFiresThenWaitsItsFullChargeAndAPressMeanwhileDoesNothing()
	{
		StartRich(1e6);
		BuyWeaponsUpTo("Laser");
		var laser = Weapon("Laser").gun;
		// The panel is toggled closed before the laser button on the top panel is pressed.
		Play("press ShowHideUpgradePanel", "wait 1", "press UseSuperWeaponLaser");
		Assert.True(laser.isShooting);
		// The use count is read after the first shot, so the press during the recharge can be
		// shown to add nothing.
		double uses = AchievementsController.GetAchievement(AchievementTaskType.UseSuperWeapon).value;
		// Seven seconds ends the shot; the label then counts down from 19, and the press during
		// the recharge is ignored.
		Play("wait 7", "press UseSuperWeaponLaser");
		Assert.False(laser.isShooting);
		Assert.Equal("19", Label("TopPanel/UseSuperWeaponLaser/buttonText"));
		Assert.Equal(uses, AchievementsController.GetAchievement(AchievementTaskType.UseSuperWeapon).value);
		// Nineteen more seconds cover the remaining charge, so the next press fires again.
		Play("wait 19", "press UseSuperWeaponLaser");
		Assert.True(laser.isShooting);
	}

	[Fact]
	public void LaserDealsItsDamagePerSecondForItsShotAndNoMore()
	{
		StartRich(1e6);
		BuyWeaponsUpTo("Laser");
		foreach (string name in new[] { "AutoCannon", "Missiles", "ImpulseGun" })
			Weapon(name).gun.gameObject.SetActive(false); // the laser alone hits the boss
		Game.ChangeStage(5, true, true);
		// Four seconds let the stage 5 boss appear before its health is read.
		Engine.Run(4f);
		var health = Game.boss.health[0];
		// With 1e9 health the boss survives the 6-second wait, so every hit in the shot is
		// counted.
		health.current = health.max = new MITNumberValue(1e9); // a boss that outlives the shot
		var laser = Weapon("Laser").gun;
		Play("press ShowHideUpgradePanel", "wait 1", "press UseSuperWeaponLaser", "wait 6");
		// Seconds of firing equal damage dealt divided by damage per second; for example, 3e8
		// dealt at 5e7 per second gives 6.
		double seconds = (1e9 - health.current.Value) / laser.DamagePerSecond.Value;
		// The result must lie between the maximum shot time and 0.1 seconds more.
		Assert.InRange(seconds, laser.ShootTime.max, laser.ShootTime.max + 0.1f); // to the frame
	}

	[Fact]
	public void DamageMultiplierDoublesDamageForItsTime()
	{
		StartRich(1e6);
		BuyWeaponsUpTo("DamageMultiplier");
		var main = Weapon("MainGun").gun;
		float multiplier = main.DamageMultiplyer;
		// The press doubles the main gun's multiplier, and 11 seconds later it must be back to its
		// old value.
		Play("press UseSuperWeaponDamageMult");
		Assert.Equal(multiplier * 2, main.DamageMultiplyer);
		Engine.Run(11f);
		Assert.Equal(multiplier, main.DamageMultiplyer);
	}

	[Fact]
	public void MoneyStormSendsMoneyEnemiesForItsTime()
	{
		StartRich(1e6);
		BuyWeaponsUpTo("MoneyStorm");
		// One second lets money-storm enemies spawn; after eight more seconds, the mode must have
		// ended.
		Play("press UseSuperWeaponMoneyStorm", "wait 1");
		Assert.True(Game.moneyStormMode);
		Assert.Contains(Object.FindObjectsOfType<MITEnemy>(), e => e.isMoneyStormItem);
		Engine.Run(8f);
		Assert.False(Game.moneyStormMode);
	}
}
