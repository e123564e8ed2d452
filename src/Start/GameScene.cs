using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using HedgehogTeam.EasyTouch;
using CyroNor.TapOdyssey;

/// <summary>
/// Builds the "Game" scene as the scene file would hold it: the game's objects with their
/// serialized fields, and the prefabs it loads from Resources. Art is blank.
/// </summary>
public static class GameScene
{
	static Transform mCanvas;

	public static void Build()
	{
		if (!Resources.IsRegistered("Prefabs/Coins/Coin"))
			BuildPrefabs();

		var services = Obj("Services");
		services.AddComponent<SpreadsheetEntity>();
		services.AddComponent<LSDPoolManager>();
		services.AddComponent<FPSCounter>();
		services.AddComponent<EasyTouch>();
		BuildSound(services);
		BuildEffects(services);

		BuildWorld();
		BuildUI();

		var controller = Obj("GameController").AddComponent<MITGameController>();
		controller.player = MITPlayer.instance;
		controller.enemySpawner = MITSpawner.instance;
	}

	#region helpers

	static GameObject Obj(string name, Transform parent = null, float x = 0f, float y = 0f, float z = 0f)
	{
		var go = new GameObject(name);
		if (parent != null)
			go.transform.SetParent(parent, false);
		go.transform.localPosition = new Vector3(x, y, z);
		return go;
	}

	static GameObject UIObj(string name, Transform parent)
	{
		var go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent, false);
		return go;
	}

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
		bool ui = c.transform is RectTransform;
		for (Type t = c.GetType(); t != null && t.Assembly == typeof(GameScene).Assembly; t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				Type ft = f.FieldType;
				if (Array.IndexOf(skip, f.Name) >= 0 || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.IsStatic)
					continue;
				if (ft != typeof(GameObject) && !(typeof(Component).IsAssignableFrom(ft) && ft.Assembly == typeof(GameObject).Assembly))
					continue;
				if ((f.GetValue(c) as UnityEngine.Object) != null)
					continue;
				GameObject child = ui ? UIObj(f.Name, c.transform) : Obj(f.Name, c.transform);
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

	static Button Btn(Transform parent, string name, UnityEngine.Events.UnityAction action)
	{
		var b = UIObj(name, parent).AddComponent<Button>();
		if (action != null)
			b.onClick.AddListener(action);
		return b;
	}

	static Animator Anim(GameObject go, params (string state, float length, string[] events)[] clips)
	{
		var a = go.GetComponent<Animator>() ?? go.AddComponent<Animator>();
		foreach (var c in clips)
			a.SetClip(c.state, c.length, c.events);
		return a;
	}

	static GameObject Prefab(string path, bool ui = false)
	{
		return Resources.NewPrefab(path, ui);
	}

	#endregion

	#region world

	static void BuildWorld()
	{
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
		Obj("CoinsHarvestPoint", pivot.transform, -7f, 14f, 10f);
		Obj("CoinsHarvestPointMoneyMob", pivot.transform, 7f, 14f, 10f);

		var dragPlane = Obj("DragPlane", playerObj.transform, 0f, 12f);
		dragPlane.layer = 8;
		dragPlane.AddComponent<BoxCollider>().size = new Vector3(200f, 200f, 0.1f);

		var player = playerObj.AddComponent<MITPlayer>();
		player.model = model.transform;
		player.airCraftModel = aircraft.transform;
		player.worldCamera = camera;
		player.loseField = Obj("LoseField", playerObj.transform, 0f, -6f).transform;
		player.bossAppearField = Obj("BossAppearField", playerObj.transform, 0f, 22f).transform;
		player.yPosByBody = new List<float> { 0f, 0f, 0f };
		player.flySound = "engine";
		player.bodySharedMaterial = new Material { name = "AircraftBody" };
		BuildWeapons(player);

		var spawnerObj = Obj("Spawner", playerObj.transform, 0f, 30f);
		var spawner = spawnerObj.AddComponent<MITSpawner>();
		for (int i = 0; i < 5; i++)
			spawner.spawnPoints.Add(Obj("SpawnPoint_" + (i + 1), spawnerObj.transform, -6f + 3f * i).transform);
		spawner.bossPoint = Obj("BossPoint", spawnerObj.transform).transform;
		spawner.infinity = true;
		spawner.timeBetweenSpawns = 1f;
		spawner.timeBetweenWaves = 0.5f;

		var locations = Obj("Locations").AddComponent<LocationsList>();
		locations.locations = new List<GameObject>();
		for (int i = 0; i < 6; i++)
		{
			var location = Obj(i == 0 ? "Location_Warp" : "Location_" + i, locations.transform);
			location.AddComponent<Location>();
			location.SetActive(i == 1);
			locations.locations.Add(location);
		}
	}

	static void BuildWeapons(MITPlayer player)
	{
	}

	#endregion

	#region sound and effects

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
		foreach (var list in new[] { sound.commonSources, sound.shotsSources, sound.hitsSources, sound.explosionsSources, sound.enginesSources })
			list.AddRange(new AudioSource[2]);
	}

	static MITSoundEffect Sound(string name, MITSoundEffectType type, float cooldown, bool loop = false)
	{
		var effect = new MITSoundEffect { name = name, type = type, cooldown = cooldown };
		effect.audioClips.Add(new MITSoundEffectParameter { clip = AudioClip.Blank(name, loop ? 10f : 0.5f), loop = loop, volume = 1f, probability = 1f });
		return effect;
	}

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
		canvasObj.SetActive(false);
		var ui = Add<MITUI>(canvasObj, "cheatPanel");
		canvasObj.SetActive(true);
	}

	#endregion

	#region prefabs

	static void BuildPrefabs()
	{
		foreach (string name in new[] { "hit", "explosion", "muzzle", "trail" })
		{
			var effect = Prefab("Prefabs/Effects/" + name).AddComponent<MITEffect>();
			effect.path = name;
			effect.particles = effect.gameObject.AddComponent<ParticleSystem>();
			effect.lifeTime = new MITClampedValue(0.5f);
		}
	}

	#endregion
}
