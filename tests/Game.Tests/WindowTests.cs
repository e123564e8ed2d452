/*
 * Tests the game's windows, tutorial, cheats and sound as a player would meet them. Each test
 * starts a game with StartGame from the GameTest base, then drives the UI through Play with short
 * commands such as "press", "wait", "hold", "tap", "slide" and "key". It checks the results on
 * singletons and on objects found under the scene's Canvas. Restart and ResetSavedState are used
 * to check what survives a new session, so any instance read before them is read again after.
 */
using System.Linq;
using CyroNor.Utils;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 18-26: the windows a player opens from the scene, the tutorial, the cheats and the sound.</summary>
public class WindowTests : GameTest
{
	/// <summary>
	/// Returns the first active loaded object of the type, or null when there is none; the map test
	/// relies on that null to show the window is gone.
	/// </summary>
	static T Find<T>() where T : Object { return Object.FindObjectOfType<T>(); }

	/// <summary>
	/// Finds the Canvas by name, then walks the slash-separated path below it; a wrong path gives a
	/// null Transform and so a NullReferenceException rather than a failed assertion.
	/// </summary>
	static string Text(string path) { return GameObject.Find("Canvas").transform.Find(path).GetComponent<Text>().text; }

	/// <summary>
	/// Transform.Find also reaches inactive children, so this can return a closed window and let a
	/// test assert that activeSelf is false.
	/// </summary>
	static GameObject Window(string name) { return GameObject.Find("Canvas").transform.Find(name).gameObject; }

	/// <summary>
	/// OnVersionClick is pressed twice here; the cheat test shows that the same sequence with a
	/// single press leaves no CheatButton in the scene.
	/// </summary>
	void Cheats() { Play("press ShowOptions", "press OnVersionClick", "press OnVersionClick", "press OnStatsClick", "press OnTxtTapsCountClick", "press StatsWindow/CloseWindow"); }

	[Fact]
	public void OptionsTogglesReachTheGameAndAreSaved()
	{
		StartGame();
		// The short wait lets the options window finish opening before the top panel is checked as
		// hidden.
		Play("press ShowOptions", "wait 0.2");
		Assert.False(MITUI.instance.topPanel.activeSelf);
		// Each control is pressed once from its starting state, and the assertions below show the
		// state each press should reach.
		Play("press btnMusic", "press btnSound", "press btnScreenSleep", "press btnNotifications", "press btnTutorial", "press OpenSiteCyroNor");
		Assert.False(MITSoundDispatcher.musicEnabled || MITSoundDispatcher.soundEnabled);
		Assert.DoesNotContain("music", Player.ScreenText());
		Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
		Assert.Equal(0, PlayerPrefs.GetInt("com.cyronor.tapodyssey.NotificationsEnabled"));
		Assert.True(MITTutorial.instance.tutorIsActive);
		Assert.True(Logged("OpenURL http://developer.example/"));
		// Escape closes the options window and brings the top panel back.
		Play("key escape");
		Assert.False(Window("OptionsWindow").activeSelf);
		Assert.True(MITUI.instance.topPanel.activeSelf);

		// After a restart the toggles must show the saved choices, not the defaults.
		Restart();
		Play("press ShowOptions");
		var options = Find<OptionsWindow>();
		Assert.False(options.btnMusic.isOn || options.btnSound.isOn || options.btnNotifications.isOn);
		Assert.True(options.btnScreenSleep.isOn);
		Assert.Equal(1, PlayerPrefs.GetInt("com.cyronor.tapodyssey.TutorialActive"));
	}

	[Fact]
	public void LanguageSwitchRerendersTextsAndSurvivesRestart()
	{
		StartGame();
		Play("press ShowOptions", "press ShowLanguage", "press SetLocale_ru");
		Assert.Equal("Настройки", Text("OptionsWindow/Title"));
		// The button of the locale already in use is not interactable.
		Assert.False(Window("LanguageWindow/SetLocale_ru").GetComponent<Button>().interactable);
		Play("press LanguageWindow/CloseWindow", "press OptionsWindow/CloseWindow");
		Assert.Equal("Карта", Text("TopPanel/ShowMap/Text"));
		// The chosen locale is saved, so the Russian text is back after a restart with no new
		// press.
		Restart();
		Assert.Equal("ru", LocaleManager.GetString("STRINGS_LOADED_LOCALE"));
		Assert.Equal("Карта", Text("TopPanel/ShowMap/Text"));
	}

	[Fact]
	public void StatsWindowShowsTapsUpgradesAndLevels()
	{
		StartGame();
		// Moving to stage 4 is expected to show 3 passed levels in the stats window.
		Game.ChangeStage(4, true, true);
		Play("tap2", "tap2");
		Assert.Equal(2, AchievementsController.GetAchievement(AchievementTaskType.Tap).value);
		Play("press ShowOptions", "press OnStatsClick");
		Assert.Equal("2", Text("StatsWindow/OnTxtTapsCountClick/txtTapsCount"));
		Assert.Equal("1", Text("StatsWindow/txtUpgradesCount"));
		Assert.Equal("3", Text("StatsWindow/txtPassedLevels"));
		// Total play time is shown as hours, minutes and seconds, two digits each.
		Assert.Matches(@"^\d\d:\d\d:\d\d$", Text("StatsWindow/txtTotalPlayTime"));
		Play("press StatsWindow/CloseWindow");
		Assert.False(Window("StatsWindow").activeSelf);
		Assert.True(Window("OptionsWindow").activeSelf);
	}

	[Fact]
	public void AchievementShowsItsBadgePaysAndIsMarkedNewUntilViewed()
	{
		StartGame();
		var spheres = Game.moneySphere;
		// Moving to location 2 unlocks badge 6, which pays 2 spheres; 1.5 seconds of engine time
		// lets the notification appear.
		Game.SetLocation(2);
		Engine.Run(1.5f);
		Assert.True(Game.moneySphere > spheres);
		Assert.Equal("Reward: 2 spheres", Text("AchievementNotification/textAchievementName"));
		Assert.Equal(6, Find<AchievementNotification>().badgeContainer.GetComponentInChildren<AchievementBadge>().badge_id);
		var unlocks = PanelToggleNotify.instance.Unlocks;
		Assert.True(unlocks.AttentionObjectOff.activeSelf);
		// Three more seconds let the notification close by itself.
		Engine.Run(3f);
		Assert.False(Window("AchievementNotification").activeSelf);

		Play("press UnlocksTabButton", "press ShowAchievements", "wait 0.1");
		Assert.True(Window("AchievementsWindow/Badges/Badge_1_1").GetComponent<AchievementSkin>().items[0].Applied); // unreached: its level 0 skin
		Play("press Badge_6_1");
		Assert.Equal("Explorer\nReward: 2 spheres", Text("AchievementsWindow/name"));
		// Viewing the badge clears both attention markers on the unlocks tab.
		Assert.False(unlocks.AttentionObjectOn.activeSelf || unlocks.AttentionObjectOff.activeSelf);
		Play("press AchievementsWindow/CloseWindow");
		Assert.False(Window("AchievementsWindow").activeSelf);
		Assert.True(MITGameController.instance.upgradePanelIsActive);
	}

	[Fact]
	public void TutorialFirstHintIsDismissedByTapAndTheTutorialResumesAfterRestart()
	{
		StartGame(tutorial: true);
		var tutorial = MITTutorial.instance;
		Assert.Equal("Tap or hold anywhere to fire your blaster.", tutorial.tapHintPanel.hintText.text);
		Assert.True(tutorial.tapHintPanel.gameObject.activeSelf);
		// As in every TapToGoOn press in these tests, 2.2 seconds pass before the button is
		// pressed.
		Play("wait 2.2", "press TapToGoOn", "wait 0.5");
		Assert.True(tutorial.steps[0].completed);
		Assert.False(tutorial.tapHintPanel.gameObject.activeSelf);

		Restart();
		tutorial = MITTutorial.instance;
		Assert.True(tutorial.steps[0].completed && tutorial.tutorIsActive);
		Assert.False(tutorial.tapHintPanel.gameObject.activeSelf);
		// Stage 5 brings the boss hint, which is still shown because the tutorial is still active
		// after the restart.
		Game.ChangeStage(5, true, true);
		Play("wait 0.5");
		Assert.Equal("A boss is coming! Destroy it before the time runs out.", tutorial.hintPanel.hintText.text);
		Assert.True(tutorial.hintPanel.gameObject.activeSelf);
		Play("wait 2.2", "press TapToGoOn");
		// Dismissing the boss hint brings the time scale back to normal.
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void SkippingTheTutorialDuringAHintPlaysOnAtFullSpeed()
	{
		StartGame(tutorial: true);
		Play("wait 2.2", "press TapToGoOn");
		Game.ChangeStage(5, true, true);
		Play("wait 0.5", "press SkipTutorial");
		Assert.False(MITTutorial.instance.tutorIsActive || MITTutorial.instance.hintPanel.gameObject.activeSelf);
		Assert.Equal(1f, Time.timeScale); // the boss hint's slow motion ends with it
		Assert.False(MITTutorial.instance.moveLock);
	}

	[Fact]
	public void TutorialUpgradeHintsFollowThePanelKillsCountAfterThemAndARestartResumes()
	{
		// Ten kills in ten seconds come within the first waves; earned before, their reward does
		// not pay for the auto cannon, whose hint would come up at once after the restart.
		PlayerPrefs.SetFloat("com.cyronor.tapodyssey.AchievementValue_ACHIEVEMENT_KILL_MOBS_10_SEC", 10f);
		StartGame(tutorial: true);
		var tutorial = MITTutorial.instance;
		Play("wait 2", "tap");
		// Holds fire one second at a time, at most 60 times, until the tutorial reaches step 2, so
		// a stuck tutorial fails the test instead of hanging.
		for (int i = 0; i < 60 && tutorial.curStep != tutorial.steps[2]; i++) Play("hold 1");
		// Opening the upgrade panel and waiting 6 seconds should move the tutorial to step 3 and
		// show its tap hint.
		Play("press ShowHideUpgradePanel", "wait 6");
		Assert.Same(tutorial.steps[3], tutorial.curStep);
		Assert.True(tutorial.tapHintPanel.gameObject.activeSelf);
		Play("press MainGun/button", "wait 1", "press ShowHideUpgradePanel", "wait 1");
		Assert.True(tutorial.steps[3].completed && !tutorial.messegeIsActive);
		// Gold is kept as text so it can be compared after the restart with the same formatting.
		string gold = Game.money.ToString();
		int stage = MITGameController.CurrentStage.num;

		Restart();
		tutorial = MITTutorial.instance;
		Assert.Equal(gold, Game.money.ToString());
		Assert.Equal(stage, MITGameController.CurrentStage.num);
		// After the restart step 4 is waiting but not yet done.
		Assert.True(tutorial.waitingSteps.Contains(tutorial.steps[4]) && !tutorial.steps[4].completed);
		int score = Game.score;
		// Ten seconds of fire raise the score; the next restart shows that step 4 is then saved as
		// completed.
		Play("press ShowHideUpgradePanel", "hold 10");
		Assert.True(Game.score > score);
		Restart();
		Assert.True(MITTutorial.instance.steps[4].completed);
	}

	[Fact]
	public void TutorialStartsOverAfterAResetWithNoHintLeftFromTheOldGame()
	{
		StartGame(tutorial: true);
		var tutorial = MITTutorial.instance;
		Play("wait 2", "tap");
		for (int i = 0; i < 60 && !tutorial.waitingSteps.Contains(tutorial.steps[2]); i++) Play("hold 1");
		// The reset makes a new tutorial instance, so the reference is read again.
		ResetSavedState();
		tutorial = MITTutorial.instance;
		Play("wait 2.2", "press TapToGoOn", "hold 5");
		Assert.False(tutorial.tapHintPanel.gameObject.activeSelf); // the old game's upgrade hint, waiting for gold, stays gone
		Restart();
		Assert.True(MITTutorial.instance.tutorIsActive && MITTutorial.instance.steps[0].completed);
	}

	[Fact]
	public void MapShowsTheAircraftAtTheCurrentLevelAndPausesTheGame()
	{
		StartGame();
		Game.ChangeStage(12, true, true);
		Play("press ShowMap", "wait 0.1");
		var map = Find<MapWindow>();
		// The aircraft's height must match the level-12 position to three decimal places.
		Assert.Equal(map.CalculateYForLevel(12), map.aircraft.position.y, 3);
		Assert.True(map.aircraft.gameObject.activeSelf);
		// A time scale near zero means the map has paused the game.
		Assert.True(Time.timeScale < 0.001f);
		Assert.False(MITUI.instance.topPanel.activeSelf);
		Play("press CloseWindow");
		Assert.Null(Find<MapWindow>());
		Assert.Equal(1f, Time.timeScale);
		Assert.True(MITUI.instance.topPanel.activeSelf);
	}

	[Fact]
	public void CheatSequenceShowsTheCheatsAndTheirActionsWork()
	{
		StartGame();
		// With only one version press the cheats stay hidden.
		Play("press ShowOptions", "press OnVersionClick", "press OnStatsClick", "press OnTxtTapsCountClick", "press StatsWindow/CloseWindow");
		Assert.Null(Find<CheatButton>());
		Play("press OptionsWindow/CloseWindow");
		Cheats();
		Play("press ToggleCheats", "press CheatAddMoneyGold", "press CheatAddMoneyCrystal", "press GoToNextLevel");
		// One gold cheat press is expected to leave exactly 100 gold, and one next-level press to
		// reach stage 2.
		Assert.Equal(100, Game.money.Value);
		Assert.True(Game.moneyCrystal.Value > 0);
		Assert.Equal(2, MITGameController.CurrentStage.num);
		// Pressing ShowCheatsPanel here hides the cheat panel.
		Play("press ShowCheatsPanel");
		Assert.False(MITUI.instance.cheatPanel.activeSelf);
	}

	[Fact]
	public void ConverterTurnsCrystalsIntoSpheresAndSpheresIntoGold()
	{
		StartGame();
		// Ten crystals give the slider something to convert.
		Game.ChangeMoney(new MITNumberValue(10), MITGameController.Currency.Crystal);
		Play("press ShowMoneyConverter");
		var converter = Find<MoneyConverter>();
		var crystals = Game.moneyCrystal;
		Play("slide sliderCrystalToSphere 4");
		// The preview text must match the rounded amount that 4 crystals yield.
		Assert.Equal(MITNumberValue.ToRoundedString(MoneyConverter.SpheresFromCrystals(4)), converter.textCrystalToSphereSpheres.text);
		Play("press buttonCrystalToSphere");
		Assert.True(Game.moneyCrystal < crystals && Game.moneySphere.Value == MoneyConverter.SpheresFromCrystals(4)); // pays the preview
		var spheres = Game.moneySphere;
		Play("slide sliderSphereToGold 1", "press buttonSphereToGold");
		// The gold check is at least, not equal, because gold already held counts too.
		Assert.True(Game.moneySphere < spheres && Game.money.Value >= MoneyConverter.GoldFromSpheres(1));
		Play("press MoneyConverter/CloseWindow");
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void KillsSoundTheCoinAgainAfterItsCooldownAndMusicStaysOffAfterAnAd()
	{
		StartGame();
		Play("press ShowOptions", "press btnMusic", "press OptionsWindow/CloseWindow");
		int coins = 0;
		bool sounding = false;
		// Holds fire for 100 steps of 0.2 seconds and counts only the moments the coin clip starts
		// playing, so one long sound counts once; more than one start shows the coin sounds again
		// after its cooldown.
		for (int i = 0; i < 100; i++)
		{
			Play("hold 0.2");
			bool now = MITSoundDispatcher.instance.commonSources.Any(s => s.isPlaying && s.clip.name == "coin");
			if (now && !sounding) coins++;
			sounding = now;
		}
		Assert.True(coins > 1);

		// A new location comes with an interstitial, which silences and then restores the sound.
		Game.ChangeStage(6, true, true);
		Play("wait 0.2");
		// Once the interstitial has passed, sound is on again while music stays off as set in the
		// options.
		Assert.True(MITSoundDispatcher.soundEnabled);
		Assert.DoesNotContain("music", Player.ScreenText());
	}
}
