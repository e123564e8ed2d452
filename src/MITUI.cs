/*
 * Drives the game's main screen canvas and forwards player actions on it to MITGameController and
 * MITPlayer. Awake publishes the single instance and the canvas, and Start wires up the booster
 * tabs and subscribes to EasyTouch swipes and controller events. The controller then calls back
 * here to refresh currency labels, upgrade buttons and panel animations. UI buttons call the
 * public methods to switch booster tabs, buy body levels and enhancements, fire weapons, enter or
 * leave warp, show ads and start a prestige restart. A static lock counter, shared by every window
 * shown through this class, decides whether popups and notifications may appear.
 */
using UnityEngine;
using UnityEngine.UI;
using HedgehogTeam.EasyTouch;
using System;
using System.Collections.Generic;

public class MITUI : MonoBehaviour
{
	/// <summary>
	/// Set in Awake. Every static accessor below reads through it, so none of them may be used
	/// before this component has woken.
	/// </summary>
	public static MITUI instance;
	public delegate void WidjetEvent(MITUIWidjet widjet, MITWidjetType widjetType, MITWidjetState state);
	/// <summary>
	/// Starts with an empty handler, so Event can raise it even when nothing has subscribed,
	/// without a null check.
	/// </summary>
	public static event WidjetEvent MITUIEvent = delegate {};

	public Text scoreIndicator;
	public Text moneyTopGoldIndicator;
	public Text moneyTopSphereIndicator;
	public Text moneyTopCrystalIndicator;

	public Text moneyIndicator;
	public Animator moneyIconAnimator;

	public Text moneySphereIndicator;
	public Animator moneySphereIconAnimator;

	public Text moneyCrystalIndicator;
	public Animator moneyCrystalIconAnimator;

	public Text damageIndicator;
	public MITUIBossButton bossButton;
	/// <summary>
	/// Matched by index with boosterButtons and boosterScrollRects. Start expects at least three
	/// tabs, in the order weapon, aircraft, unlock.
	/// </summary>
	public List<Transform> boosterTabs = new List<Transform>();
	/// <summary>
	/// DoChangeBoosterTab indexes this list with each tab index, so it needs at least as many
	/// entries as boosterTabs.
	/// </summary>
	public List<Toggle> boosterButtons = new List<Toggle>();
	[System.NonSerialized]
	public List<ScrollRect> boosterScrollRects = new List<ScrollRect>();

	public LevelProgressIndicator commonProgressIndicator;
	public LevelProgressIndicator warpProgressIndicator;

	public Animator updateAvailableAnimator;
	public Animator updateAvailableOnceAnimator;

	public Animator upgradePanelAnimator;
	/// <summary>
	/// Makes the one-time shop notification play once between upgrades. OnPlayUpgradeAvailableAnim
	/// sets it, and OnUpgrade clears it.
	/// </summary>
	bool mUpdateAvailableOnceShown;

	public GameObject topPanel;
	[System.NonSerialized]
	public Canvas mainCanvas;
	[System.NonSerialized]
	public RectTransform mainCanvasRect;
	Transform aircraftBoostersGrid;
	Transform weaponBoostersGrid;
	Transform unlockBoostersGrid;

	public GameObject bossArrivingIndicator;

	public GameObject idleRewardWindow;
	public Text idleRewardWindowKills;
	public Text idleRewardWindowMoney;
	public Text idleRewardWindowDays;
	public Text idleRewardWindowTime;

	public WeaponUseButtonRelation[] weaponsButtons;

	public GameObject buttonLeaveWarp;

	public TimerButton buttonMoneyAd;
	public MoneyMobWindow windowMoneyAd;

	public Text labelBodyPrice;
	public Text labelBodyLevel;
	public Text labelNextBodyLevel;
	
	public Text labelEnhanecementLevel;
	public Text labelEnhanecementNextLevel;
	public LocalizableText labelEnhanecementNote;
	public Text labelEnhanecementPriceSphere;
	public Text labelEnhanecementPriceCrystal;
	public GameObject iconEnhanecementPriceSphere;
	public GameObject iconEnhanecementPriceCrystal;
	
	public AchievementNotification achievementNotification;
	public EnhancementNotification enhancementNotification;

	public WeaponInfoWindow weaponInfoWindow;

	public GameObject levelUpNotification;
	public LocalizableText levelUpNotificationText;
	public Animator levelUpAnim;
	public GameObject bossBattleFailedNotification;

	public IAPCongratulationsWindow IAPCongratWindow;

	public SkinnedButton buttonBodyLevel;
	public SkinnedButton buttonEnhanecement;
	public SkinnedButton buttonBodySkin;

	public WarpButton buttonWarp;
	public PrestigeButton buttonPrestige;

	public string SceneName;

	/// <summary>
	/// Read by the progressIndicator getter. The setter re-runs that getter so the change shows at
	/// once.
	/// </summary>
	bool mProgressIndicatorVisible = true;

	public InviteWindow inviteWindow;

	public Text totalGoldText;

	public LevelProgressIndicator progressIndicator
	{
		get
		{
			// When indicators are hidden or the stage is a boss, both indicators are turned off.
			// The getter still returns the one that matches the stage type, so callers always get
			// a non-null indicator.
			if ((!progressIndicatorVisible) || MITGameController.CurrentStage.isBoss)
			{
				commonProgressIndicator.gameObject.SetActive(false);
				warpProgressIndicator.gameObject.SetActive(false);

				return (MITGameController.CurrentStage.stageType == MITBattleStage.BattleStageType.Warp) ? warpProgressIndicator : commonProgressIndicator;
			}
			else if (MITGameController.CurrentStage.stageType == MITBattleStage.BattleStageType.Warp)
			{
				commonProgressIndicator.gameObject.SetActive(false);
				warpProgressIndicator.gameObject.SetActive(true);

				return warpProgressIndicator;
			}
			else
			{
				commonProgressIndicator.gameObject.SetActive(true);
				warpProgressIndicator.gameObject.SetActive(false);

				return commonProgressIndicator;
			}
		}
	}

	public bool progressIndicatorVisible
	{
		get { return mProgressIndicatorVisible; }
		set
		{
			mProgressIndicatorVisible = value;
			// Reading the property runs its getter, which switches the two indicators on or off
			// for the new visibility. The value read is not used.
			if (progressIndicator);
		}
	}

	/// <summary>
	/// Counts the LockPopups calls not yet matched by UnlockPopups. Popups are allowed only while
	/// it is zero.
	/// </summary>
	static int mPopupsLocksCount = 0;
	public static bool popupsAllowed
	{
		get { return mPopupsLocksCount == 0; }
	}

	public static Canvas MainCanvas
	{
		get { return instance.mainCanvas; }
	}

	public static RectTransform MainCanvasRect
	{
		get { return instance.mainCanvasRect; }
	}

	public static Transform AircraftBoostersGrid { get { return instance.aircraftBoostersGrid; } }
	public static Transform WeaponBoostersGrid { get { return instance.weaponBoostersGrid; } }
	public static Transform UnlockBoostersGrid { get { return instance.unlockBoostersGrid; } }

	/// <summary>
	/// Runs before Start, so the scroll rects and MainCanvas are ready for any other script's
	/// Start.
	/// </summary>
	void Awake () 
	{
		instance = this;
		mainCanvas = GetComponent<Canvas>();
		mainCanvasRect = mainCanvas.GetComponent<RectTransform>();

		for (int i = 0; i < boosterTabs.Count; ++i)
		{
			// The scroll rects are added in tab order, so boosterScrollRects[i] belongs to
			// boosterTabs[i].
			boosterScrollRects.Add(boosterTabs[i].GetComponent<ScrollRect>());
		}
	}

	void Start()
	{
		// Each tab's content is looked up by the child name "Grid". The order here fixes tab 0 as
		// weapons, 1 as aircraft and 2 as unlocks.
		weaponBoostersGrid = boosterTabs[0].Find("Grid");
		aircraftBoostersGrid = boosterTabs[1].Find("Grid");
		unlockBoostersGrid = boosterTabs[2].Find("Grid");
		// Removed in OnDestroy, as are the MITGameController events below.
		EasyTouch.On_SwipeEnd += OnSwipeEnd;

		if (buttonLeaveWarp != null)
		{
			buttonLeaveWarp.SetActive(false);
		}

		if (buttonMoneyAd != null)
		{
			buttonMoneyAd.gameObject.SetActive(false);
		}

		// Sets the start state to match tab 0: the gold counter shows and the sphere and crystal
		// counters are hidden, as DoChangeBoosterTab would set them for index 0.
		if (moneyIndicator != null)
		{
			moneyIndicator.gameObject.SetActive(true);
		}
		if (moneyIconAnimator != null)
		{
			moneyIconAnimator.gameObject.SetActive(true);
		}
		if (moneySphereIndicator != null)
		{
			moneySphereIndicator.gameObject.SetActive(false);
		}
		if (moneySphereIconAnimator != null)
		{
			moneySphereIconAnimator.gameObject.SetActive(false);
		}
		if (moneyCrystalIndicator != null)
		{
			moneyCrystalIndicator.gameObject.SetActive(false);
		}
		if (moneyCrystalIconAnimator != null)
		{
			moneyCrystalIconAnimator.gameObject.SetActive(false);
		}

		if (achievementNotification != null)
		{
			achievementNotification.gameObject.SetActive(false);
		}

		if (levelUpNotification != null)
		{
			levelUpNotification.SetActive(false);
		}

		if (bossBattleFailedNotification != null)
		{
			bossBattleFailedNotification.SetActive(false);
		}
		MITGameController.PlayUpgradeAvailableAnimationEvent += OnPlayUpgradeAvailableAnim;
		MITGameController.PlayUpgradePanelAnimationEvent += OnPlayUpgradesPanelAnimation;
		MITGameController.ChangeStageEvent += OnChangeStage;
		MITGameController.MoneyChangeEvent += OnMoneyChange;
		MITGameController.UprgadeEvent += OnUpgrade;
	}

	void OnDestroy()
	{
		EasyTouch.On_SwipeEnd -= OnSwipeEnd;
		MITGameController.PlayUpgradeAvailableAnimationEvent -= OnPlayUpgradeAvailableAnim;
		MITGameController.PlayUpgradePanelAnimationEvent -= OnPlayUpgradesPanelAnimation;
		MITGameController.ChangeStageEvent -= OnChangeStage;
		MITGameController.MoneyChangeEvent -= OnMoneyChange;
		MITGameController.UprgadeEvent -= OnUpgrade;
	}

	public static void Event(MITUIWidjet widjet, MITWidjetType widjetType, MITWidjetState state)
	{
		MITUIEvent(widjet, widjetType, state);
	}

	void OnSwipeEnd(Gesture gesture)
	{
		// Swipes are ignored while the panel moves, and while it is locked and closed. A locked
		// panel that is already open can still be swiped shut.
		if ((MITGameController.instance.upgradePanelIsLocked && (!MITGameController.instance.upgradePanelIsActive)) || MITGameController.instance.upgradePanelIsMoving)
		{
			return;
		}
		// Only an upward swipe starting below a sixth of the screen height opens the panel. For
		// example, with a 1920-pixel screen it must start below 320, and the swipe must be longer
		// than 50.
		if (gesture.startPosition.y < Screen.height / 6)
		{
			if (gesture.swipeLength > 50 && gesture.swipe == EasyTouch.SwipeDirection.Up)
			{
				MITGameController.instance.ShowUpgradePanel(true);
			}
		}
		else if (gesture.startPosition.y > Screen.height * (MITGameController.instance.upgradePanelIsActive ? 0.7f : 0.4f))
		{
			if (gesture.swipeLength > 50 && gesture.swipe == EasyTouch.SwipeDirection.Down)
			{
				if (MITGameController.instance.upgradePanelIsActive)
				{
					MITTutorial.instance.HideHint(false);
				}
				MITGameController.instance.ShowUpgradePanel(false);
			}
		}
	}

	public void OnShowHideUpgradePanelButtonPressed()
	{
		// Same guard as OnSwipeEnd, so the button and the swipe obey the same lock rules.
		if ((MITGameController.instance.upgradePanelIsLocked && (!MITGameController.instance.upgradePanelIsActive)) || MITGameController.instance.upgradePanelIsMoving)
		{
			return;
		}

		MITGameController.instance.ShowUpgradePanel(!MITGameController.instance.upgradePanelIsActive);
	}

	[ContextMenu("BottomPanel - Hide")]
	public void HideAndDisableUpgradePanel()
	{
		upgradePanelAnimator.gameObject.SetActive(false);
	}

	[ContextMenu("BottomPanel - Restore")]
	public void RestoreUpgradePanel()
	{
		// Does the same steps as a normal show: it plays the shown state, moves the camera to its
		// panel-shown trigger and sets the controller flag, so later toggles start from the open
		// state.
		upgradePanelAnimator.gameObject.SetActive(true);
		upgradePanelAnimator.Play("PanelShown");
		MITGameController.MainCameraAnimator.ResetTrigger(MITGameController.MAIN_CAMERA_ANIM_TRIGGER_PANEL_HIDE);
		MITGameController.MainCameraAnimator.SetTrigger(MITGameController.MAIN_CAMERA_ANIM_TRIGGER_PANEL_SHOW);
		MITGameController.instance.upgradePanelIsActive = true;
	}

	[ContextMenu("TopPanel - Hide")]
	public void HideTopPanel()
	{
		topPanel.SetActive(false);
	}

	[ContextMenu("TopPanel - Show")]
	public void ShowTopPanel()
	{
		topPanel.SetActive(true);
	}

	[ContextMenu("Map - Show")]
	public void ShowMap()
	{
		MapWindow.Show();
	}

	public static void ChangeBoosterTab(int index)
	{
		instance.DoChangeBoosterTab(index);
	}

	public void DoChangeBoosterTab(int index)
	{
		// Only the selected tab and its toggle are turned on. Because the loop runs over
		// boosterTabs.Count, an index outside the range turns every tab off.
		for (int i = 0; i < boosterTabs.Count; ++i)
		{
			boosterTabs[i].gameObject.SetActive(i == index);
			boosterButtons[i].isOn = (i == index);
		}

		// Each tab shows one currency counter: tab 0 gold, tab 1 sphere, tab 2 crystal.
		if (moneyIndicator != null)
		{
			moneyIndicator.gameObject.SetActive(index == 0);
		}
		if (moneyIconAnimator != null)
		{
			moneyIconAnimator.gameObject.SetActive(index == 0);
		}
		if (moneySphereIndicator != null)
		{
			moneySphereIndicator.gameObject.SetActive(index == 1);
		}
		if (moneySphereIconAnimator != null)
		{
			moneySphereIconAnimator.gameObject.SetActive(index == 1);
		}
		if (moneyCrystalIndicator != null)
		{
			moneyCrystalIndicator.gameObject.SetActive(index == 2);
		}
		if (moneyCrystalIconAnimator != null)
		{
			moneyCrystalIconAnimator.gameObject.SetActive(index == 2);
		}
		// Tab 1 holds the body-level and enhancement buttons, so their skins are refreshed when it
		// opens. Warp and prestige are refreshed for any tab except 0.
		if (index == 1)
		{
			UpdateButtonBodyLevelSkin();
			UpdateButtonEnhanecementSkin();
		}

		if (index > 0)
		{
			UpdateWarpButton();
			UpdatePrestigeButton();
		}
	}

	public void UpdateWarpButton()
	{
		// Does nothing while the warp button is missing or inactive, so the button shows stale
		// state until this is called again after it becomes active.
		if ((buttonWarp == null) || (!buttonWarp.isActiveAndEnabled))
		{
			return;
		}

		if (MITGameController.instance.WarpAllowed)
		{
			float time_left = MITGameController.instance.GetWarpChargeTimeLeft();

			// A positive charge time means charging, and the remaining seconds are passed to the
			// button. Zero or less means ready, and the warp notification badge is raised.
			if (time_left > 0)
			{
				buttonWarp.ButtonState = WarpButton.WarpButtonState.Charging;
				buttonWarp.timeleft = time_left;
			}
			else
			{
				buttonWarp.ButtonState = WarpButton.WarpButtonState.Ready;
				MITGameController.PanelToggleNotifyObject.ActivateWarpNewNotify();
			}
		}
		else
		{
			buttonWarp.ButtonState = WarpButton.WarpButtonState.Unavailable;
		}
	}

	public void UpdatePrestigeButton()
	{
		if (buttonPrestige == null)
		{
			return;
		}

		// The first branch runs only once per first scene load. Setting PrestigeAlreadyAllowed
		// sends later calls to the second branch, so the notification badge fires once while the
		// button stays Ready.
		if (MITGameController.instance.PrestigeResetAllowed && !MITGameController.instance.PrestigeAlreadyAllowed && MITGameController.SceneLoadedFirstTime)
		{
			buttonPrestige.ButtonState = PrestigeButton.PrestigeButtonState.Ready;
			MITGameController.PanelToggleNotifyObject.ActivatePrestigeNotify();
			MITGameController.instance.PrestigeAlreadyAllowed = true;
			buttonPrestige.UpdateDpsValue();
		}
		else if (MITGameController.instance.PrestigeResetAllowed && (MITGameController.instance.PrestigeAlreadyAllowed || !MITGameController.SceneLoadedFirstTime))
		{
			buttonPrestige.ButtonState = PrestigeButton.PrestigeButtonState.Ready;
			buttonPrestige.UpdateDpsValue();
		}
		else
		{
			buttonPrestige.ButtonState = PrestigeButton.PrestigeButtonState.Unavailable;
		}
	}

	public static Vector2 WorldToCanvasPosition(Vector3 position)
	{
		// Viewport coordinates run 0 to 1. They are scaled to canvas size and then shifted by the
		// pivot. For example, on a 1080x1920 canvas with pivot 0.5, viewport (0.5, 0.5) gives (0,
		// 0) and viewport (0, 0) gives (-540, -960).
		Vector2 temp = MITGameController.mainCamera.WorldToViewportPoint(position);
		temp.x *= MainCanvasRect.sizeDelta.x;
		temp.y *= MainCanvasRect.sizeDelta.y;
		temp.x -= MainCanvasRect.sizeDelta.x * MainCanvasRect.pivot.x;
		temp.y -= MainCanvasRect.sizeDelta.y * MainCanvasRect.pivot.y;

		return temp;
	}

	public GameObject cheatPanel;

	public void ShowCheatsPanel()
	{
		cheatPanel.SetActive(!cheatPanel.activeSelf);
	}

	public void SetLocation(int index)
	{
		MITGameController.instance.SetLocation(index);
	}

	public void GoToLevel(int index)
	{
		MITGameController.instance.ChangeStage(index, true, true);
	}

	public void GoToNextLevel()
	{
		MITGameController.instance.ChangeStage(true);
	}

	public void CheatAddMoneyGold()
	{
		// Below 100 gold, 100 is passed to ChangeMoney. Otherwise twice the current balance is
		// passed. The sphere and crystal versions below do the same with a floor of 10.
		MITNumberValue minMoney = new MITNumberValue(100);
		if (MITGameController.instance.money < minMoney)
		{
			MITGameController.instance.ChangeMoney(minMoney, MITGameController.Currency.Gold);
		}
		else
		{
			MITGameController.instance.ChangeMoney(MITGameController.instance.money*2, MITGameController.Currency.Gold);
		}
	}

	public void CheatAddMoneySphere()
	{
		MITNumberValue minMoney = new MITNumberValue(10);
		if (MITGameController.instance.moneySphere < minMoney)
		{
			MITGameController.instance.ChangeMoney(minMoney, MITGameController.Currency.Sphere);
		}
		else
		{
			MITGameController.instance.ChangeMoney(MITGameController.instance.moneySphere*2, MITGameController.Currency.Sphere);
		}
	}

	public void CheatAddMoneyCrystal()
	{
		MITNumberValue minMoney = new MITNumberValue(10);
		if (MITGameController.instance.moneyCrystal < minMoney)
		{
			MITGameController.instance.ChangeMoney(minMoney, MITGameController.Currency.Crystal);
		}
		else
		{
			MITGameController.instance.ChangeMoney(MITGameController.instance.moneyCrystal*2, MITGameController.Currency.Crystal);
		}
	}

	public void CheatIdleReward(float passed_seconds)
	{
		MITGameController.instance.IdleReward(passed_seconds);
	}

	[ContextMenu("RechargeAllWeapons")]
	public void CheatRechargeAllWeapons()
	{
		// Refreshes the charge timer of every player weapon, so all weapons can fire again at
		// once.
		foreach (var weapon in MITPlayer.instance.weapons)
		{
			weapon.gun.ChargeTime.Refresh();
		}
	}

	void OnUpgrade(MITBoosterUnit booster)
	{
		mUpdateAvailableOnceShown = false;
	}

	void OnPlayUpgradeAvailableAnim(string anim)
	{
		if (updateAvailableAnimator != null)
		{
			updateAvailableAnimator.Play(anim);
		}
		// The main animator plays every animation name. The one-time animator reacts only to
		// "OpenShopNotification", and only if it has not played since the last upgrade.
		if ((updateAvailableOnceAnimator != null) && (!mUpdateAvailableOnceShown))
		{
			if (anim == "OpenShopNotification")
			{
				updateAvailableOnceAnimator.Play(anim);
				mUpdateAvailableOnceShown = true;
			}
		}
	}

	void OnPlayUpgradesPanelAnimation(string anim)
	{
		if (upgradePanelAnimator != null)
		{
			upgradePanelAnimator.Play(anim);
		}

		// Any animation name containing "Show" moves the camera to its panel-shown trigger, and
		// every other name moves it to the panel-hidden one. The opposite trigger is reset first
		// so that a trigger still pending cannot fire afterwards.
		if (anim.Contains("Show"))
		{
			MITGameController.MainCameraAnimator.ResetTrigger(MITGameController.MAIN_CAMERA_ANIM_TRIGGER_PANEL_HIDE);
			MITGameController.MainCameraAnimator.SetTrigger(MITGameController.MAIN_CAMERA_ANIM_TRIGGER_PANEL_SHOW);
		}
		else
		{
			MITGameController.MainCameraAnimator.ResetTrigger(MITGameController.MAIN_CAMERA_ANIM_TRIGGER_PANEL_SHOW);
			MITGameController.MainCameraAnimator.SetTrigger(MITGameController.MAIN_CAMERA_ANIM_TRIGGER_PANEL_HIDE);
		}
	}

	public void ResetSavedState()
	{
		// Clears local notifications, stored preferences and bought flags on shop skins before
		// restarting, so the restarted game starts from stored defaults.
		LocalNotificationFromPlugin.ClearNotifications();
		PlayerPrefsParams.ResetAll();
		foreach (var skin in MITGameController.instance.mShopSkins.Values)
		{
			skin.bought = false;
		}
		MITGameController.PanelToggleNotifyObject.ResetState();
		Restart.RestartGame(true);
	}

	public void SetMoney(MITNumberValue value, bool play_animation)
	{
		// The top bar and the tab counter always show the same rounded text.
		moneyTopGoldIndicator.text = moneyIndicator.text = value.ToRoundedString();
		if ((play_animation) && (moneyIconAnimator != null))
		{
			moneyIconAnimator.Play("CurrencyAdd");
		}
	}

	public void SetMoneySphere(MITNumberValue value, bool play_animation)
	{
		moneyTopSphereIndicator.text = moneySphereIndicator.text = value.ToRoundedString();
		if ((play_animation) && (moneySphereIconAnimator != null))
		{
			moneySphereIconAnimator.Play("CurrencyAdd");
		}
		// The top-bar sphere group is shown only when the balance is above zero. SetMoneyCrystal
		// does the same for crystals.
		moneyTopSphereIndicator.transform.parent.gameObject.SetActive(value > MITNumberValue.Zero);
	}

	public void SetMoneyCrystal(MITNumberValue value, bool play_animation)
	{
		moneyTopCrystalIndicator.text = moneyCrystalIndicator.text = value.ToRoundedString();
		if ((play_animation) && (moneyCrystalIconAnimator != null))
		{
			moneyCrystalIconAnimator.Play("CurrencyAdd");
		}
		moneyTopCrystalIndicator.transform.parent.gameObject.SetActive(value > MITNumberValue.Zero);
	}

	Enhancement FindNextEnhanecement()
	{
		// Looks up the entry for the current level plus one. Any exception from the lookup gives
		// null, which callers treat as no further enhancement, that is, the maximum level.
		int current_level = MITGameController.instance.mCurrentEnhancementLevel;
		int next_level = current_level + 1;
		Enhancement enhancement = null;
		try
		{
			enhancement = MITGameController.instance.mShopEnhancements[next_level];
		}
		catch(Exception)
		{
			enhancement = null;
		}

		return enhancement;
	}

	void OnMoneyChange()
	{
		UpdateButtonBodyLevelSkin();
		UpdateButtonEnhanecementSkin();
	}

	public void BuyNextEnhanecement()
	{
		var next_enhancement = FindNextEnhanecement();
		// Buying needs both prices to be covered. If either is short, or no next enhancement
		// exists, nothing changes.
		if ((next_enhancement != null) && MITGameController.HaveMoneySphere(next_enhancement.GetPriceSphere()) && MITGameController.HaveMoneyCrystal(next_enhancement.GetPriceCrystal()))
		{
			MITGameController.PanelToggleNotifyObject.DeactivateEngineNewNotify();

			foreach(var effect in next_enhancement.effects)
			{
				// Effects are added and saved before damage is recalculated, so
				// RecalculateWeaponsDamage sees the new effects.
				MITGameController.instance.mActiveEnhancementEffects.Add(effect);
			}
			MITGameController.instance.SaveActiveEnhancementEffects();

			next_enhancement.bought = true;
			// The stored level becomes the entry's id rather than the computed next level, so the
			// next FindNextEnhanecement call looks up id + 1.
			MITGameController.instance.mCurrentEnhancementLevel = next_enhancement.id;
			// The prices are negated because ChangeMoney takes a signed amount. BuyNextBodyLevel
			// passes -price the same way.
			MITGameController.instance.ChangeMoney(next_enhancement.GetPriceSphere() * (-1), MITGameController.Currency.Sphere);
			MITGameController.instance.ChangeMoney(next_enhancement.GetPriceCrystal() * (-1), MITGameController.Currency.Crystal);
			RecalculateWeaponsDamage();
			
			PlayerPrefs.SetInt("com.cyronor.tapodyssey.EnhancementLevel", MITGameController.instance.mCurrentEnhancementLevel);
			Statistics.TrackEvent("Enhancement bought", "level", MITGameController.instance.mCurrentEnhancementLevel);
			Statistics.SetUserProperty("Enhancement", MITGameController.instance.mCurrentEnhancementLevel);

			MITUI.instance.ShowEnhancementReached(next_enhancement);
		}
	}

	public void RecalculateWeaponsDamage()
	{
		// Two passes make sure every Secondary weapon is recalculated before any other weapon.
		// Keep this order when changing the method.
		foreach (var booster in MITPlayer.instance.weapons)
		{
			if (booster.type == MITUpgradeType.Secondary)
			{
				booster.RecalculateDamage();
			}
		}
		foreach (var booster in MITPlayer.instance.weapons)
		{
			if (booster.type != MITUpgradeType.Secondary)
			{
				booster.RecalculateDamage();
			}
		}
	}

	public void StartShoot(int weapon_id)
	{
		DoStartShoot(weapon_id);
	}

	bool DoStartShoot(int weapon_id)
	{
		return MITPlayer.instance.StartShoot(weapon_id);
	}

	public void UseSuperWeaponLaser()
	{
		DoStartShoot(26);
	}

	public void UseSuperWeaponWave()
	{
		DoStartShoot(27);
	}

	public void UseSuperWeaponMoneyMult()
	{
		// The controller effect is applied only if MITPlayer accepts the shot. A refused shot, for
		// example one still charging, changes nothing.
		if (DoStartShoot(28))
		{
			MITGameController.instance.UseSuperWeaponMoneyMult();
		}
	}

	public void UseSuperWeaponRechargeAccelerator()
	{
		if (DoStartShoot(29))
		{
			MITGameController.instance.UseSuperWeaponRechargeAccelerator();
		}
	}

	public void UseSuperWeaponDamageMult()
	{
		if (DoStartShoot(30))
		{
			MITGameController.instance.UseSuperWeaponDamageMult();
		}
	}

	public void UseSuperWeaponMoneyStorm()
	{
		if (DoStartShoot(31))
		{
			MITGameController.instance.UseSuperWeaponMoneyStorm();
		}
	}

	public void HideTitorial(bool force = false)
	{
		MITTutorial.instance.HideHint(force);
	}

	MITNumberValue idleMoneyReward;

	public void ShowIdleRewardWindow(int idle_kills, MITNumberValue idle_money, int passed_seconds)
	{
		if (idleRewardWindow != null)
		{
			// Takes a popup lock that stays held until DestroyIdleRewardWindow releases it. While
			// it is held, other popups and notifications are refused.
			LockPopups();
			if (idleRewardWindowKills != null)
			{
				idleRewardWindowKills.text = idle_kills.ToString();
			}
			if (idleRewardWindowMoney != null)
			{
				idleRewardWindowMoney.text = idle_money.ToRoundedString();
			}

			// Splits the seconds into days, hours, minutes and seconds. For example, 90061 seconds
			// gives 1, 1, 1, 1, shown as "001" and "01:01:01".
			int d = passed_seconds / (24 * 3600);
			int h = passed_seconds % (24 * 3600) / 3600;
			int m = passed_seconds % 3600 / 60;
			int s = passed_seconds % 60;

			if (idleRewardWindowDays != null)
			{
				idleRewardWindowDays.text = (d.ToString("D3"));
			}
			if (idleRewardWindowTime != null)
			{
				idleRewardWindowTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}", h, m, s);
			}

			// Stored for GetMoneyForIdle, GetMoneyForIdleX2 and ShowAdForX2Idle, which pay out
			// from this value.
			idleMoneyReward = idle_money;

			idleRewardWindow.SetActive(true);
		}
	}

	public void DestroyIdleRewardWindow()
	{
		UnlockPopups();
		// Restores normal game speed as the window closes. ShowAd sets the time scale to 0 when an
		// ad starts.
		Time.timeScale = 1;
		if (idleRewardWindow != null)
		{
			idleRewardWindow.SetActive(false);
		}
	}

	public void ShowMoneyAdButton()
	{
		Debug.LogWarning("Show money ad button with timer");
		if (buttonMoneyAd != null)
		{
			buttonMoneyAd.SetTimer(60.0f);
		}
	}

	public void ShowMoneyAdWindow()
	{
		// The ad button is hidden before any checks, so it disappears even when the window cannot
		// open.
		buttonMoneyAd.gameObject.SetActive(false);

		if ((windowMoneyAd != null) && popupsAllowed)
		{
			MoneyMobReward reward = null;

			// In a warp stage the reward comes from the stage at the saved stage index, defaulting
			// to 1. If that stage gives no reward, the current stage's reward is used.
			if (MITGameController.CurrentStage.stageType == MITBattleStage.BattleStageType.Warp)
			{
				int index = PlayerPrefs.GetInt("com.cyronor.tapodyssey.StageIndex", 1);
				var stage = MITGameController.instance.GetStage(index, false);

				reward = stage.GetMoneyMobReward(false);
			}

			if (reward == null)
			{
				reward = MITGameController.CurrentStage.GetMoneyMobReward(false);
			}

			windowMoneyAd.SetReward(reward);
			windowMoneyAd.Show();
			Statistics.TrackEvent("Ads offer window", reward.ToString());
		}
		else
		{
			if (windowMoneyAd == null)
			{
				Debug.LogError("Window money ad is null");
			}

			if (!popupsAllowed)
			{
				Debug.LogError("Popups not allowed");
			}
		}
	}

	public void ShowAd()
	{
		if (windowMoneyAd == null)
		{
			return;
		}

		if (!popupsAllowed)
		{
			return;
		}

		MoneyMobReward temp_reward = windowMoneyAd.reward;

		// The game is paused and muted before the ad starts. Only the failure branch below undoes
		// that, restoring time scale 1 and the sounds.
		MITSoundDispatcher.instance.DisableAllSounds();

		Time.timeScale = 0;

		bool executed = AdsController.ShowAd();

		if (!executed)
		{
			Time.timeScale = 1;
			MITSoundDispatcher.instance.RestoreAllSounds();

			Debug.LogError("ADS Failed");
			Statistics.TrackEvent("Ads failed", temp_reward.ToString());
		}

		buttonMoneyAd.gameObject.SetActive(false);
	}

	public void GetMoneyForIdle()
	{
		MITGameController.instance.ChangeMoney(idleMoneyReward, MITGameController.Currency.Unspecified);
	}

	public void GetMoneyForIdleX2()
	{
		MITGameController.instance.ChangeMoney(idleMoneyReward * 2, MITGameController.Currency.Unspecified);
	}

	public void ShowAdForX2Idle()
	{
		if (windowMoneyAd == null)
		{
			return;
		}

		if (!popupsAllowed)
		{
			return;
		}

		// sphere is false, so RewardForAd pays this doubled idle money in gold.
		MoneyMobReward temp_reward = new MoneyMobReward();
		temp_reward.ad = true;
		temp_reward.sphere = false;
		temp_reward.value = idleMoneyReward * 2;

		// Pays out double when the ad finishes, through RewardForAd. A failed start pays
		// nothing.
		var executed = AdsController.ShowAd();

		if (!executed)
		{
			Statistics.TrackEvent("Ads failed", temp_reward.ToString());
			return;
		}

		// Set only after the ad starts, so the reward already in the window is kept when the ad
		// fails.
		windowMoneyAd.SetReward(temp_reward);
	}

	public void RejectAd()
	{
		Statistics.TrackEvent("Ads rejected");
	}

	public void RewardForAd()
	{
		MoneyMobReward reward = windowMoneyAd.reward;

		// Pays the reward stored in the window: sphere rewards in sphere, the rest in gold. It
		// then resets the current stage's money-mob reward, so the next offer is built anew.
		MITGameController.instance.ChangeMoney(reward.value, reward.sphere ? MITGameController.Currency.Sphere : MITGameController.Currency.Gold);
		MITGameController.instance.curstage.ResetMoneyMobReward();
		Statistics.TrackEvent("Ads watched", reward.ToString());
	}

	void OnChangeStage(MITBattleStage stage)
	{
		if (buttonLeaveWarp != null)
		{
			// The leave-warp button shows only in a warp stage and only when the controller allows
			// leaving.
			buttonLeaveWarp.SetActive((stage.stageType == MITBattleStage.BattleStageType.Warp) && MITGameController.instance.LeaveWarpAllowed);
		}

		// Reading the property runs its getter, which switches on the indicator for the new stage
		// type and hides it for boss stages.
		if (progressIndicator);
	}

	public void GoToWarp()
	{
		if (!MITGameController.instance.WarpAllowed)
		{
			return;
		}

		// After entering warp, tab 1 is selected and the panel is closed. The warp button is
		// refreshed to show its new state.
		MITGameController.instance.GoToWarp();
		ChangeBoosterTab(1);
		MITGameController.instance.ShowUpgradePanel(false);
		UpdateWarpButton();
	}

	public void LeaveWarp()
	{
		if (!MITGameController.instance.LeaveWarpAllowed)
		{
			return;
		}

		if (buttonLeaveWarp != null)
		{
			buttonLeaveWarp.SetActive(false);
		}

		MITGameController.instance.LeaveWarp();
		UpdateWarpButton();

		AdsController.ShowInterstitial();
	}

	public void ShowInviteWindow()
	{
		inviteWindow.Show();
	}

	public void BuyNextBodyLevel()
	{
		// The highest body level is bodies.Count - 1. At that level nothing is bought.
		if (MITPlayer.instance.curBodyLevel >= MITPlayer.instance.bodies.Count - 1)
		{
			return;
		}

		int next_body_level = MITPlayer.instance.curBodyLevel + 1;
		var price = MITPlayer.instance.bodiesPrices[next_body_level];

		if (MITGameController.HaveMoneySphere(price))
		{
			// Sphere money is deducted before the body changes. The price label, button skin and
			// booster states are then refreshed for the new level.
			MITGameController.instance.ChangeMoney(-price, MITGameController.Currency.Sphere);
			MITPlayer.ChangeBody(next_body_level);
			UpdateBodyPrice();
			UpdateButtonBodyLevelSkin();
			Statistics.TrackEvent("Body upgrade", "body level", next_body_level);
			Statistics.SetUserProperty("Body level", next_body_level);
			MITUIBoosterPanelList.instance.UpdateBoostersState(true);

			MITGameController.PanelToggleNotifyObject.DeactivateAircraftNewNotify();
		}
	}

	public void UpdateBodyPrice()
	{
		if (labelBodyPrice != null)
		{
			// Past the last price the label shows "---".
			if (MITPlayer.instance.curBodyLevel < MITPlayer.instance.bodiesPrices.Count - 1)
			{
				MITNumberValue price = MITPlayer.instance.bodiesPrices[MITPlayer.instance.curBodyLevel + 1];

				labelBodyPrice.text = price.ToRoundedString();
			}
			else
			{
				labelBodyPrice.text = "---";
			}
		}

		if (labelBodyLevel != null)
		{
			// Levels are shown counting from 1. For example, curBodyLevel 0 shows "1" now and "2"
			// next.
			labelBodyLevel.text = (MITPlayer.instance.curBodyLevel + 1).ToString();
		}

		if (labelNextBodyLevel != null)
		{
			labelNextBodyLevel.text = (MITPlayer.instance.curBodyLevel + 2).ToString();
		}
	}

	public void UpdateButtonBodyLevelSkin()
	{
		if (buttonBodyLevel != null)
		{
			// Max level is bodies.Count - 1, as in the purchase guard in BuyNextBodyLevel.
			if (MITPlayer.instance.curBodyLevel >= MITPlayer.instance.bodies.Count - 1)
			{
				buttonBodyLevel.ApplySkin(BoosterButtonSkinType.MaxLevel);
			}
			else
			{
				int next_body_level = MITPlayer.instance.curBodyLevel + 1;
				var price = MITPlayer.instance.bodiesPrices[next_body_level];

				if (MITGameController.HaveMoneySphere(price))
				{
					buttonBodyLevel.ApplySkin(BoosterButtonSkinType.UpgradeAvailable);
				}
				else
				{
					buttonBodyLevel.ApplySkin(BoosterButtonSkinType.UpgradeInavailable);
				}
			}
		}
	}

	public void UpdateButtonEnhanecementSkin()
	{
		if (buttonEnhanecement != null)
		{
			var next_enhancement = FindNextEnhanecement();
			// A missing entry, or one already bought, shows the maximum-level skin and leaves the
			// price labels unchanged.
			if ((next_enhancement != null) && (!next_enhancement.bought))
			{
				var price = next_enhancement.GetPriceSphere();
				var priceCrystal = next_enhancement.GetPriceCrystal();

				if (MITGameController.HaveMoneySphere(price) && MITGameController.HaveMoneyCrystal(priceCrystal))
				{
					buttonEnhanecement.ApplySkin(BoosterButtonSkinType.UpgradeAvailable);
				}
				else
				{
					buttonEnhanecement.ApplySkin(BoosterButtonSkinType.UpgradeInavailable);
				}

				// A crystal price above zero shows only the crystal price and icon. Otherwise only
				// the sphere price and icon are shown.
				if (priceCrystal.Value > 0)
				{
					if (labelEnhanecementPriceSphere != null)
					{
						labelEnhanecementPriceSphere.gameObject.SetActive(false);
					}
					if (labelEnhanecementPriceCrystal != null)
					{
						labelEnhanecementPriceCrystal.gameObject.SetActive(true);
						labelEnhanecementPriceCrystal.text = priceCrystal.ToRoundedString();
					}
					if (iconEnhanecementPriceSphere != null)
					{
						iconEnhanecementPriceSphere.SetActive(false);
					}
					if (iconEnhanecementPriceCrystal != null)
					{
						iconEnhanecementPriceCrystal.SetActive(true);
					}
				}
				else
				{
					if (labelEnhanecementPriceSphere != null)
					{
						labelEnhanecementPriceSphere.gameObject.SetActive(true);
						labelEnhanecementPriceSphere.text = price.ToRoundedString();
					}
					if (labelEnhanecementPriceCrystal != null)
					{
						labelEnhanecementPriceCrystal.gameObject.SetActive(false);
					}
					if (iconEnhanecementPriceSphere != null)
					{
						iconEnhanecementPriceSphere.SetActive(true);
					}
					if (iconEnhanecementPriceCrystal != null)
					{
						iconEnhanecementPriceCrystal.SetActive(false);
					}
				}

				// The level labels show the next entry's id and id + 1.
				int next_level = next_enhancement.id;
				if (labelEnhanecementLevel != null)
				{
					labelEnhanecementLevel.text = next_level.ToString();
				}
				if (labelEnhanecementNextLevel != null)
				{
					labelEnhanecementNextLevel.text = (next_level + 1).ToString();
				}
				if (labelEnhanecementNote != null)
				{
					labelEnhanecementNote.SetValue(next_enhancement.string_id);
				}				
			}
			else
			{
				buttonEnhanecement.ApplySkin(BoosterButtonSkinType.MaxLevel);
			}
		}
	}

	public void ShowAchievementReached(Achievement a)
	{
		// Skipped while popups are locked. Skipped notifications are not queued here.
		if (achievementNotification != null && popupsAllowed)
		{
			achievementNotification.SetData(a);
			achievementNotification.gameObject.SetActive(true);
		}
	}

	public void ShowEnhancementReached(Enhancement a)
	{
		if (enhancementNotification != null && popupsAllowed)
		{
			enhancementNotification.SetData(a);
			enhancementNotification.gameObject.SetActive(true);
		}
	}

	public void ShowLevelUpNotification(int level)
	{
		if (popupsAllowed)
		{

			if (levelUpNotificationText != null)
			{
				levelUpNotificationText.SetReplace("%level%", level.ToString());
			}

			if (levelUpNotification != null)
			{
				levelUpNotification.SetActive(true);
			}

			if (levelUpAnim != null)
			{
				levelUpAnim.Play("LevelSwitch");
			}

		}
	}

	public void ShowBossBattleFailedNotification()
	{
		if (bossBattleFailedNotification != null)
		{
			bossBattleFailedNotification.SetActive(true);
		}
	}

	public void ShowIAPCongratulationsWindow(MITGameController.Currency currency, string value)
	{
		// Init runs before activation, so the window has its currency and value when it becomes
		// active.
		IAPCongratWindow.Init(currency, value);
		IAPCongratWindow.gameObject.SetActive(true);
	}

	public void PrestigeRestart()
	{
		// The preloader is shown and pending local notifications are cleared before the prestige
		// count and multiplier are updated.
		MITGameController.instance.preloader.SetActive(true);
		LocalNotificationFromPlugin.ClearNotifications();

		var prestigeNumber = MITGameController.instance.IncreasePrestigeNumber();
		Statistics.TrackEvent("Prestige used", prestigeNumber);

		// On the first scene load the new multiplier replaces the old one. After that it is added.
		// For example, a first gain of 6 followed by a later gain of 4 gives 10.
		if (MITGameController.SceneLoadedFirstTime)
		{
			MITGameController.PrestigeMultiplyer = GetNewPrestigeDpsMultiplyer();
		}
		else
		{
			MITGameController.PrestigeMultiplyer += GetNewPrestigeDpsMultiplyer();
		}
		MITGameController.SceneLoadedFirstTime = false;
		// Saved now as well: the controller of "PrestigeScene" reads both in its Start, before
		// PrestigeReset saves them again with the wiped progress.
		PlayerPrefsParams.SavePrestigeDps(MITGameController.PrestigeMultiplyer);
		PlayerPrefsParams.SaveSceneLoadedFirstTime(false);

		PrestigeReset.Reset(true);
	}

	public double GetNewPrestigeDpsMultiplyer()
	{
		// The guard keeps Math.Log away from zero and negative gold, where it would return
		// negative infinity or NaN. For example, if PrestigeLogK were 10, a total gold of
		// 1,000,000 would give 6.
		if (MITGameController.instance.totalGold.Value > 0)
		{
			return Math.Log(MITGameController.instance.totalGold.Value, MITGameController.PrestigeLogK);
		}

		return 0;
	}

	public double GetCurrentPrestigeDpsMultiplyer()
	{
		return MITGameController.PrestigeMultiplyer;
	}

	public void ChangeAircraftSkin(string skin_name)
	{
		MITPlayer.instance.ChangeSkin(skin_name);
	}

	/// <summary>
	/// Each call must be matched by one UnlockPopups call. Two open windows hold two locks, and
	/// popups return only after both are released.
	/// </summary>
	public static void LockPopups()
	{
		mPopupsLocksCount++;
	}

	public static void UnlockPopups()
	{
		mPopupsLocksCount--;

		// Extra unlocks are clamped. For example, two locks followed by three unlocks leave the
		// count at 0, not -1, so a later lock still blocks popups.
		if (mPopupsLocksCount < 0)
		{
			mPopupsLocksCount = 0;
		}
	}
}
