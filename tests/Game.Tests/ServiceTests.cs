/*
 * Tests that drive the game through scripted steps and check the in-app shop, ad rewards,
 * analytics calls, focus-driven reminders and cloud save. They read currency values, UI state and
 * the call logs recorded on the SDK classes. Most tests call StartGame first and clear a Calls
 * list just before the action they check, so earlier entries cannot satisfy an assertion. The
 * analytics test clears its lists before starting instead, because the calls it checks happen
 * during startup.
 */
using System.IO;
using System.Linq;
using CyroNor.Utils;
using Facebook.Unity;
using TuneSDK;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>Jobs 27-31: shop, ads, analytics, local notifications, cloud save; and the rules they rest on.</summary>
public class ServiceTests : GameTest
{
	/// <summary>
	/// Shorthand for the MITUI singleton; the getter reads it on every use, so it follows the
	/// instance that is current after a start or restart.
	/// </summary>
	static MITUI UI { get { return MITUI.instance; } }

	/// <summary>
	/// Walks from the object named Canvas along a slash-separated child path and returns that
	/// Text's string; a missing object or component throws, which fails the test rather than
	/// returning null.
	/// </summary>
	static string Text(string path) { return GameObject.Find("Canvas").transform.Find(path).GetComponent<UnityEngine.UI.Text>().text; }

	[Fact]
	public void ShopShowsStorePricesAndUnpaidPurchaseChangesNothing()
	{
		StartGame();
		Play("press ShowIAPWindow");
		Assert.Equal("$0.99", Text("IAPWindow/BuyGold1/Price"));
		// The count label must use the same rounded formatting as the pack count, the same form
		// the congrat window shows in the paid test.
		Assert.Equal(IAPController.GetGoldBuyCount(0).ToRoundedString(), Text("IAPWindow/BuyGold1/Count"));
		Assert.Equal("$1.99", Text("IAPWindow/IAPPanel/BuyCrystal2/Price"));
		Assert.StartsWith("+", Text("IAPWindow/BuySphere2/Profit"));
		double money = Game.money.Value;
		// Presses buy without paying; the failure is logged for crystal_1, and the checks below
		// confirm that no currency moved and no congrat window opened.
		Play("press IAPWindow/BuyGold1", "press IAPPanel/BuyCrystal1", "wait 1");
		Assert.True(Logged("OnPurchaseFailed: FAIL. Product: 'crystal_1'"));
		Assert.Equal(money, Game.money.Value);
		// Crystals start at zero after StartGame, which the paid test also relies on.
		Assert.Equal(0d, Game.moneyCrystal.Value);
		Assert.False(UI.IAPCongratWindow.gameObject.activeSelf);
		// Closing the shop must bring back both the top panel and popups.
		Play("press CloseWindow");
		Assert.True(UI.topPanel.activeSelf && MITUI.popupsAllowed);
	}

	[Fact]
	public void TestPaidPurchasePaysThePackAndReportsIt()
	{
		StartGame();
		// Cleared after StartGame so that calls made during startup cannot match the purchase
		// assertions below.
		Amplitude.Calls.Clear();
		FB.Calls.Clear();
		double money = Game.money.Value;
		// TestPay completes a purchase of the given product id without the shop window; gold must
		// rise by exactly the first gold pack's count.
		UnityPurchasing.TestPay("sku_money_gold_1");
		Assert.Equal(money + IAPController.GetGoldBuyCount(0).Value, Game.money.Value);
		Assert.True(UI.IAPCongratWindow.gameObject.activeSelf);
		Assert.Equal(IAPController.GetGoldBuyCount(0).ToRoundedString(), UI.IAPCongratWindow.textValue.text);
		Assert.Contains("logEvent(IAP bought, {\"value\":\"sku_money_gold_1\"})", Amplitude.Calls);
		// The reported price of 0.99 USD matches the $0.99 label that the shop test reads for the
		// same pack.
		Assert.Contains("LogPurchase(0.99, USD, {\"item_id\":\"sku_money_gold_1\"})", FB.Calls);
		// The congrat window is closed before the second purchase, so its text check below reads
		// the crystal pack's value and not the gold one.
		Play("press IAPCongratulationsWindow/Close", "wait 0.5");
		Assert.False(UI.IAPCongratWindow.gameObject.activeSelf);
		UnityPurchasing.TestPay("sku_money_crystal_1"); // pays the count it shows
		Assert.Equal(IAPController.GetCrystalBuyCount(0).Value, Game.moneyCrystal.Value);
		Assert.Equal(IAPController.GetCrystalBuyCount(0).ToRoundedString(), UI.IAPCongratWindow.textValue.text);
	}

	[Fact]
	public void MoneyMobAdPaysItsReward()
	{
		// The ad delay list is cut to a single 0.05 entry before the first frame; the loop then
		// holds in one-second steps, at most 60, until the money-ad button shows.
		StartGame(beforeFirstFrame: () => Game.advTimeDelayList = new[] { 0.05f });
		for (int i = 0; i < 60 && !UI.buttonMoneyAd.gameObject.activeSelf; i++)
			Play("hold 1");
		// The offer is drawn at random; a gold one is taken for the exact sum.
		while (MITGameController.CurrentStage.GetMoneyMobReward().sphere || !MITGameController.CurrentStage.GetMoneyMobReward().ad)
			MITGameController.CurrentStage.GetMoneyMobReward(true);
		Play("wait 3", "press ShowMoneyAdWindow");
		// Taken from the open window before watching, so the expected sum uses the reward that the
		// window actually offers.
		MoneyMobReward reward = UI.windowMoneyAd.reward;
		double money = Game.money.Value;
		Play("press ShowAd", "wait 0.5");
		Assert.Equal(money + reward.value.Value, Game.money.Value);
		Assert.False(UI.windowMoneyAd.gameObject.activeSelf);
		// A time scale other than 1 after the window closes would leave the game running at the
		// wrong speed.
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void AnalyticsAttributionAndPushReachTheirStandIns()
	{
		// Cleared before StartGame, unlike in the other tests, because every call checked here is
		// made during startup.
		Amplitude.Calls.Clear();
		Tune.Calls.Clear();
		OneSignal.Calls.Clear();
		FB.Calls.Clear();
		StartGame();
		Assert.Contains("setUserProperty(Balance version, \"1\")", Amplitude.Calls);
		Assert.Contains("MeasureSession()", Tune.Calls);
		Assert.Contains("ActivateApp()", FB.Calls);
		Assert.Contains("EndInit()", OneSignal.Calls);
		Assert.Single(SystemNotificationsManager.oneSignalUserId);
	}

	[Fact]
	public void FocusLossSchedulesRemindersUnlessOffAndReturnCancelsThem()
	{
		StartGame();
		AndroidJavaClass.Calls.Clear();
		// Losing focus must first cancel all pending notifications, which is the first recorded
		// call, and then schedule a reminder with id 1 that carries the localized weapon title.
		Play("focus off");
		Assert.EndsWith("CancelAllNotifications()", AndroidJavaClass.Calls[0]);
		Assert.Contains(AndroidJavaClass.Calls, c => c.Contains(".SetNotification(1, ") && c.Contains(LocaleManager.GetString("SYSTEM_NOTIFICATION_WEAPON_TITLE")));
		Play("focus on");
		// Regaining focus must end with another cancel, so the last recorded call is a cancel.
		Assert.EndsWith("CancelAllNotifications()", AndroidJavaClass.Calls.Last());

		// With the notifications setting stored as 0, a focus loss must schedule nothing at all.
		PlayerPrefs.SetInt(PlayerPrefsParams.NOTIFICATIONS_ENABLED, 0);
		AndroidJavaClass.Calls.Clear();
		Play("focus off");
		Assert.DoesNotContain(AndroidJavaClass.Calls, c => c.Contains("SetNotification"));
	}

	[Fact]
	public void CloudSaveThenLoadRestoresChangedValue()
	{
		StartGame();
		// Distinct values are set before saving (500 gold, a tutorial string and a boss flag), so
		// each one can be checked after the load.
		Game.ChangeMoney(new MITNumberValue(500), MITGameController.Currency.Gold);
		PlayerPrefs.SetString(PlayerPrefsParams.TUTORIAL_COMPLETED, "0;1;2;3");
		PlayerPrefs.SetInt(PlayerPrefsParams.BOSS_IS_WAITING, 1);
		// Everything pressed after SaveGame, and the stage change below, alters state that the
		// later LoadGame is expected to replace.
		Play("press ShowOptions", "press SaveGame", "wait 1", "press CloseWindow", "press ShowHideUpgradePanel", "press MainGun/button");
		Game.ChangeStage(5, true, true);
		// The 3-second wait lets the stage change settle before the load starts.
		Play("wait 3", "press ShowOptions", "press LoadGame", "wait 1");
		Assert.Equal(500d, Game.money.Value);
		Assert.Equal("500", UI.moneyTopGoldIndicator.text);
		// Loaded during a boss: the saved stage runs, with its progress bar, and the saved weapon level.
		Assert.Equal(1, MITPlayer.instance.weapons.Single(w => w.stringID == "WEAPON_MAIN_GUN").unitLevel);
		Assert.False(MITGameController.CurrentStage.isBoss);
		Assert.True(UI.commonProgressIndicator.gameObject.activeInHierarchy);
		Assert.Equal("0;1;2;3", PlayerPrefs.GetString(PlayerPrefsParams.TUTORIAL_COMPLETED));
		Assert.Equal(1, PlayerPrefs.GetInt(PlayerPrefsParams.BOSS_IS_WAITING));
		// Settings never changed come back as the game's defaults: reminders stay on.
		AndroidJavaClass.Calls.Clear();
		Play("focus off");
		Assert.Contains(AndroidJavaClass.Calls, c => c.Contains(".SetNotification("));
	}

	[Fact]
	public void FailedCloudSaveOrLoadShowsItsErrorAndLeavesLaterSavesWorking()
	{
		StartGame();
		// While an empty file sits at this path, both the save and the load below fail, as the
		// error headers show; deleting it afterwards checks that a later save succeeds without a
		// restart.
		string blocker = Path.Combine(Application.persistentDataPath, "SavedGames");
		File.WriteAllText(blocker, "");
		Play("press ShowOptions", "press SaveGame", "wait 1");
		Assert.Equal(LocaleManager.GetString("OPTIONS_SAVER_SAVE_ERROR_HEADER"), Text("CommonNotify/txtHeader"));
		Play("press LoadGame", "wait 1");
		Assert.Equal(LocaleManager.GetString("OPTIONS_SAVER_LOAD_ERROR_HEADER"), Text("CommonNotify/txtHeader"));
		File.Delete(blocker);
		Play("press SaveGame", "wait 1");
		Assert.True(Logged("writeCallback: success"));
	}
}
