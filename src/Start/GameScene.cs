/*
 * Builds the game scene in code. Build adds the controller and a Services object with the service
 * components, then builds the world (player, weapons, spawner, locations), the canvas UI with its
 * panels, notifications and tutorial, the shop and ad windows, and the windows the player opens.
 * Last, it hands the player and spawner to the controller. The prefabs that later code loads from
 * Resources are made beforehand by BuildPrefabs. Blank fills each empty engine-typed serialized
 * field with a placeholder child, which the builders then reparent, hide or wire. mCanvas is set
 * by BuildUI, and BuildServices and BuildWindows read MITUI from it, so they must run after
 * BuildUI.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using HedgehogTeam.EasyTouch;
using CyroNor.TapOdyssey;
using CyroNor.Utils;

/// <summary>
/// Builds the "Game" scene as the scene file would hold it: the game's objects with their
/// serialized fields, and the prefabs it loads from Resources. Art is blank.
/// </summary>
public static class GameScene
{
	/// <summary>
	/// Stays null until BuildUI sets it. Window, HintPanel, BuildUnlocks and the other canvas users
	/// depend on that having run.
	/// </summary>
	static Transform mCanvas;

	public static void Build()
	{
		// BuildPrefabs makes the coin prefab at this path. When that path is already registered,
		// the whole prefab set is taken as present, so a second Build does not make it again.
		if (!Resources.IsRegistered("Prefabs/Coins/Coin"))
			BuildPrefabs();

		var controller = Obj("GameController").AddComponent<MITGameController>();
		controller.advTimeDelayList = new[] { 2f, 5f, 10f };
		// The preloader prefab is one that BuildPrefabs makes, so this load depends on the check
		// above having run.
		controller.preloaderPrefab = Resources.Load<GameObject>("Prefabs/GUI/Preloader");

		var services = Obj("Services");
		services.AddComponent<SpreadsheetEntity>();
		services.AddComponent<LSDPoolManager>();
		services.AddComponent<FPSCounter>();
		services.AddComponent<EasyTouch>();
		services.AddComponent<IAPController>();
		services.AddComponent<Statistics>();
		services.AddComponent<TuneController>();
		services.AddComponent<SystemNotificationsManager>();
		services.AddComponent<CloudSaver>();
		services.AddComponent<SocialController>();
		Obj("AdsController").AddComponent<AdsController>();
		Obj("OneSignalController").AddComponent<OneSignalController>();
		// BuildEffects loads the effect prefabs from Resources, so it also needs BuildPrefabs to
		// have run.
		BuildSound(services);
		BuildEffects(services);

		// The order matters. BuildUI sets mCanvas and the MITUI fields (topPanel, windowMoneyAd,
		// idleRewardWindow, the booster tabs) that BuildServices and BuildWindows read.
		// BuildWindows also finds the Services object by name.
		var player = BuildWorld();
		BuildUI();
		BuildServices(services);
		BuildWindows();

		controller.player = player;
		controller.enemySpawner = MITSpawner.instance;
	}

	#region helpers

	/// <summary>
	/// With a parent, SetParent(parent, false) keeps local values, so x, y and z are local to the
	/// parent. Without a parent they are world coordinates.
	/// </summary>
	static GameObject Obj(string name, Transform parent = null, float x = 0f, float y = 0f, float z = 0f)
	{
		var go = new GameObject(name);
		if (parent != null)
			go.transform.SetParent(parent, false);
		go.transform.localPosition = new Vector3(x, y, z);
		return go;
	}

	/// <summary>
	/// The RectTransform is added at creation so UI components can go on the object. A null parent
	/// leaves it at the scene root, which is how the canvas is made.
	/// </summary>
	static GameObject UIObj(string name, Transform parent)
	{
		var go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent, false);
		return go;
	}

	/// <summary>
	/// skip names fields that Blank must leave empty because the caller assigns them itself,
	/// usually to an object it has already made, such as the button the component sits on.
	/// </summary>
	static T Add<T>(GameObject go, params string[] skip) where T : Component
	{
		var c = go.AddComponent<T>();
		Blank(c, skip);
		return c;
	}

	/// <summary>
	/// Gives each engine-typed field (Text, Image, Button, Animator, GameObject, Transform ...) left
	/// empty a blank placeholder child named after the field.
	/// </summary>
	static void Blank(Component c, params string[] skip)
	{
		// Decides whether placeholders get a RectTransform, matching the component's own object.
		bool ui = c.transform is RectTransform;
		// Walks up the base types only while they belong to this assembly, so engine classes such
		// as MonoBehaviour add no fields. DeclaredOnly stops inherited fields from being visited
		// twice.
		for (Type t = c.GetType(); t != null && t.Assembly == typeof(GameScene).Assembly; t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				Type ft = f.FieldType;
				// Keeps only the fields the engine would serialize: public fields, or private
				// fields marked SerializeField.
				if (Array.IndexOf(skip, f.Name) >= 0 || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.IsStatic)
					continue;
				// Accepts GameObject fields and component types from GameObject's own assembly.
				// Component types defined by the game, and all other field types, are left alone.
				if (ft != typeof(GameObject) && !(typeof(Component).IsAssignableFrom(ft) && ft.Assembly == typeof(GameObject).Assembly))
					continue;
				// The cast to UnityEngine.Object brings in the engine's overloaded null check, so
				// an already-set field keeps its value and a destroyed object counts as empty.
				if ((f.GetValue(c) as UnityEngine.Object) != null)
					continue;
				GameObject child = ui ? UIObj(f.Name, c.transform) : Obj(f.Name, c.transform);
				// A GameObject field gets the child itself, and a Transform field gets the child's
				// transform. Any other component type is added to the child. For example, an empty
				// Image field named icon gets a child "icon" carrying a new Image.
				f.SetValue(c, ft == typeof(GameObject) ? (object)child : typeof(Transform).IsAssignableFrom(ft) ? child.transform : child.AddComponent(ft));
			}
	}

	static Text Label(Transform parent, string name, string text = "")
	{
		var t = UIObj(name, parent).AddComponent<Text>();
		t.text = text;
		return t;
	}

	static LocalizableText Loc(Transform parent, string name, string key)
	{
		var t = Label(parent, name);
		var l = t.gameObject.AddComponent<LocalizableText>();
		l.textfield = t;
		l.value = key;
		return l;
	}

	/// <summary>
	/// A null action adds no listener. Callers pass null when they wire the click later, or when
	/// the handler needs the component built afterwards.
	/// </summary>
	static Button Btn(Transform parent, string name, UnityEngine.Events.UnityAction action)
	{
		var b = UIObj(name, parent).AddComponent<Button>();
		if (action != null)
			b.onClick.AddListener(action);
		return b;
	}

	static Animator Anim(GameObject go, params (string state, float length, string[] events)[] clips)
	{
		// Reuses an Animator already on the object, so several calls on one object add clips to
		// the same animator. Each tuple gives the state name, its length in seconds and the event
		// names passed to SetClip.
		var a = go.GetComponent<Animator>() ?? go.AddComponent<Animator>();
		foreach (var c in clips)
			a.SetClip(c.state, c.length, c.events);
		return a;
	}

	/// <summary>
	/// A child whose clip, played when the object shows (or as the given state), ends by hiding it.
	/// </summary>
	static Animator AutoHide(GameObject go, float seconds, string state = "")
	{
		// The clip goes on a "Panel" child rather than on go. The returned animator is the
		// child's, so a caller playing a state on it, as the money-mob and congratulations windows
		// do, drives the clip that ends with the hide event.
		var animated = UIObj("Panel", go.transform);
		var hide = animated.AddComponent<HideParent>();
		hide.animator = Anim(animated, (state, seconds, new[] { "OnHideAnimationFinished" }));
		return hide.animator;
	}

	static GameObject Prefab(string path, bool ui = false)
	{
		return Resources.NewPrefab(path, ui);
	}

	#endregion

	#region world

	static MITPlayer BuildWorld()
	{
		// The hierarchy is Player, Model (1 unit up), Aircraft, and then Bodies and Slots. There
		// are three bodies and three hidden slots, matching the three entries of yPosByBody below.
		var playerObj = Obj("Player");
		var model = Obj("Model", playerObj.transform, 0f, 1f);
		var aircraft = Obj("Aircraft", model.transform);
		var bodies = Obj("Bodies", aircraft.transform);
		var slots = Obj("Slots", aircraft.transform);
		for (int i = 0; i < 3; i++)
		{
			Obj("Body_" + (i + 1), bodies.transform).AddComponent<MeshRenderer>();
			Obj("Slot_" + (i + 1), slots.transform).SetActive(false);
		}

		var pivot = Obj("CameraPivot", playerObj.transform, 0f, 12f);
		var cameraObj = Obj("WorldCamera", pivot.transform, 0f, 0f, -10f);
		cameraObj.tag = "MainCamera";
		var camera = cameraObj.AddComponent<Camera>();
		camera.orthographicSize = 16f;
		Anim(cameraObj);
		// The two harvest points are children of the camera pivot, so they move with the camera.
		// Coins go to the left one (x = -7), money-mob coins to the right one (x = 7).
		Obj("CoinsHarvestPoint", pivot.transform, -7f, 14f, 10f);
		Obj("CoinsHarvestPointMoneyMob", pivot.transform, 7f, 14f, 10f);

		var dragPlane = Obj("DragPlane", playerObj.transform, 0f, 12f);
		// A 200 by 200 collider, 0.1 thick, on layer 8 at the pivot's height, so a ray into the
		// scene there hits it.
		dragPlane.layer = 8;
		dragPlane.AddComponent<BoxCollider>().size = new Vector3(200f, 200f, 0.1f);

		var player = playerObj.AddComponent<MITPlayer>();
		player.model = model.transform;
		player.airCraftModel = aircraft.transform;
		player.worldCamera = camera;
		// The lose field sits 6 units below the player, and the boss appear field 22 units above.
		player.loseField = Obj("LoseField", playerObj.transform, 0f, -6f).transform;
		player.bossAppearField = Obj("BossAppearField", playerObj.transform, 0f, 22f).transform;
		player.yPosByBody = new List<float> { 0f, 0f, 0f };
		player.flySound = "engine";
		player.bodySharedMaterial = new Material { name = "AircraftBody" };
		BuildWeapons(player);

		var spawnerObj = Obj("Spawner", playerObj.transform, 0f, 30f);
		var spawner = spawnerObj.AddComponent<MITSpawner>();
		for (int i = 0; i < 5; i++)
			spawner.spawnPoints.Add(Obj("SpawnPoint_" + (i + 1), spawnerObj.transform, -1.5f + 0.75f * i).transform);
		spawner.bossPoint = Obj("BossPoint", spawnerObj.transform).transform;
		spawner.infinity = true;
		// A single wave, repeated endlessly because infinity is set. Spawns come 1 s apart and
		// waves 0.5 s apart.
		spawner.waves.Add(new MITSpawnWave { name = "stage_wave" });
		spawner.timeBetweenSpawns = 1f;
		spawner.timeBetweenWaves = 0.5f;

		var locations = Obj("Locations").AddComponent<LocationsList>();
		locations.locations = new List<GameObject>();
		for (int i = 0; i < 6; i++)
		{
			// Index 0 is the warp location, and 1 to 5 are Location_1 to Location_5. Only
			// Location_1 starts active.
			var location = Obj(i == 0 ? "Location_Warp" : "Location_" + i, locations.transform);
			location.AddComponent<Location>();
			location.SetActive(i == 1);
			locations.locations.Add(location);
		}
		return player;
	}

	/// <summary>
	/// One booster unit and gun per weapon of the config; the config names them and gives their
	/// levels, the scene their type, gun kind, icon colour and shoot points.
	/// </summary>
	static readonly (int id, MITUpgradeType type, MITGunType gun, float r, float g, float b)[] sWeapons =
	{
		(0, MITUpgradeType.Primary, MITGunType.Common, 1f, 0.9f, 0.3f),
		(1, MITUpgradeType.Secondary, MITGunType.Common, 0.5f, 0.8f, 1f),
		(2, MITUpgradeType.Secondary, MITGunType.Common, 1f, 0.5f, 0.3f),
		(3, MITUpgradeType.Secondary, MITGunType.Wave, 0.6f, 1f, 0.6f),
		(26, MITUpgradeType.Super1, MITGunType.Laser, 1f, 0.3f, 0.3f),
		(27, MITUpgradeType.Super2, MITGunType.Wave, 0.3f, 0.6f, 1f),
		(28, MITUpgradeType.Super3, MITGunType.Common, 1f, 0.85f, 0.2f),
		(29, MITUpgradeType.Super4, MITGunType.Common, 0.4f, 1f, 1f),
		(30, MITUpgradeType.Super5, MITGunType.Common, 1f, 0.4f, 1f),
		(31, MITUpgradeType.Super6, MITGunType.Common, 1f, 1f, 0.4f),
	};

	/// <summary>
	/// Only the Primary weapon starts active at level 1; the others start inactive at level 0. Each
	/// booster unit copies its gun's level, so unit and gun agree from the start. The super ids 26
	/// to 31 are the same ones SuperWeaponButtons ties its buttons to.
	/// </summary>
	static void BuildWeapons(MITPlayer player)
	{
		foreach (var w in sWeapons)
		{
			var gunObj = Obj("Weapon_" + w.id, player.airCraftModel);
			var gun = gunObj.AddComponent<MITGun>();
			gun.id = w.id;
			gun.type = w.gun;
			gun.shotSound = "shot";
			gun.buySound = AudioClip.Blank("buy");
			gun.parameters.level = w.type == MITUpgradeType.Primary ? 1 : 0;
			gun.isActive = w.type == MITUpgradeType.Primary;
			gun.drawGizmos = false;
			// Secondary weapons get two shoot points, the others one. For id 1 this makes
			// ShootPoint_1 at (0, 1.5) and ShootPoint_2 at (0.8, 1.5).
			for (int i = 0; i < (w.type == MITUpgradeType.Secondary ? 2 : 1); i++)
				gun.shootPoints.Add(Obj("ShootPoint_" + (i + 1), gunObj.transform, i == 0 ? 0f : 0.8f, 1.5f).transform);
			player.weapons.Add(new MITBoosterUnit { id = w.id, type = w.type, gun = gun, iconColor = new Color(w.r, w.g, w.b), unitLevel = gun.parameters.level });
		}
	}

	#endregion

	#region sound and effects

	/// <summary>
	/// The effect names are the same strings used elsewhere: "engine" by the player's fly sound,
	/// "shot" by guns, "hit" by shells, "explosion" by enemies and "coin" by the explosion effect's
	/// stop sound. Renaming one here breaks the match.
	/// </summary>
	static void BuildSound(GameObject services)
	{
		var sound = services.AddComponent<MITSoundDispatcher>();
		sound.musicClips = new[] { AudioClip.Blank("music_1", 120f), AudioClip.Blank("music_2", 120f) };
		sound.panelShowClip = AudioClip.Blank("panel_show");
		sound.panelHideClip = AudioClip.Blank("panel_hide");
		sound.tutorialShowClip = AudioClip.Blank("tutorial_show");
		sound.tutorialHideClip = AudioClip.Blank("tutorial_hide");
		sound.common.Add(Sound("coin", MITSoundEffectType.Common, 0.2f));
		sound.shots.Add(Sound("shot", MITSoundEffectType.Shot, 0.1f));
		sound.hits.Add(Sound("hit", MITSoundEffectType.Hit, 0.1f));
		sound.explosions.Add(Sound("explosion", MITSoundEffectType.Explosion, 0.2f));
		sound.engines.Add(Sound("engine", MITSoundEffectType.Engine, 0f, true));
		// Each source list gets two null slots, through AddRange of a new two-element array.
		foreach (var list in new[] { sound.commonSources, sound.shotsSources, sound.hitsSources, sound.explosionsSources, sound.enginesSources })
			list.AddRange(new AudioSource[2]);
	}

	/// <summary>
	/// Looping clips are 10 s long and the others 0.5 s. Volume and probability are both 1, so the
	/// single clip is always eligible.
	/// </summary>
	static MITSoundEffect Sound(string name, MITSoundEffectType type, float cooldown, bool loop = false)
	{
		var effect = new MITSoundEffect { name = name, type = type, cooldown = cooldown };
		effect.audioClips.Add(new MITSoundEffectParameter { clip = AudioClip.Blank(name, loop ? 10f : 0.5f), loop = loop, volume = 1f, probability = 1f });
		return effect;
	}

	/// <summary>
	/// The four names match the effect prefabs BuildPrefabs makes, and the hitEffect and
	/// muzzleEffect names that Shell gives the shells.
	/// </summary>
	static void BuildEffects(GameObject services)
	{
		var effects = services.AddComponent<MITEffectDispatcher>();
		var group = new MITEffectGroup { type = MITEffectGroupName.Common, name = "common" };
		foreach (string name in new[] { "hit", "explosion", "muzzle", "trail" })
			group.effects.Add(new MITEffectInfo { name = name, effect = Resources.Load<MITEffect>("Prefabs/Effects/" + name) });
		effects.groupes.Add(group);
	}

	#endregion

	#region UI

	static void BuildUI()
	{
		var canvasObj = UIObj("Canvas", null);
		canvasObj.AddComponent<Canvas>();
		mCanvas = canvasObj.transform;
		((RectTransform)mCanvas).sizeDelta = new Vector2(Screen.width, Screen.height);
		// MITUI lives on the canvas, and BuildServices and BuildWindows find it there again with
		// GetComponent.
		var ui = canvasObj.AddComponent<MITUI>();
		ui.SceneName = "Game";

		// Top panel: currencies, score, DPS, stage progress and the boss button.
		var top = UIObj("TopPanel", mCanvas);
		// Stored first, because the weapon info and skins windows list it in objectsToHide, and
		// other builders parent their buttons under it.
		ui.topPanel = top;
		ui.scoreIndicator = Label(top.transform, "Score");
		ui.moneyTopGoldIndicator = Label(UIObj("Gold", top.transform).transform, "Value");
		ui.moneyTopSphereIndicator = Label(UIObj("Spheres", top.transform).transform, "Value");
		ui.moneyTopCrystalIndicator = Label(UIObj("Crystals", top.transform).transform, "Value");
		ui.damageIndicator = Label(top.transform, "DPS");
		ui.totalGoldText = Label(top.transform, "TotalGold");
		ui.commonProgressIndicator = Progress(top.transform, "StageProgress");
		ui.warpProgressIndicator = Progress(top.transform, "WarpProgress");
		ui.bossButton = BossButton(top.transform);
		ui.bossArrivingIndicator = UIObj("BossArriving", top.transform);
		// The notification's text field is a "Text" label inside the indicator. AutoHide adds a 3
		// s clip that ends by hiding it, and the indicator starts hidden.
		ui.bossArrivingIndicator.AddComponent<BossArrivingNotification>().textfield = Label(ui.bossArrivingIndicator.transform, "Text");
		AutoHide(ui.bossArrivingIndicator, 3f);
		ui.bossArrivingIndicator.SetActive(false);
		ui.buttonLeaveWarp = Btn(top.transform, "LeaveWarp", ui.LeaveWarp).gameObject;
		// Added after Btn, so the TimerButton sits on the button's object. Its empty engine fields
		// get placeholder children.
		ui.buttonMoneyAd = Add<TimerButton>(Btn(top.transform, "ShowMoneyAdWindow", ui.ShowMoneyAdWindow).gameObject);
		ui.weaponsButtons = SuperWeaponButtons(top.transform, ui);

		// Upgrade panel: three tabs with a grid each, the tab toggles and the currency counters.
		var panel = UIObj("UpgradePanel", mCanvas);
		ui.upgradePanelAnimator = Anim(panel);
		Btn(mCanvas, "ShowHideUpgradePanel", ui.OnShowHideUpgradePanelButtonPressed);
		// The three ExtendedToggles are kept for PanelToggleNotify and the tutorial, which are
		// built further down.
		var toggles = new ExtendedToggle[3];
		string[] tabs = { "WeaponsTab", "HangarTab", "UnlocksTab" };
		for (int i = 0; i < 3; i++)
		{
			var tab = UIObj(tabs[i], panel.transform);
			var scroll = tab.AddComponent<ScrollRect>();
			var grid = UIObj("Grid", tab.transform);
			scroll.content = (RectTransform)grid.transform;
			ui.boosterTabs.Add(tab.transform);
			// Copies i for the lambda. The loop variable is shared across iterations, so capturing
			// i would make every toggle switch to tab 3 after the loop.
			int index = i;
			var toggleObj = UIObj(tabs[i] + "Button", panel.transform);
			var toggle = toggleObj.AddComponent<Toggle>();
			// Only the first tab starts on and visible. The other two tabs are off and hidden.
			toggle.isOn = i == 0;
			toggle.onValueChanged.AddListener(on => { if (on) ui.DoChangeBoosterTab(index); });
			toggles[i] = Add<ExtendedToggle>(toggleObj);
			ui.boosterButtons.Add(toggle);
			tab.SetActive(i == 0);
		}
		// Only the weapons tab gets a booster panel list, and its content is that tab's Grid.
		var list = ui.boosterTabs[0].gameObject.AddComponent<MITUIBoosterPanelList>();
		list.scrollrect_content = ui.boosterTabs[0].Find("Grid");
		ui.moneyIndicator = Label(panel.transform, "GoldCounter");
		ui.moneyIconAnimator = Anim(UIObj("GoldIcon", panel.transform));
		ui.moneySphereIndicator = Label(panel.transform, "SphereCounter");
		ui.moneySphereIconAnimator = Anim(UIObj("SphereIcon", panel.transform));
		ui.moneyCrystalIndicator = Label(panel.transform, "CrystalCounter");
		ui.moneyCrystalIconAnimator = Anim(UIObj("CrystalIcon", panel.transform));
		ui.updateAvailableAnimator = Anim(UIObj("UpdateAvailable", mCanvas));
		ui.updateAvailableOnceAnimator = Anim(UIObj("UpdateAvailableOnce", mCanvas));

		// The hangar and unlocks builders fill the Grids of tabs 1 and 2, which were made in the
		// loop above.
		BuildHangar(ui, ui.boosterTabs[1].Find("Grid"));
		BuildUnlocks(ui, ui.boosterTabs[2].Find("Grid"));

		// Notifications and windows.
		ui.levelUpNotification = UIObj("LevelUpNotification", mCanvas);
		ui.levelUpNotificationText = Loc(ui.levelUpNotification.transform, "Text", "LEVEL_UP_NOTIFICATION");
		ui.levelUpNotificationText.replaces = new List<LocalizableTextReplaceItem>();
		// Here the clip is the "LevelSwitch" state instead of the default, and its animator is
		// kept as levelUpAnim.
		ui.levelUpAnim = AutoHide(ui.levelUpNotification, 2f, "LevelSwitch");
		ui.bossBattleFailedNotification = UIObj("BossBattleFailedNotification", mCanvas);
		Loc(ui.bossBattleFailedNotification.transform, "Text", "BOSS_BATTLE_FAILED");
		AutoHide(ui.bossBattleFailedNotification, 3f);
		var achievement = Add<AchievementNotification>(UIObj("AchievementNotification", mCanvas));
		ui.achievementNotification = achievement;
		AutoHide(achievement.gameObject, 3f);
		var enhancement = Add<EnhancementNotification>(UIObj("EnhancementNotification", mCanvas));
		ui.enhancementNotification = enhancement;
		AutoHide(enhancement.gameObject, 3f);
		ui.idleRewardWindow = UIObj("IdleRewardWindow", mCanvas);
		ui.idleRewardWindowKills = Label(ui.idleRewardWindow.transform, "Kills");
		ui.idleRewardWindowMoney = Label(ui.idleRewardWindow.transform, "Money");
		ui.idleRewardWindowDays = Label(ui.idleRewardWindow.transform, "Days");
		ui.idleRewardWindowTime = Label(ui.idleRewardWindow.transform, "Time");
		ui.idleRewardWindow.SetActive(false);
		ui.windowMoneyAd = Add<MoneyMobWindow>(UIObj("MoneyMobWindow", mCanvas));
		ui.windowMoneyAd.gameObject.SetActive(false);
		ui.IAPCongratWindow = Add<IAPCongratulationsWindow>(UIObj("IAPCongratulationsWindow", mCanvas));
		ui.IAPCongratWindow.gameObject.SetActive(false);
		// The aircraft field is skipped, so Blank leaves it unset while filling the window's other
		// engine fields.
		ui.weaponInfoWindow = Add<WeaponInfoWindow>(UIObj("WeaponInfoWindow", mCanvas), "aircraft");
		ui.weaponInfoWindow.gameObject.SetActive(false);
		BuildUpgradeWindows(ui);
		// itemsList is skipped because BuildInviteWindow puts a pooled list of its own into that
		// field.
		ui.inviteWindow = Add<InviteWindow>(UIObj("InviteWindow", mCanvas), "itemsList");
		BuildInviteWindow(ui.inviteWindow);
		ui.inviteWindow.gameObject.SetActive(false);
		ui.cheatPanel = UIObj("CheatsPanel", mCanvas);
		// buttonShowPanel is skipped because BuildWindows later sets it to the cheat button it
		// makes in the options window.
		Add<CheatsPanel>(ui.cheatPanel, "buttonShowPanel");
		ui.cheatPanel.SetActive(false);
		// The animator is skipped and then set to an Animator on the notify object itself. Its
		// "PanelClose" clip ends with the hide event.
		var notify = Add<CommonNotify>(UIObj("CommonNotify", mCanvas), "animator");
		notify.animator = Anim(notify.gameObject, ("PanelClose", 0.3f, new[] { "OnHideAnimationFinished" }));
		notify.gameObject.SetActive(false);
		// BuildProgress reads buttonWarp, buttonPrestige and idleRewardWindow, so it must come
		// after BuildUnlocks and the idle window above.
		BuildProgress(ui);

		// The dispatcher lives on its own root object, while the parent it is given for indicators
		// sits under the canvas.
		var indicators = Obj("EnemyIndicators").AddComponent<MITEnemyIndicatorDispatcher>();
		indicators.parent = UIObj("EnemyIndicators", mCanvas).transform;

		var notifier = Obj("PanelToggleNotify").AddComponent<PanelToggleNotify>();
		// NotifyItem adds AttentionOn and AttentionOff children to each tab toggle. BuildWindows
		// later finds exactly those names to put "!" marks in.
		NotifyItem(notifier.Weapons, toggles[0]);
		NotifyItem(notifier.Hangar, toggles[1]);
		NotifyItem(notifier.Unlocks, toggles[2]);
		// The three quest attention marks all sit on the unlocks tab toggle.
		notifier.QuestItemUnlocksAttentionObject = UIObj("QuestAttention", toggles[2].transform);
		notifier.QuestItemWarpAttentionObject = UIObj("WarpAttention", toggles[2].transform);
		notifier.QuestItemPrestigeAttentionObject = UIObj("PrestigeAttention", toggles[2].transform);

		var tutorial = UIObj("Tutorial", mCanvas).AddComponent<MITTutorial>();
		tutorial.hintPanel = HintPanel("HintPanel");
		tutorial.swipeHintPanel = HintPanel("SwipeHintPanel");
		tutorial.tapHintPanel = HintPanel("TapHintPanel");
		tutorial.toggleWeaponsTab = toggles[0];
		tutorial.tapToGoOn = Btn(mCanvas, "TapToGoOn", () => ui.HideTitorial(false)).gameObject;
		tutorial.tapToGoOnText = Loc(tutorial.tapToGoOn.transform, "Text", "TUTORIAL_TAP_TO_CONTINUE").gameObject;
		tutorial.tapToGoOn.SetActive(false);
		tutorial.tutorDeactivateButton = Btn(mCanvas, "SkipTutorial", () => tutorial.Deactivate()).gameObject;
		Loc(tutorial.tutorDeactivateButton.transform, "Text", "TUTORIAL_SKIP");
		tutorial.tutorDeactivateButton.SetActive(false);
		tutorial.blocker = UIObj("Blocker", mCanvas);
		// Steps are chained by list position, because nexthintIndex points at an index: step 1
		// goes to 2, 2 to 3 and 3 to 4. Inserting or moving a step shifts those targets.
		tutorial.steps = new List<TutorialStep>
		{
			// 0: fire; shown at once, starts the spawner; a tap goes on once tap-to-go-on shows.
			new TutorialStep { hintText = "TUTORIAL_HINT_1", type = TutorialStep.HintType.Tap, independent = true, activateEnemySpawner = true, lifeTime = 4f, tapToGoOn = true },
			// 1: steer by dragging, on the second stage; then the upgrade hints.
			new TutorialStep { hintText = "TUTORIAL_HINT_2", type = TutorialStep.HintType.Swipe, independent = true, waitForStage = 2, lifeTime = 3f, tapToGoOn = true, nexthintIndex = 2 },
			// 2: once the main gun's next level is affordable, open the upgrade panel.
			new TutorialStep { hintText = "TUTORIAL_HINT_3", type = TutorialStep.HintType.Tap, checkForUpgradeAccess = true, upgradeAccessID = 0, lifeTime = 6f, nexthintIndex = 3 },
			// 3: in the panel, upgrade the main gun.
			new TutorialStep { hintText = "TUTORIAL_HINT_4", type = TutorialStep.HintType.Tap, waitForBoosterPanel = true, activateBostersTab = 0, nexthintIndex = 4 },
			// 4: once the auto cannon is affordable, the panel opens to buy it.
			new TutorialStep { hintText = "TUTORIAL_HINT_5", type = TutorialStep.HintType.Tap, checkForUpgradeAccess = true, upgradeAccessID = 1, showUpgradePanel = true, activateBostersTab = 0 },
			// 5: the first boss.
			new TutorialStep { hintText = "TUTORIAL_HINT_6", type = TutorialStep.HintType.Common, independent = true, waitForStage = 5, tapToGoOn = true },
			// 6: a lost boss fight and its retry button.
			new TutorialStep { hintText = "TUTORIAL_HINT_7", type = TutorialStep.HintType.Common, independent = true, waitForBossBattleFailed = true, tapToGoOn = true },
			// 7: the warp opens.
			new TutorialStep { hintText = "TUTORIAL_HINT_9", type = TutorialStep.HintType.Common, independent = true, waitForStage = 6, tapToGoOn = true, enableIdleMode = true },
			// 8: once the first engine is affordable with spheres, the hangar tab opens.
			new TutorialStep { hintText = "TUTORIAL_HINT_10", type = TutorialStep.HintType.Tap, independent = true, checkForUpgradeAccess = true, enhancementAccessID = 1, showUpgradePanel = true, activateBostersTab = 1, lifeTime = 6f },
		};
	}

	/// <summary>
	/// The toggle's object and two fresh mark children, one for each attention state.
	/// </summary>
	static void NotifyItem(NotificationItem item, ExtendedToggle toggle)
	{
		item.ObjectWithToggleComp = toggle.gameObject;
		item.AttentionObjectOn = UIObj("AttentionOn", toggle.transform);
		item.AttentionObjectOff = UIObj("AttentionOff", toggle.transform);
	}

	static LevelProgressIndicator Progress(Transform parent, string name)
	{
		return Add<LevelProgressIndicator>(UIObj(name, parent));
	}

	/// <summary>
	/// The "button" field is skipped. Blank creates the cooldown, health and background
	/// placeholders, and two of them are then moved inside the others, so the moves must follow
	/// Add.
	/// </summary>
	static MITUIBossButton BossButton(Transform parent)
	{
		var b = Btn(parent, "BossButton", null);
		var boss = Add<MITUIBossButton>(b.gameObject, "button");
		// The countdown shows inside the cooldown, the boss's health inside the fight background.
		boss.cooldownText.transform.SetParent(boss.cooldownObject.transform, false);
		boss.bossHPText.transform.SetParent(boss.mainBackGround.transform, false);
		b.onClick.AddListener(boss.OnButtonPressed);
		return boss;
	}

	/// <summary>
	/// The ids 26 to 31 are the super weapons of sWeapons. Each button starts hidden, and the
	/// relation pairs it with its weapon id.
	/// </summary>
	static WeaponUseButtonRelation[] SuperWeaponButtons(Transform parent, MITUI ui)
	{
		var handlers = new (int id, UnityEngine.Events.UnityAction action, string name)[]
		{
			(26, ui.UseSuperWeaponLaser, "UseSuperWeaponLaser"),
			(27, ui.UseSuperWeaponWave, "UseSuperWeaponWave"),
			(28, ui.UseSuperWeaponMoneyMult, "UseSuperWeaponMoneyMult"),
			(29, ui.UseSuperWeaponRechargeAccelerator, "UseSuperWeaponRechargeAccelerator"),
			(30, ui.UseSuperWeaponDamageMult, "UseSuperWeaponDamageMult"),
			(31, ui.UseSuperWeaponMoneyStorm, "UseSuperWeaponMoneyStorm"),
		};
		var result = new WeaponUseButtonRelation[handlers.Length];
		for (int i = 0; i < handlers.Length; i++)
		{
			var b = Btn(parent, handlers[i].name, handlers[i].action);
			var button = Add<MITUIButton>(b.gameObject, "button");
			button.gameObject.SetActive(false);
			result[i] = new WeaponUseButtonRelation { button = button, weapon_id = handlers[i].id };
		}
		return result;
	}

	/// <summary>
	/// The animator is skipped so that the panel's an field and the child's HideParent share one
	/// Animator. That Animator plays "main_panel_close", which ends with the hide event.
	/// </summary>
	static MITUITutorWindow HintPanel(string name)
	{
		var panel = Add<MITUITutorWindow>(UIObj(name, mCanvas), "animator");
		var animated = UIObj("Panel", panel.transform);
		animated.AddComponent<HideParent>().animator = panel.an = Anim(animated, ("main_panel_close", 0.3f, new[] { "OnHideAnimationFinished" }));
		panel.gameObject.SetActive(false);
		return panel;
	}

	/// <summary>
	/// Hangar tab: body level and enhancement buttons, the skins button.
	/// </summary>
	static void BuildHangar(MITUI ui, Transform grid)
	{
		// SkinButton adds every skin before the SkinnedButton. The price and level labels go
		// inside the button.
		ui.buttonBodyLevel = SkinButton(Btn(grid, "BuyNextBodyLevel", ui.BuyNextBodyLevel).gameObject);
		ui.labelBodyPrice = Label(ui.buttonBodyLevel.transform, "Price");
		ui.labelBodyLevel = Label(ui.buttonBodyLevel.transform, "Level");
		ui.labelNextBodyLevel = Label(ui.buttonBodyLevel.transform, "NextLevel");
		ui.buttonEnhanecement = SkinButton(Btn(grid, "BuyNextEnhanecement", ui.BuyNextEnhanecement).gameObject);
		var e = ui.buttonEnhanecement.transform;
		ui.labelEnhanecementLevel = Label(e, "Level");
		ui.labelEnhanecementNextLevel = Label(e, "NextLevel");
		ui.labelEnhanecementNote = Loc(e, "Note", "");
		ui.labelEnhanecementPriceSphere = Label(e, "PriceSphere");
		ui.labelEnhanecementPriceCrystal = Label(e, "PriceCrystal");
		ui.iconEnhanecementPriceSphere = UIObj("IconSphere", e);
		ui.iconEnhanecementPriceCrystal = UIObj("IconCrystal", e);
		// The skins button gets no handler here. BuildUpgradeWindows adds one once the skins
		// window exists.
		ui.buttonBodySkin = SkinButton(Btn(grid, "ShowSkins", null).gameObject);
	}

	/// <summary>
	/// Unlocks tab: the warp and prestige buttons.
	/// </summary>
	static void BuildUnlocks(MITUI ui, Transform grid)
	{
		var warp = Btn(grid, "Warp", null);
		// "button" and "notAllowedText" are skipped because the next lines assign the Btn button
		// and a localized label.
		ui.buttonWarp = Add<WarpButton>(warp.gameObject, "button", "notAllowedText");
		ui.buttonWarp.button = warp;
		ui.buttonWarp.notAllowedText = Loc(warp.transform, "NotAllowed", "WARP_NOT_ALLOWED");
		ui.buttonWarp.notAllowedText.replaces = new List<LocalizableTextReplaceItem>();
		var prestige = Btn(grid, "Prestige", null);
		// The confirm widget and the damage text are skipped. The widget is set at the end of this
		// method, and BuildProgress adds the text to it.
		ui.buttonPrestige = Add<PrestigeButton>(prestige.gameObject, "button", "PrestigeConfirmWidgetObjectWithAnim", "NotificationDamageText");
		ui.buttonPrestige.button = prestige;
		ui.buttonPrestige.CurrentDPSTextKey = "GOODS_PRESTIGE_CURRENT_DPS";
		ui.buttonPrestige.FutureDPSTextKey = "GOODS_PRESTIGE_FUTURE_DPS";
		ui.buttonPrestige.CurrentDPSText = Loc(prestige.transform, "CurrentDPS", "GOODS_PRESTIGE_CURRENT_DPS");
		ui.buttonPrestige.FutureDPSText = Loc(prestige.transform, "FutureDPS", "GOODS_PRESTIGE_FUTURE_DPS");
		ui.buttonPrestige.NotAllowedText = Loc(prestige.transform, "NotAllowed", "GOODS_PRESTIGE_NOT_READY");
		// Each prestige text starts with a single "%value%" replacement whose value is empty.
		foreach (var l in new[] { ui.buttonPrestige.CurrentDPSText, ui.buttonPrestige.FutureDPSText, ui.buttonPrestige.NotAllowedText })
			l.replaces = new List<LocalizableTextReplaceItem> { new LocalizableTextReplaceItem("%value%", "") };
		// The confirm widget hangs from the canvas, not the button, and starts hidden.
		var confirm = UIObj("PrestigeConfirm", mCanvas);
		Add<PrestigeConfirm>(confirm);
		confirm.SetActive(false);
		ui.buttonPrestige.PrestigeConfirmWidgetObjectWithAnim = confirm;
	}

	/// <summary>
	/// Warp window, warp charge unlock, prestige confirm and the idle reward window's buttons.
	/// </summary>
	static void BuildProgress(MITUI ui)
	{
		// The warp button opens the warp window in place of both panels; its enter button closes
		// it and enters the warp once the weapon requirement is met.
		var window = Add<WarpWindow>(UIObj("WarpWindow", mCanvas), "buttonEnter");
		// Listeners run in the order they were added: first CloseWindow, then the warp press.
		window.buttonEnter = Btn(window.transform, "EnterWarp", window.CloseWindow);
		window.buttonEnter.onClick.AddListener(ui.buttonWarp.OnButtonWarpPressed);
		window.buttonEnter.targetGraphic = window.buttonEnter.gameObject.AddComponent<Image>();
		Loc(window.buttonEnter.transform, "Text", "GOODS_WARP_ENTER");
		Btn(window.transform, "CloseWarpWindow", window.CloseWindow);
		window.gameObject.SetActive(false);
		// With the UI given, the warp button hides both panels before showing the window. The same
		// Button is returned, and it carries the skins added below.
		var warp = Opens(ui.buttonWarp.button, window.gameObject, ui);

		// Unavailable shows the level note, charging the countdown and the crystal unlock.
		var unlock = Btn(warp.transform, "BuyWarpUnlock", ui.buttonWarp.BuyWarpUnlock).gameObject;
		Loc(unlock.transform, "Text", "GOODS_WARP_UNLOCK");
		// notAllowedByLevelField is a Blank placeholder, so the level note becomes its child and
		// shows or hides with it.
		ui.buttonWarp.notAllowedText.transform.SetParent(ui.buttonWarp.notAllowedByLevelField.transform, false);
		// BuyInavailable shows the level note. UpgradeAvailable shows the unlock button, the
		// countdown and the unlock price. All of these start hidden.
		ShownBySkin(warp.gameObject, BoosterButtonSkinType.BuyInavailable, ui.buttonWarp.notAllowedByLevelField);
		ShownBySkin(warp.gameObject, BoosterButtonSkinType.UpgradeAvailable, unlock, ui.buttonWarp.cooldownTimeText.gameObject, ui.buttonWarp.unlockPriceText.gameObject);

		// The code shows the DPS texts by state; the level note sits in its own field.
		var prestige = ui.buttonPrestige;
		prestige.button.onClick.AddListener(prestige.OnButtonPrestigePressed);
		prestige.NotAllowedText.transform.SetParent(prestige.notAllowedByLevelField.transform, false);
		// Both DPS texts start hidden. The existing comment says the code shows them by state.
		prestige.CurrentDPSText.gameObject.SetActive(false);
		prestige.FutureDPSText.gameObject.SetActive(false);
		var confirm = prestige.PrestigeConfirmWidgetObjectWithAnim;
		Loc(confirm.transform, "Title", "PRESTIGE_CONFIRM_TITLE");
		// This is the field skipped in BuildUnlocks, now a label inside the confirm widget.
		prestige.NotificationDamageText = Label(confirm.transform, "Text");
		Loc(Btn(confirm.transform, "PrestigeRestart", ui.PrestigeRestart).transform, "Text", "PRESTIGE_CONFIRM_YES");
		// "No" only hides the widget and calls nothing else.
		Loc(Btn(confirm.transform, "ClosePrestigeConfirm", () => confirm.SetActive(false)).transform, "Text", "PRESTIGE_CONFIRM_NO");

		// Closing first lets the ad start: the open window holds a popup lock.
		var idle = ui.idleRewardWindow.transform;
		Loc(idle, "Title", "IDLE_REWARD_TITLE");
		// Taking the reward pays first and then destroys the window. The x2 button below runs the
		// other way round, as its comment explains.
		var take = Btn(idle, "GetMoneyForIdle", ui.GetMoneyForIdle);
		take.onClick.AddListener(ui.DestroyIdleRewardWindow);
		Loc(take.transform, "Text", "IDLE_REWARD_TAKE");
		var twice = Btn(idle, "ShowAdForX2Idle", ui.DestroyIdleRewardWindow);
		twice.onClick.AddListener(ui.ShowAdForX2Idle);
		Loc(twice.transform, "Text", "IDLE_REWARD_TAKE_X2");
	}

	/// <summary>
	/// A skin of the given type that shows the targets, hidden otherwise.
	/// </summary>
	static void ShownBySkin(GameObject go, BoosterButtonSkinType type, params GameObject[] targets)
	{
		// Each item sets its target active. The targets are hidden here, so only the matching skin
		// shows them.
		var skin = go.AddComponent<BoosterButtonSkin>();
		skin.type = type;
		skin.items = Array.ConvertAll(targets, t => new BoosterButtonSkinItem { type = BoosterButtonSkinItemType.SetActive, mSetActiveTarget = t, mSetActiveValue = true });
		foreach (GameObject t in targets)
			t.SetActive(false);
	}

	/// <summary>
	/// The weapon info and skins windows: each hides the top panel while open and has a close
	/// button; the hangar's skins button opens the skins window, whose items are copies of a
	/// prototype toggle.
	/// </summary>
	static void BuildUpgradeWindows(MITUI ui)
	{
		ui.weaponInfoWindow.objectsToHide.Add(ui.topPanel);
		Btn(ui.weaponInfoWindow.transform, "CloseWindow", ui.weaponInfoWindow.CloseWindow);

		// protoItem, btnBuy and textBtnBuy are skipped because they are built below. The container
		// is not skipped, so Blank fills it and the ToggleGroup goes onto it.
		var skins = Add<SkinsWindow>(UIObj("SkinsWindow", mCanvas), "protoItem", "btnBuy", "textBtnBuy");
		skins.objectsToHide.Add(ui.topPanel);
		skins.container.gameObject.AddComponent<ToggleGroup>();
		skins.btnBuy = Btn(skins.transform, "BuySelectedSkin", skins.BuySelectedSkin);
		skins.btnBuy.targetGraphic = skins.btnBuy.gameObject.AddComponent<Image>();
		skins.textBtnBuy = Label(skins.btnBuy.transform, "Text");
		Btn(skins.transform, "CloseWindow", skins.CloseWindow);
		var item = UIObj("SkinItem", skins.container);
		// The prototype's toggle is put in the container's group.
		item.AddComponent<Toggle>().group = skins.container.GetComponent<ToggleGroup>();
		skins.protoItem = Add<SkinsWindowItem>(item, "textBought");
		skins.protoItem.textBought = Loc(item.transform, "textBought", "SKINS_BOUGHT").textfield;
		// The prototype stays hidden, and the window starts hidden.
		item.SetActive(false);
		skins.gameObject.SetActive(false);
		// The skins button hides the upgrade panel before showing the window.
		ui.buttonBodySkin.GetComponent<Button>().onClick.AddListener(() => { ui.HideAndDisableUpgradePanel(); skins.gameObject.SetActive(true); });
		Loc(ui.buttonBodySkin.transform, "Text", "HANGAR_SKINS");
	}

	/// <summary>
	/// The skins are added before the SkinnedButton.
	/// </summary>
	static SkinnedButton SkinButton(GameObject go)
	{
		AddSkins(go);
		return go.AddComponent<SkinnedButton>();
	}

	/// <summary>
	/// One blank skin per skin type, so every ApplySkin call finds its skin.
	/// </summary>
	static void AddSkins(GameObject go)
	{
		// Enum.GetValues gives one skin for each skin type value, and every skin is blank.
		foreach (BoosterButtonSkinType type in Enum.GetValues(typeof(BoosterButtonSkinType)))
			go.AddComponent<BoosterButtonSkin>().type = type;
	}

	#endregion

	#region social

	/// <summary>
	/// The invite window: a pooled list of the invitable friends, shown once the list arrives.
	/// </summary>
	static void BuildInviteWindow(InviteWindow window)
	{
		Loc(window.transform, "Title", "INVITE_TITLE");
		Btn(window.transform, "Hide", window.Hide);
		var listObj = UIObj("itemsList", window.transform);
		var list = listObj.AddComponent<InviteWindowItemsList>();
		list.scrollRect = listObj.AddComponent<ScrollRect>();
		list.scrollRect.content = (RectTransform)UIObj("Content", listObj.transform).transform;
		// The item prefab is the one SocialPrefabs makes during BuildPrefabs, so this load follows
		// that run.
		list.elementPrefab = Resources.Load<InviteWindowItem>("Prefabs/GUI/InviteWindowItem");
		// The list starts hidden.
		listObj.SetActive(false);
		window.itemsList = list;
	}

	/// <summary>
	/// A row of the invite list (the whole row is its invite button) and the friend marker on the map.
	/// </summary>
	static void SocialPrefabs()
	{
		// The whole row is a Button whose click goes to the item's invite handler. The avatar and
		// label are children.
		var row = Prefab("Prefabs/GUI/InviteWindowItem", true);
		var button = row.AddComponent<Button>();
		var item = Add<InviteWindowItem>(row);
		item.imageAvatar = Add<ImageWithPreloader>(UIObj("imageAvatar", row.transform));
		item.labelInvite = Loc(row.transform, "labelInvite", "BTN_INVITE");
		button.onClick.AddListener(item.OnBtnInvitePressed);

		Add<MapWindowFriendItem>(Prefab("Prefabs/MapFriend", true));
	}

	/// <summary>
	/// The options window's login panel, and the player's panel with avatar, name and logout.
	/// </summary>
	static void SocialOptions(OptionsWindow options)
	{
		// Called from BuildWindows before Blank(options), so the panels and labels set here count
		// as filled and get no placeholders.
		options.panelSocialLogin = UIObj("panelSocialLogin", options.transform);
		Loc(Btn(options.panelSocialLogin.transform, "OnBtnSocialLogin", options.OnBtnSocialLogin).transform, "Text", "OPTIONS_LOGIN");
		options.panelUserInfo = UIObj("panelUserInfo", options.transform);
		options.imageAvatar = Add<ImageWithPreloader>(UIObj("imageAvatar", options.panelUserInfo.transform));
		options.labelPlayerName = Label(options.panelUserInfo.transform, "labelPlayerName");
		Loc(Btn(options.panelUserInfo.transform, "OnBtnSocialLogout", options.OnBtnSocialLogout).transform, "Text", "OPTIONS_LOGOUT");
	}

	/// <summary>
	/// The map's login panel, the player's panel with the invite button, and the friends' markers
	/// that scroll with the level marks.
	/// </summary>
	static void SocialMap(MapWindow map)
	{
		// Needs map.content, which WindowPrefabs sets before calling this, because the friends
		// container goes inside it.
		var social = map.gameObject.AddComponent<MapWindowSocialController>();
		social.panelLogin = UIObj("panelLogin", map.transform);
		social.buttonLogin = Btn(social.panelLogin.transform, "OnButonLoginPressed", social.OnButonLoginPressed);
		Loc(social.buttonLogin.transform, "Text", "OPTIONS_LOGIN");
		social.panelUserInfo = UIObj("panelUserInfo", map.transform);
		social.imageAvatar = UIObj("imageAvatar", social.panelUserInfo.transform).AddComponent<Image>();
		social.labelPlayerName = Label(social.panelUserInfo.transform, "labelPlayerName");
		Loc(Btn(social.panelUserInfo.transform, "OnBtnInvitePressed", social.OnBtnInvitePressed).transform, "Text", "BTN_INVITE");
		social.friendsContainer = UIObj("friendsContainer", map.content).transform;
	}

	#endregion

	#region services

	/// <summary>
	/// The shop window with its crystal panel, the buttons and hide clips of the money-mob and
	/// purchase windows and the purchase tracker the billing reports to.
	/// </summary>
	static void BuildServices(GameObject services)
	{
		var ui = mCanvas.GetComponent<MITUI>();
		// The tracker gets its own root object.
		Obj("FBTracker").AddComponent<CyroNor.Analytics.FBTracker>();

		var shop = UIObj("IAPWindow", mCanvas);
		var iap = shop.AddComponent<IAPWindow>();
		Loc(shop.transform, "Title", "GOODS_MARKET");
		iap.txtMoneyGold = Label(UIObj("Gold", shop.transform).transform, "Value");
		iap.txtMoneySphere = Label(UIObj("Spheres", shop.transform).transform, "Value");
		iap.txtMoneyCrystal = Label(UIObj("Crystals", shop.transform).transform, "Value");
		// Six packs per currency. The arrays are sized before the loop fills them through the out
		// parameters.
		iap.txtGoldPrice = new Text[6]; iap.txtGoldCount = new Text[6]; iap.txtGoldProfit = new Text[6];
		iap.txtSpherePrice = new Text[6]; iap.txtSphereCount = new Text[6]; iap.txtSphereProfit = new Text[6];
		iap.txtCrystalPrice = new Text[6]; iap.txtCrystalCount = new Text[6]; iap.txtCrystalProfit = new Text[6];
		for (int i = 0; i < 6; i++)
		{
			// Copies the pack number per iteration, so each lambda buys its own pack. The third
			// pass, i = 2, wires BuyGold(3).
			int n = i + 1;
			// ShopItem writes the Price and Count labels into the arrays and returns the button
			// transform, under which the Profit label is added.
			iap.txtGoldProfit[i] = Label(ShopItem(Btn(shop.transform, "BuyGold" + n, () => iap.BuyGold(n)), out iap.txtGoldPrice[i], out iap.txtGoldCount[i]), "Profit");
			iap.txtSphereProfit[i] = Label(ShopItem(Btn(shop.transform, "BuySphere" + n, () => iap.BuySphere(n)), out iap.txtSpherePrice[i], out iap.txtSphereCount[i]), "Profit");
			iap.txtCrystalProfit[i] = Label(ShopItem(Btn(shop.transform, "BuyCrystal" + n, () => iap.BuyCrystal(n)), out iap.txtCrystalPrice[i], out iap.txtCrystalCount[i]), "Profit");
		}
		var panel = UIObj("IAPPanel", shop.transform).AddComponent<IAPPanel>();
		// The panel holds three crystal packs. Its profit texts are localized, with empty keys and
		// replace lists.
		panel.txtCrystalPrice = new Text[3]; panel.txtCrystalCount = new Text[3]; panel.txtCrystalProfit = new LocalizableText[3];
		for (int i = 0; i < 3; i++)
		{
			int n = i + 1;
			panel.txtCrystalProfit[i] = Loc(ShopItem(Btn(panel.transform, "BuyCrystal" + n, () => panel.BuyCrystal(n)), out panel.txtCrystalPrice[i], out panel.txtCrystalCount[i]), "Profit", "");
			panel.txtCrystalProfit[i].replaces = new List<LocalizableTextReplaceItem>();
		}
		Btn(shop.transform, "CloseWindow", iap.CloseWindow);
		shop.SetActive(false);
		// The opener sits in the top panel and hides both panels first.
		Opener(ui.topPanel.transform, "ShowIAPWindow", shop, ui);

		// Watching closes the offer; closing it rejects the offer.
		var mob = ui.windowMoneyAd;
		// The animator is the AutoHide child's. ShowAd runs first, then the close clip plays, and
		// its end event hides the window.
		mob.animator = AutoHide(mob.gameObject, 0.3f, "main_panel_close");
		Btn(mob.transform, "ShowAd", ui.ShowAd).onClick.AddListener(() => mob.animator.Play("main_panel_close"));
		Btn(mob.transform, "Hide", mob.Hide);

		var congrat = ui.IAPCongratWindow;
		Loc(congrat.transform, "Header", "IAP_CONGRATULATIONS_HEADER");
		congrat.animator = AutoHide(congrat.gameObject, 0.3f, "main_panel_close");
		// Closing plays the same clip, so the window goes away when the clip's hide event fires.
		Btn(congrat.transform, "Close", () => congrat.animator.Play("main_panel_close"));
	}

	/// <summary>
	/// A pack's price and count labels on its buy button.
	/// </summary>
	static Transform ShopItem(Button b, out Text price, out Text count)
	{
		// Returns the button's transform, so the caller can add its profit label beside the price
		// and count labels.
		price = Label(b.transform, "Price");
		count = Label(b.transform, "Count");
		return b.transform;
	}

	#endregion

	#region windows

	/// <summary>
	/// Levels of each achievement badge (badge ids 1..15), as the achievements window lays them out.
	/// </summary>
	static readonly int[] sBadgeLevels = { 1, 1, 1, 1, 2, 1, 1, 3, 1, 2, 1, 1, 2, 2, 2 };

	/// <summary>
	/// The windows a player opens: options with language and stats, achievements, map, currency
	/// converter and cheats; the "new" marks of the bottom tabs.
	/// </summary>
	static void BuildWindows()
	{
		// Runs last among the builders. It reads the canvas MITUI, the booster toggles' attention
		// children and the Services object made by Build.
		var ui = mCanvas.GetComponent<MITUI>();
		var top = ui.topPanel.transform;
		Obj("AchievementsController").AddComponent<AchievementsController>();
		Loc(ui.achievementNotification.transform, "Title", "ACHIEVEMENT_REACHED");
		// Find depends on the AttentionOn and AttentionOff names that NotifyItem gave each tab
		// toggle.
		foreach (Toggle tab in ui.boosterButtons)
			foreach (string mark in new[] { "AttentionOn", "AttentionOff" })
				Label(tab.transform.Find(mark), "Mark", "!");

		// Options, in place of the top and upgrade panels; language and stats open over it.
		var optionsObj = Window("OptionsWindow", "OPTIONS_TITLE");
		var options = optionsObj.AddComponent<OptionsWindow>();
		// The version label sits inside a button, and the caption goes on that button, the label's
		// parent.
		options.textVersion = Label(Btn(optionsObj.transform, "OnVersionClick", options.OnVersionClick).transform, "Version");
		Loc(options.textVersion.transform.parent, "Caption", "OPTIONS_VERSION");
		SocialOptions(options);
		Blank(options);
		// Sound, music and notifications start on.
		options.btnSound.isOn = options.btnMusic.isOn = options.btnNotifications.isOn = true;
		options.btnSound.onValueChanged.AddListener(options.SetSoundEnabled);
		options.btnMusic.onValueChanged.AddListener(options.SetMusicEnabled);
		// These handlers take no argument, so lambdas drop the toggle's bool.
		options.btnScreenSleep.onValueChanged.AddListener(on => options.OnToggleScreenSleep());
		options.btnNotifications.onValueChanged.AddListener(on => options.OnToggleNotifications());
		var toggles = new[] { options.btnSound, options.btnMusic, options.btnTutorial, options.btnScreenSleep, options.btnNotifications };
		string[] keys = { "OPTIONS_SOUND", "OPTIONS_MUSIC", "OPTIONS_TUTORIAL", "OPTIONS_SCREEN_SLEEP", "OPTIONS_NOTIFICATIONS" };
		for (int i = 0; i < toggles.Length; i++)
			Loc(toggles[i].transform, "Label", keys[i]);
		Btn(optionsObj.transform, "OpenSiteCyroNor", options.OpenSiteCyroNor);
		Btn(optionsObj.transform, "OpenSiteCastle", options.OpenSiteCastle);
		Btn(optionsObj.transform, "OpenSiteVKGames", options.OpenSiteVKGames);
		Btn(optionsObj.transform, "OpenSiteVKGroup", options.OpenSiteVKGroup);
		// Looks up the Services object by name, so it depends on the name given in Build.
		var saver = GameObject.Find("Services").GetComponent<CloudSaver>();
		Loc(Btn(optionsObj.transform, "SaveGame", saver.SaveGame).transform, "Text", "OPTIONS_CLOUD_SAVE");
		Loc(Btn(optionsObj.transform, "LoadGame", saver.LoadGame).transform, "Text", "OPTIONS_CLOUD_LOAD");
		Close(optionsObj, options.CloseWindow);
		// Opening the options window hides the top and upgrade panels.
		Loc(Opener(top, "ShowOptions", optionsObj, ui).transform, "Text", "OPTIONS_TITLE");

		var languageObj = Window("LanguageWindow", "LANGUAGE_TITLE");
		var language = languageObj.AddComponent<LanguageWindow>();
		foreach (string code in new[] { "en", "ru" })
		{
			// The foreach variable is fresh on each pass, so each button sets its own locale code.
			var b = Btn(languageObj.transform, "SetLocale_" + code, () => language.SetLocale(code));
			b.gameObject.AddComponent<LanguageWindowButton>().locale = code;
			Loc(b.transform, "Text", "LANGUAGE_" + code.ToUpper());
		}
		Close(languageObj, language.CloseWindow);
		// No UI is given, because the options window it opens from already hid the panels.
		Loc(Opener(optionsObj.transform, "ShowLanguage", languageObj).transform, "Text", "OPTIONS_LANGUAGE");

		var statsObj = Window("StatsWindow", "STATS_TITLE");
		var stats = statsObj.AddComponent<StatsWindow>();
		// The taps count label sits inside a button. Blank then fills the other stat labels, which
		// get captions below.
		stats.txtTapsCount = Label(Btn(statsObj.transform, "OnTxtTapsCountClick", stats.OnTxtTapsCountClick).transform, "txtTapsCount");
		Blank(stats);
		var values = new[] { stats.txtTapsCount, stats.txtTotalPlayTime, stats.txtUpgradesCount, stats.txtPassedLevels, stats.txtIdleTime };
		keys = new[] { "STATS_TAPS", "STATS_PLAY_TIME", "STATS_UPGRADES", "STATS_LEVELS", "STATS_IDLE_TIME" };
		for (int i = 0; i < values.Length; i++)
			Loc(values[i].transform, "Caption", keys[i]);
		Close(statsObj, stats.CloseWindow);
		var showStats = Opener(optionsObj.transform, "OnStatsClick", statsObj);
		// Added after the opener's listener, so the window shows before OnStatsClick runs.
		showStats.onClick.AddListener(options.OnStatsClick);
		Loc(showStats.transform, "Text", "OPTIONS_STATS");

		// Cheats: the button the hidden click sequence shows, and the panel's actions.
		var cheatButton = Btn(optionsObj.transform, "ToggleCheats", null);
		var toggleCheats = cheatButton.gameObject.AddComponent<CheatButton>();
		toggleCheats.obj = ui.cheatPanel;
		cheatButton.onClick.AddListener(toggleCheats.ToggleCheats);
		Loc(cheatButton.transform, "Text", "CHEATS_TITLE");
		// The cheat button starts hidden.
		cheatButton.gameObject.SetActive(false);
		// Fills the buttonShowPanel field skipped in BuildUI.
		ui.cheatPanel.GetComponent<CheatsPanel>().buttonShowPanel = cheatButton.gameObject;
		Loc(ui.cheatPanel.transform, "Title", "CHEATS_TITLE");
		var cheats = new (string name, string text, UnityEngine.Events.UnityAction action)[]
		{
			("CheatAddMoneyGold", "Gold", ui.CheatAddMoneyGold),
			("CheatAddMoneySphere", "Spheres", ui.CheatAddMoneySphere),
			("CheatAddMoneyCrystal", "Crystals", ui.CheatAddMoneyCrystal),
			("CheatIdleReward", "Idle 1 h", () => ui.CheatIdleReward(3600f)),
			("CheatRechargeAllWeapons", "Recharge", ui.CheatRechargeAllWeapons),
			("GoToLevel", "Level 5", () => ui.GoToLevel(5)),
			("GoToNextLevel", "Next level", ui.GoToNextLevel),
			("SetLocation", "Location 2", () => ui.SetLocation(2)),
			("ResetSavedState", "Reset", ui.ResetSavedState),
			("ShowCheatsPanel", "Close", ui.ShowCheatsPanel),
		};
		// The cheat buttons get plain, unlocalized labels.
		foreach (var c in cheats)
			Label(Btn(ui.cheatPanel.transform, c.name, c.action).transform, "Text", c.text);

		// Achievements, from the unlocks tab in place of both panels: one toggle per badge.
		var achievementsObj = Window("AchievementsWindow", "ACHIEVEMENTS_TITLE");
		var achievements = Add<AchievementsWindow>(achievementsObj);
		var group = UIObj("Badges", achievementsObj.transform).AddComponent<ToggleGroup>();
		achievements.badges = new List<AchievementBadge>();
		// One badge per level of each id. Id 8 has 3 levels, giving Badge_8_1 to Badge_8_3, and
		// the 15 ids give 22 badges in all.
		for (int id = 1; id <= sBadgeLevels.Length; id++)
			for (int level = 1; level <= sBadgeLevels[id - 1]; level++)
			{
				var badge = Badge(UIObj("Badge_" + id + "_" + level, group.transform), id, level);
				var toggle = badge.gameObject.AddComponent<Toggle>();
				toggle.group = group;
				// Every toggle change refreshes the description, including a toggle switching off.
				toggle.onValueChanged.AddListener(on => achievements.UpdateDescription());
				var fresh = UIObj("New", badge.transform);
				Label(fresh.transform, "Mark", "!");
				fresh.SetActive(false);
				// The Ferrum skin has no items and changes nothing. The Gold skin shows the "New"
				// mark.
				badge.gameObject.AddComponent<BoosterButtonSkin>().type = BoosterButtonSkinType.Ferrum;
				var gold = badge.gameObject.AddComponent<BoosterButtonSkin>();
				gold.type = BoosterButtonSkinType.Gold;
				gold.items = new[] { new BoosterButtonSkinItem { type = BoosterButtonSkinItemType.SetActive, mSetActiveTarget = fresh, mSetActiveValue = true } };
				badge.gameObject.AddComponent<SkinnedButton>();
				achievements.badges.Add(badge);
			}
		Close(achievementsObj, achievements.CloseWindow);
		// The opener sits in the unlocks tab's Grid and hides both panels first.
		Loc(Opener(ui.boosterTabs[2].Find("Grid"), "ShowAchievements", achievementsObj, ui).transform, "Text", "GOODS_ACHIEVEMENTS");

		Loc(Btn(top, "ShowMap", ui.ShowMap).transform, "Text", "MAP_TITLE");

		// Currency converter, from the top panel.
		var converterObj = Window("MoneyConverter", "CONVERTER_TITLE");
		var converter = Add<MoneyConverter>(converterObj);
		// These five arrays line up by index, so entry i of each belongs to the same conversion.
		var sliders = new[] { converter.sliderCrystalToGold, converter.sliderCrystalToSphere, converter.sliderSphereToGold };
		var buttons = new[] { converter.buttonCrystalToGold, converter.buttonCrystalToSphere, converter.buttonSphereToGold };
		var changes = new UnityEngine.Events.UnityAction[] { converter.OnSliderCrystalToGoldChange, converter.OnSliderCrystalToSphereChange, converter.OnSliderSphereToGoldChange };
		var clicks = new UnityEngine.Events.UnityAction[] { converter.OnButtonCrystalToGoldClick, converter.OnButtonCrystalToSphereClick, converter.OnButtonSphereToGoldClick };
		keys = new[] { "CONVERTER_CRYSTALS_TO_GOLD", "CONVERTER_CRYSTALS_TO_SPHERES", "CONVERTER_SPHERES_TO_GOLD" };
		for (int i = 0; i < sliders.Length; i++)
		{
			// Copies the handler per pass. The lambda would otherwise read changes[i] after the
			// loop, when i is 3 and past the end.
			var change = changes[i];
			sliders[i].wholeNumbers = true;
			sliders[i].onValueChanged.AddListener(v => change());
			buttons[i].onClick.AddListener(clicks[i]);
			Loc(sliders[i].transform, "Caption", keys[i]);
			Loc(buttons[i].transform, "Text", "CONVERTER_BTN_CONVERT");
		}
		// Closing only deactivates the converter. Its opener hid no panels, so there are none to
		// bring back.
		Close(converterObj, () => converterObj.SetActive(false));
		Loc(Opener(top, "ShowMoneyConverter", converterObj).transform, "Text", "GOODS_MARKET_CONVERTER");
	}

	/// <summary>
	/// Starts hidden, with a localized "Title" child.
	/// </summary>
	static GameObject Window(string name, string title)
	{
		var go = UIObj(name, mCanvas);
		Loc(go.transform, "Title", title);
		go.SetActive(false);
		return go;
	}

	/// <summary>
	/// A button that shows the window; given the UI, it first hides the top and upgrade panels,
	/// which the window's CloseWindow brings back.
	/// </summary>
	static Button Opener(Transform parent, string name, GameObject window, MITUI hidePanels = null)
	{
		return Opens(Btn(parent, name, null), window, hidePanels);
	}

	/// <summary>
	/// Listeners run in order: hide the upgrade panel, hide the top panel, then show the window.
	/// </summary>
	static Button Opens(Button b, GameObject window, MITUI hidePanels = null)
	{
		if (hidePanels != null)
		{
			b.onClick.AddListener(hidePanels.HideAndDisableUpgradePanel);
			b.onClick.AddListener(hidePanels.HideTopPanel);
		}
		b.onClick.AddListener(() => window.SetActive(true));
		return b;
	}

	static void Close(GameObject window, UnityEngine.Events.UnityAction action)
	{
		Loc(Btn(window.transform, "CloseWindow", action).transform, "Text", "BTN_CLOSE");
	}

	/// <summary>
	/// A badge with a skin per level: level 0 shows it unreached, the others light "Reached".
	/// </summary>
	static AchievementBadge Badge(GameObject go, int id, int level)
	{
		// Four skins for levels 0 to 3 toggle one "Reached" child. For example, the level 2 skin
		// sets it active and the level 0 skin hides it.
		var reached = UIObj("Reached", go.transform);
		reached.SetActive(false);
		for (int i = 0; i < 4; i++)
		{
			var skin = go.AddComponent<AchievementSkin>();
			skin.level = i;
			skin.items = new[] { new BoosterButtonSkinItem { type = BoosterButtonSkinItemType.SetActive, mSetActiveTarget = reached, mSetActiveValue = i > 0 } };
		}
		var badge = go.AddComponent<AchievementBadge>();
		badge.badge_id = id;
		badge.badge_level = level;
		return badge;
	}

	/// <summary>
	/// The badge of each achievement for its notification, and the map window: level marks from
	/// 1 to 255, the aircraft with its bodies, a close button and its social part.
	/// </summary>
	static void WindowPrefabs()
	{
		// One notification prefab per badge id at "Prefabs/GUI/Achievements/" plus the id, each
		// built at level 1.
		for (int id = 1; id <= sBadgeLevels.Length; id++)
			Badge(Prefab("Prefabs/GUI/Achievements/" + id, true), id, 1);

		var map = Prefab("Prefabs/MapWindow", true).AddComponent<MapWindow>();
		Loc(map.transform, "Title", "MAP_TITLE");
		map.contentCamera = UIObj("ContentCamera", map.transform).AddComponent<Camera>();
		map.content = UIObj("Content", map.transform).transform;
		map.layout = UIObj("Levels", map.content).AddComponent<VerticalLayoutGroup>();
		// The steps are 0, 25 and so on up to 250, giving 11 marks. The 0 step becomes Level_1 at
		// y = 100, and the rest sit at level times 100, so Level_250 is at y = 25000. The first
		// mark is minItem and the last is maxItem, matching maxItemLevel 250.
		for (int level = 0; level <= 255; level += 25)
		{
			var mark = UIObj("Level_" + Math.Max(level, 1), map.layout.transform);
			mark.transform.localPosition = new Vector3(0f, Math.Max(level, 1) * 100f, 0f);
			Label(mark.transform, "Number", Math.Max(level, 1).ToString());
			if (level == 0)
				map.minItem = mark.transform;
			map.maxItem = mark.transform;
		}
		map.maxItemLevel = 250;
		map.aircraft = UIObj("Aircraft", map.content).transform;
		map.bodies = new List<GameObject>();
		for (int i = 0; i < 3; i++)
			map.bodies.Add(UIObj("Body_" + (i + 1), map.aircraft));
		SocialMap(map);
		var close = Btn(map.transform, "CloseWindow", null);
		// The close button calls the HideParent handler on its own object directly, with no clip.
		close.onClick.AddListener(close.gameObject.AddComponent<HideParent>().OnHideAnimationFinished);
		Loc(close.transform, "Text", "BTN_CLOSE");
	}

	#endregion

	#region prefabs

	/// <summary>
	/// Each effect's path is its own Resources path. Only the explosion effect has a stop sound,
	/// "coin".
	/// </summary>
	static void BuildPrefabs()
	{
		foreach (string name in new[] { "hit", "explosion", "muzzle", "trail" })
		{
			var effect = Prefab("Prefabs/Effects/" + name).AddComponent<MITEffect>();
			effect.path = "Prefabs/Effects/" + name;
			effect.particles = effect.gameObject.AddComponent<ParticleSystem>();
			effect.lifeTime = new MITClampedValue(0.5f);
			effect.stopSound = name == "explosion" ? "coin" : "";
		}

		// Shell speeds are 40 for bullets, 25 for the missile and 20 for the impulse wave. The
		// laser ray and pulse wave have speed 0.
		Shell<MITShell>("gun_1", MITShell.ShellType.Bullet, 40f);
		Shell<MITShell>("gun_2", MITShell.ShellType.Bullet, 40f);
		Shell<MITMissile>("rocket_1", MITShell.ShellType.Missile, 25f);
		Shell<MITWaveShell>("impulse_1", MITShell.ShellType.Wave, 20f);
		var laser = Shell<MITLaserRay>("laser_1", MITShell.ShellType.Laser, 0f);
		// The laser gets its line renderer, a hit effect point, an extra particle system, and an
		// end point 10 units up. Its length is capped at 40.
		laser.lineRenderer = laser.gameObject.AddComponent<LineRenderer>();
		laser.lineRenderer.sharedMaterial = new Material { name = "Laser" };
		laser.hitEffectObject = Obj("hitEffect", laser.transform).transform;
		laser.additionalEffect = Obj("additionalEffect", laser.transform).AddComponent<ParticleSystem>();
		Obj("endPoint", laser.transform, 0f, 10f);
		laser.maxLength = 40f;
		Shell<MITPulseWave>("wave_1", MITShell.ShellType.Wave, 0f).gameObject.AddComponent<ParticleSystem>();

		// The first character of each name picks the level folder, so "2_boss" becomes
		// "Prefabs/Enemies/Level_2/2_boss".
		foreach (var e in new[] { "1_drone", "1_fighter", "1_boss", "1_money_enemy", "2_drone", "2_interceptor", "2_boss", "3_gunship", "3_bomber", "3_superboss", "0_warp_orb", "0_warp_crystal", "0_warp_boss" })
			Enemy(e);

		Coin("Prefabs/Coins/Coin", false);
		Coin("Prefabs/Spheres/Sphere", true);

		// Each transition gets a 1 s clip in the default state that ends with
		// SetReadyAnimationEvent.
		foreach (string name in new[] { "Transition_Warp", "Transition_LeaveWarp", "Transition_Loc_2", "Transition_Loc_3", "Transition_Loc_4", "Transition_Loc_5" })
		{
			var transition = Prefab("Prefabs/ChangeLocation/" + name, true).AddComponent<Lev_Transition>();
			transition.animator = Anim(transition.gameObject, ("", 1f, new[] { "SetReadyAnimationEvent" }));
		}

		var indicator = Prefab("Prefabs/GUI/EnemyIndicator", true);
		var image = UIObj("image", indicator.transform).AddComponent<Image>();
		var mark = indicator.AddComponent<MITUIEnemyIndicator>();
		mark.image = image;
		mark.frames = new[] { Sprite.Blank("indicator_near"), Sprite.Blank("indicator_far") };
		mark.bossImage = Sprite.Blank("indicator_boss");

		Prefab("Prefabs/GUI/Test/HPText").AddComponent<TextMesh>();
		Prefab("Prefabs/GUI/Preloader", true);

		BoosterPanel("Prefabs/GUI/MainWeaponBooster");
		BoosterPanel("Prefabs/GUI/WeaponBooster");
		BoosterPanel("Prefabs/GUI/SuperWeaponBooster");
		// These icons are registered as blank sprites under the weapon icons path.
		foreach (string icon in new[] { "icon_main_gun", "icon_auto_cannon", "icon_missiles", "icon_impulse_gun", "icon_super_laser", "icon_super_wave", "icon_money_mult", "icon_recharge_accelerator", "icon_damage_mult", "icon_money_storm" })
			Resources.Register("Prefabs/GUI/Sprites/WeaponIcons/WeaponIcons/" + icon, Sprite.Blank(icon));
		// These run last and use the same Prefab helper. WindowPrefabs also builds the map's
		// social part.
		BuildUpgradePrefabs();
		SocialPrefabs();
		WindowPrefabs();
	}

	static T Shell<T>(string name, MITShell.ShellType type, float speed) where T : MITShell
	{
		// T picks the shell behaviour. The path stored on the shell is its own Resources path.
		var shell = Prefab("Prefabs/Shells/" + name).AddComponent<T>();
		shell.path = "Prefabs/Shells/" + name;
		shell.shellType = type;
		shell.speed = speed;
		shell.hitEffect = "hit";
		shell.muzzleEffect = "muzzle";
		shell.hitSound = "hit";
		shell.trailPoint = Obj("trailPoint", shell.transform).transform;
		return shell;
	}

	/// <summary>
	/// An enemy prefab: its path is its own Resources path, its damage regions sit under "regions".
	/// </summary>
	static void Enemy(string name)
	{
		// name[0] is a char, so the concatenation adds the digit itself.
		string path = "Prefabs/Enemies/Level_" + name[0] + "/" + name;
		var go = Prefab(path);
		// Any name containing "boss", including "superboss" and "0_warp_boss", counts as a boss.
		bool boss = name.Contains("boss");
		var regions = Obj("regions", go.transform);
		for (int i = 0; i < (boss ? 3 : 1); i++)
			Obj("region_" + (i + 1), regions.transform, (i - (boss ? 1 : 0)) * 1.5f).AddComponent<MITDamagableRegion>().radius = 1.5f;
		var enemy = go.AddComponent<MITEnemy>();
		enemy.path = path;
		enemy.destroyEffect = "explosion";
		enemy.destroySound = "explosion";
		enemy.HPBar = new List<Transform> { Obj("HPBar", go.transform, 0f, 2f).transform };
		Obj("Model", go.transform).AddComponent<MeshRenderer>();
		// Only the superboss gets a death clip, which ends with OnDeathAnimationFinished.
		if (name.Contains("superboss"))
			Anim(go, ("Die", 1f, new[] { "OnDeathAnimationFinished" }));
	}

	static void Coin(string path, bool sphere)
	{
		var coin = Prefab(path).AddComponent<MITCoin>();
		coin.isSphere = sphere;
		coin.particle = coin.gameObject.AddComponent<ParticleSystem>();
		// The size curve stays at 1 throughout. The fly curve goes linearly from 0 to 1.
		coin.sizeAnimation = AnimationCurve.Linear(0f, 1f, 1f, 1f);
		coin.flyAnimation = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		coin.harvestingTime = new MITClampedValue(1f);
		coin.delay = new MITClampedValue(0.2f, 0.3f, 0.5f);
		coin.minSize = 0.5f;
		coin.maxSize = 1f;
	}

	/// <summary>
	/// A weapon card; its buttons get their handlers from MITUIBoosterPanel.Init.
	/// </summary>
	static void BoosterPanel(string path)
	{
		var go = Prefab(path, true);
		go.AddComponent<Button>();
		AddSkins(go);
		// myRectTransform, animator and booster are skipped. Blank fills the multiplier buttons,
		// their price and delta texts, and the other placeholders, which the lines below reparent.
		var panel = Add<MITUIBoosterPanel>(go, "myRectTransform", "animator", "booster");
		foreach (Component c in new Component[] { panel.multiplierButton10, panel.multiplierButton100 })
			c.transform.SetParent(panel.multiplierButtons, false);
		foreach (Text t in new[] { panel.price10xText, panel.delta10xText })
			t.transform.SetParent(panel.multiplierButton10.transform, false);
		foreach (Text t in new[] { panel.price100xText, panel.delta100xText })
			t.transform.SetParent(panel.multiplierButton100.transform, false);
		// The multiplier group starts hidden.
		panel.multiplierButtons.gameObject.SetActive(false);
		Loc(panel.multiplierButton10.transform, "Text", "PANEL_UPGRADES_X10");
		Loc(panel.multiplierButton100.transform, "Text", "PANEL_UPGRADES_X25");
		panel.nameText = Loc(go.transform, "Name", "");
		panel.levelUpDescriptionText = Loc(go.transform, "LevelUpDescription", "");
		panel.buttonText = Loc(panel.button.transform, "Text", "PANEL_UPGRADES_BUY");
		panel.weaponIcon.gameObject.AddComponent<Button>();
		// Six rank sprites, all blank.
		panel.weaponRanks = new[] { Sprite.Blank("rank_1"), Sprite.Blank("rank_2"), Sprite.Blank("rank_3"), Sprite.Blank("rank_4"), Sprite.Blank("rank_5"), Sprite.Blank("rank_6") };
	}

	/// <summary>
	/// The previews the weapon info and skins windows put in the world (far to the side, so their
	/// shells leave the screen at once), the skin icons and the blank skin textures.
	/// </summary>
	static void BuildUpgradePrefabs()
	{
		// The preview is placed at x = 1000, away from the game world.
		var preview = Prefab("Prefabs/WeaponInfoWindowAircraft").AddComponent<WeaponInfoWindowAircraft>();
		preview.transform.position = new Vector3(1000f, 0f, 0f);
		preview.airCraftModel = Obj("Aircraft", preview.transform).transform;
		var bodies = Obj("Bodies", preview.airCraftModel);
		// Three bodies, each with a y offset of 0.
		for (int i = 0; i < 3; i++)
		{
			preview.bodies.Add(Obj("Body_" + (i + 1), bodies.transform));
			preview.yPosByBody.Add(0f);
		}
		// The preview has the same weapon ids as sWeapons, but each gun gets one shoot point and
		// its unit gets no type.
		foreach (var w in sWeapons)
		{
			var gun = Obj("Weapon_" + w.id, preview.airCraftModel).AddComponent<MITGun>();
			gun.id = w.id;
			gun.drawGizmos = false;
			gun.shootPoints.Add(Obj("ShootPoint_1", gun.transform, 0f, 1.5f).transform);
			preview.weapons.Add(new MITBoosterUnit { id = w.id, gun = gun });
		}
		Obj("Model", Prefab("Prefabs/SkinsWindowAircraft").transform).AddComponent<MeshRenderer>();
		foreach (string icon in new[] { "skin_icon_default", "skin_icon_crimson", "skin_icon_stealth" })
			Resources.Register("Prefabs/GUI/Sprites/SkinIcons/SkinIcons/" + icon, Sprite.Blank(icon));
		foreach (string texture in new[] { "Default_Skin", "Crimson_Skin", "Stealth_Skin" })
			Resources.Register("PlaneSkins/" + texture, new Texture2D(4, 4) { name = texture });
	}

	#endregion
}
