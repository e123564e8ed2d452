/*
 * Runs the game through GameTest for the progress features: the warp stage and its charge,
 * prestige, the idle reward after time away, the daily rewards of bought enhancements, saving and
 * restoring across quit and start, and the cheats reset. Most tests set up state directly through
 * MITGameController.ChangeStage, ChangeMoney or MultiUpgrade, then press UI buttons with Player
 * commands and check labels and values. Restart quits and starts again on the same data folder and
 * PlayerPrefs, so saved state carries across it.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Jobs 12-17: warp, prestige, idle reward, daily reward, save and restore, reset; and the rules they rest on.</summary>
public class ProgressTests : GameTest
{
	/// <summary>
	/// Start of the PlayerPrefs keys the game reads, so tests can write values such as ExitTime
	/// directly.
	/// </summary>
	const string Prefix = "com.cyronor.tapodyssey.";

	static MITBoosterUnit MainGun { get { return MITPlayer.instance.weapons[0]; } }

	void OpenUnlocks()
	{
		Play("press ShowHideUpgradePanel", "wait 1", "press UnlocksTabButton");
	}

	[Fact]
	public void WarpOpensByWeaponLevelPaysSpheresAndLeavesIntoItsCharge()
	{
		StartGame();
		OpenUnlocks();
		// At stage 1 the warp is closed by level; reaching stage 6 makes it Ready.
		Assert.Equal(WarpButton.WarpButtonState.Unavailable, MITUI.instance.buttonWarp.ButtonState);
		Assert.True(MITUI.instance.buttonWarp.notAllowedByLevelField.activeSelf);
		Game.ChangeStage(6, true, true);
		Assert.Equal(WarpButton.WarpButtonState.Ready, MITUI.instance.buttonWarp.ButtonState);
		Assert.False(MITUI.instance.buttonWarp.notAllowedByLevelField.activeSelf); // the level note goes with the level reached
		Play("press Warp");
		var window = UnityEngine.Object.FindObjectOfType<WarpWindow>();
		Assert.False(window.buttonEnter.interactable);
		Assert.Equal("Upgrade this weapon to enter the warp:", window.textAvailable.text);
		Play("press CloseWarpWindow");
		// Raises the main gun four levels, from 1 to 5 as the save test shows, which lets the warp
		// window's enter button work.
		MainGun.MultiUpgrade(4, true);
		Play("press Warp", "press EnterWarp", "wait 2");
		Assert.Equal(MITBattleStage.BattleStageType.Warp, MITGameController.CurrentStage.stageType);
		// The warp stage runs in location 0, apart from the normal locations.
		Assert.Equal(0, Game.currentLocation);
		Play("hold 20");
		Assert.True(Game.moneySphere.Value > 0);

		Play("press LeaveWarp", "wait 2");
		Assert.Equal(6, MITGameController.CurrentStage.num);
		Assert.Equal(MITBattleStage.BattleStageType.Normal, MITGameController.CurrentStage.stageType);
		OpenUnlocks();
		Assert.Equal(WarpButton.WarpButtonState.Charging, MITUI.instance.buttonWarp.ButtonState);
		Play("wait 2");
		// A few seconds after leaving, the remaining charge reads between 4:50 and 4:59.
		Assert.StartsWith("00:04:5", MITUI.instance.buttonWarp.cooldownTimeText.text);
		Play("press BuyWarpUnlock");
		Assert.Equal("Not enough crystals", UnityEngine.Object.FindObjectOfType<CommonNotify>().txtHeader.text);
		// Exactly the five crystals the warp unlock costs.
		Game.ChangeMoney(new MITNumberValue(5), MITGameController.Currency.Crystal);
		Play("press BuyWarpUnlock", "wait 2");
		Assert.Equal(MITBattleStage.BattleStageType.Warp, MITGameController.CurrentStage.stageType);
		// 5 spent of 5, and 1 back from the achievement for spending 5.
		Assert.Equal(1.0, Game.moneyCrystal.Value);
	}

	[Fact]
	public void PrestigeStartsAgainAtStageOneWithTheMultiplierKept()
	{
		StartGame();
		Game.ChangeStage(10, true, true);
		Game.ChangeMoney(new MITNumberValue(1000), MITGameController.Currency.Gold);
		double dps = MainGun.gun.DamagePerSecond.Value;
		OpenUnlocks();
		var button = MITUI.instance.buttonPrestige;
		Assert.Equal(PrestigeButton.PrestigeButtonState.Ready, button.ButtonState);
		// At stage 10 the prestige offers 300%, the same factor 3.0 that PrestigeMultiplyer holds
		// afterwards.
		Assert.Equal("Damage after prestige: 300%", button.FutureDPSText.textfield.text);
		Play("press Prestige", "press PrestigeRestart", "wait 1");
		// Up to 300 frames for the reloaded Game scene to finish loading its state.
		for (int i = 0; i < 300 && (Game == null || Game.LoadingGameState); i++)
			Engine.Frame();
		Assert.Equal("Game", Engine.ActiveSceneName);
		Assert.Equal(1, MITGameController.CurrentStage.num);
		Assert.Equal(0.0, Game.money.Value);
		Assert.Equal(3.0, MITGameController.PrestigeMultiplyer, 6);
		// The multiplier reaches damage: 10 per second before the prestige would be 30 after.
		Assert.Equal(3 * dps, MainGun.gun.DamagePerSecond.Value, 6);

		// A boss lost on time after the prestige raises the events the prestige cleared.
		Game.ChangeStage(5, true, true);
		Play("wait 40");
		Assert.Equal(4, MITGameController.CurrentStage.num);
		// Twelve more seconds end the boss cooldown that the loss started.
		Play("wait 12");
		Assert.False(MITUI.instance.bossButton.isWaitingCooldown);
		Restart();
		Assert.Equal(3.0, MITGameController.PrestigeMultiplyer, 6);
	}

	[Fact]
	public void IdleRewardWindowAfterAnHourAwayPaysOnceOrTwiceViaAnAd()
	{
		StartGame();
		Game.ChangeStage(3, true, true);
		PlayerPrefs.SetInt(Prefix + "IdleModeEnabled", 1);
		// Quitting saves the exit time once; it is then put an hour back.
		Engine.Quit();
		// UTC ticks one hour back overwrite the exit time that Quit saved, so the next start
		// counts one hour away.
		PlayerPrefs.SetString(Prefix + "ExitTime", DateTime.UtcNow.AddHours(-1).Ticks.ToString());
		Restart();
		var window = MITUI.instance.idleRewardWindow;
		Assert.True(window.activeSelf);
		Assert.StartsWith("01:00:0", MITUI.instance.idleRewardWindowTime.text);
		Assert.NotEqual("0", MITUI.instance.idleRewardWindowKills.text);
		string reward = MITUI.instance.idleRewardWindowMoney.text;
		Play("press GetMoneyForIdle");
		Assert.False(window.activeSelf);
		Assert.Equal(reward, Game.money.ToRoundedString());
		Assert.Equal(1f, Time.timeScale);
		Assert.True(MITUI.popupsAllowed);

		// Away an hour again: the ad pays the reward twice, once.
		Engine.Quit();
		PlayerPrefs.SetString(Prefix + "ExitTime", DateTime.UtcNow.AddHours(-1).Ticks.ToString());
		Restart();
		reward = MITUI.instance.idleRewardWindowMoney.text;
		double money = Game.money.Value;
		Play("press ShowAdForX2Idle", "wait 0.5");
		Assert.False(MITUI.instance.idleRewardWindow.activeSelf);
		// The ad doubles the reward: a gain of 2400 halves to 1200, which must round to the same
		// label, such as "1.2K".
		Assert.Equal(reward, new MITNumberValue((Game.money.Value - money) / 2).ToRoundedString());
	}

	[Fact]
	public void DailyRewardsOfOwnedEnhancementsArePaidOncePerDay()
	{
		StartGame();
		Game.ChangeMoney(new MITNumberValue(85), MITGameController.Currency.Sphere);
		// 85 spheres pay for three enhancements, which brings the enhancement level to 3.
		Play("press ShowHideUpgradePanel", "wait 1", "press HangarTabButton", "press BuyNextEnhanecement", "press BuyNextEnhanecement", "press BuyNextEnhanecement");
		Assert.Equal(3, Game.mCurrentEnhancementLevel);
		double gold = Game.money.Value, spheres = Game.moneySphere.Value;
		Play("wait 61");
		Assert.True(Game.money.Value - gold >= 500);
		Assert.Equal(5.0, Game.moneySphere.Value - spheres);
		gold = Game.money.Value;
		// Another minute pays nothing more: the rewards come once, not every minute.
		Play("wait 60");
		Assert.Equal(gold, Game.money.Value);
		Assert.Equal(5.0, Game.moneySphere.Value - spheres);
	}

	[Fact]
	public void EverySavedValueIsBackAfterQuitAndStart()
	{
		StartGame();
		Game.ChangeStage(3, true, true);
		// Two kills at stage 3 must come back after the restart as "2/7".
		MITGameController.CurrentStage.ChangeKills();
		MITGameController.CurrentStage.ChangeKills();
		Game.ChangeMoney(new MITNumberValue(1234), MITGameController.Currency.Gold);
		Game.ChangeMoney(new MITNumberValue(30), MITGameController.Currency.Sphere);
		Game.ChangeMoney(new MITNumberValue(3), MITGameController.Currency.Crystal);
		MainGun.MultiUpgrade(4, true);
		Play("press ShowHideUpgradePanel", "wait 1", "press HangarTabButton", "press BuyNextBodyLevel", "press BuyNextEnhanecement");
		Game.mShopSkins[2].bought = true;
		MITPlayer.instance.ChangeSkin(Game.mShopSkins[2].texture);
		MITSoundDispatcher.instance.SetMusicEnabled(false);
		PlayerPrefs.SetInt(Prefix + "PreventScreenSleep", 1);
		string effects = string.Join(",", Game.mActiveEnhancementEffects.Select(e => e.type));
		// Read after the hangar purchases, which spend spheres, so the restored balance is
		// compared with what is left.
		double spheres = Game.moneySphere.Value;

		Restart();
		Assert.Equal(3, MITGameController.CurrentStage.num);
		Assert.Equal("2/7", MITUI.instance.commonProgressIndicator.textKills.text);
		Assert.Equal(1234.0, Game.money.Value);
		Assert.Equal(spheres, Game.moneySphere.Value);
		Assert.Equal(3.0, Game.moneyCrystal.Value);
		Assert.Equal(5, MainGun.unitLevel);
		Assert.Equal(1, MITPlayer.instance.curBodyLevel);
		Assert.Equal(1, Game.mCurrentEnhancementLevel);
		Assert.Equal(effects, string.Join(",", Game.mActiveEnhancementEffects.Select(e => e.type)));
		Assert.True(Game.mShopSkins[2].bought);
		Assert.Equal(Game.mShopSkins[2].texture, PlayerPrefs.GetString(Prefix + "CurrentSkin"));
		// Restart calls StartGame with tutorial set, which leaves TutorialActive alone, so false
		// here comes from the saved flag.
		Assert.False(Game.tutorial);
		Assert.False(MITSoundDispatcher.musicEnabled);
		Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);
	}

	[Fact]
	public void ANewStageIsRestoredWithNoKillsOfTheStageBefore()
	{
		StartGame();
		Game.ChangeStage(2, true, true);
		// Six kills end stage 2; the restored stage 3 must start at 0 of its 7 kills.
		for (int i = 0; i < 6; i++)
			MITGameController.CurrentStage.ChangeKills();
		Assert.Equal(3, MITGameController.CurrentStage.num);
		Restart();
		Assert.Equal("0/7", MITUI.instance.commonProgressIndicator.textKills.text);
	}

	[Fact]
	public void ResetWipesProgressAndPlaysOnFromStageOne()
	{
		StartGame();
		Game.ChangeStage(4, true, true);
		Game.ChangeMoney(new MITNumberValue(500), MITGameController.Currency.Gold);
		MainGun.MultiUpgrade(2, true);
		// Kept across the reset, which reloads the scenes, so the old MITUI can be looked for
		// among the static event's listeners.
		var ui = MITUI.instance;
		ResetSavedState();
		Assert.DoesNotContain(MITGameController.PlayUpgradePanelAnimationEvent.GetInvocationList(), d => d.Target == (object)ui); // the old scene's UI hears no more
		Assert.Equal(1, MITGameController.CurrentStage.num);
		Assert.Equal(0.0, Game.money.Value);
		Assert.Equal(1, MainGun.unitLevel);
		// After the reset, play works again: firing earns gold from zero.
		Play("tap", "hold 20");
		Assert.True(Game.money.Value > 0);
	}
}
