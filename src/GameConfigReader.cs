/*
 * Loads the game balance configuration as INI text and copies its values into the game's static
 * fields and singleton objects. When the component starts, a coroutine compares three integer
 * versions: the remote one read from a ".ver" URL, the one stored in PlayerPrefs, and the one
 * bundled in StreamingAssets. It then loads from the newest source, which is a download, the
 * cached file in persistentDataPath or the bundled file, and sets Ready once mConfig is parsed.
 * Each Get* method reads from SpreadsheetEntity when it is connected and inited, and otherwise
 * from mConfig, so loading must finish first. Save writes the current in-game values back as INI,
 * using the same sections and keys the Get* methods read.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using UnityEngine;
using CyroNor.Utils;
using Newtonsoft.Json;

/// <summary>
/// Must sit on a scene object, because Unity drives the loading through its Awake and Start
/// callbacks; everything else is static and shared by all callers.
/// </summary>
public class GameConfigReader : MonoBehaviour
{
	/// <summary>
	/// PlayerPrefs key holding the "version" value from the last downloaded config. Start parses it
	/// as an integer and treats a missing or non-numeric value as version 0.
	/// </summary>
	public static string CONFIG_VERSION_KEY = "com.cyronor.tapodyssey.ConfigVersion";

	/// <summary>
	/// The parsed INI that every Get* method falls back to. It is null until Start or Read assigns
	/// it, and most Get* methods dereference it without a null check.
	/// </summary>
	public static IniReader mConfig;
	/// <summary>
	/// Built on the first GetWeaponParams call that takes the config path and reused afterwards.
	/// Neither ResetMConfigReaderRef nor a later load clears it.
	/// </summary>
	private static Dictionary<string, MITGunLevelParameters> mWeaponParams = null;
	/// <summary>
	/// Cache built once by GetEnemiesParams, keyed by prefab path; like the weapon cache it
	/// outlives any reload of mConfig.
	/// </summary>
	private static Dictionary<string, MITEnemyParams> mEnemiesParams = null;

	/// <summary>
	/// True only after Start has parsed a config from one of its three sources. Start sets it back
	/// to false before it tries the cached and bundled files.
	/// </summary>
	public static bool Ready { get; set; }
	/// <summary>
	/// Taken from the "version" key of the [Common] section; Save writes it both into the file and
	/// into the ".ver" file beside it.
	/// </summary>
	public static string BalanceVersion { get; internal set; }
	/// <summary>
	/// Set to true when the version URL answers without error, even if the text it returns is not a
	/// number.
	/// </summary>
	public static bool InternetAccess { get; private set; }

	//-------------------------------------------------------------------------
	public static void ResetMConfigReaderRef()
	{
		// Only drops the parsed INI; the weapon and enemy caches keep their contents.
		mConfig = null;
	}

	//-------------------------------------------------------------------------
	public static string GetConfigFilePath()
	{
		// The same path serves as the download cache that Start reads and as the target that Save
		// overwrites.
		return Application.persistentDataPath + "/gameparams.cfg";
	}

	//-------------------------------------------------------------------------
	private void Awake()
	{
		// Fixes the thread culture so that the float and double Parse and ToString calls in this
		// class use '.' as the decimal separator, whatever the device locale is. Without it a
		// value such as "1.5" could fail to parse on a device that uses a decimal comma.
		Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US", false);
	}

	//-------------------------------------------------------------------------
	private IEnumerator Start()
	{
		// Stays false unless the version request below succeeds, so the download branch is skipped
		// when offline.
		InternetAccess = false;

		string loaded_config_version = "";
		WWW loader = new WWW(SpreadsheetEntity.instance.configURL + ".ver");
		yield return loader;
		if (string.IsNullOrEmpty(loader.error))
		{
			loaded_config_version = loader.text;
			InternetAccess = true;
		}
		loader.Dispose();

		int external_version = 0;
		// Any failure, whether no network, an empty reply or non-numeric text, counts as version
		// 0. A remote config can then never beat a saved or bundled one.
		if (!InternetAccess || string.IsNullOrEmpty(loaded_config_version) || !int.TryParse(loaded_config_version.Trim(), out external_version))
		{
			external_version = 0;
		}


		int saved_version = 0;
		if (!int.TryParse(PlayerPrefs.GetString(CONFIG_VERSION_KEY, ""), out saved_version))
		{
			saved_version = 0;
		}


		// Runs the helper as a nested coroutine and waits for it; the text comes back through
		// ReadFileFromStreamingAssetsResult, because the coroutine cannot return a value.
		yield return ReadFileFromStreamingAssets("gameparams.cfg.ver");

		int integrated_version = 0;
		if (string.IsNullOrEmpty(ReadFileFromStreamingAssetsResult) || !int.TryParse(ReadFileFromStreamingAssetsResult.Trim(), out integrated_version))
		{
			integrated_version = 0;
		}


		Debug.Log("[GameConfigReader] versions: external = " + external_version + "; saved = " + saved_version + "; integrated = " + integrated_version);

		// The remote config wins only when it is strictly newer than both others. For example,
		// external 5, saved 3 and integrated 4 downloads; external 4, saved 3 and integrated 4
		// falls through to the bundled file.
		if (external_version > saved_version && external_version > integrated_version)
		{
			loader = new WWW(SpreadsheetEntity.instance.configURL);
			yield return loader;
			if (string.IsNullOrEmpty(loader.error))
			{
				// Parsing happens before the version is saved, so a download that throws here
				// leaves PlayerPrefs and the cache file untouched.
				mConfig = new IniReader(loader.text);
				Ready = true;
				InternetAccess = true;
				BalanceVersion = mConfig.GetValue("version", "Common").Trim();
				// Stores the config's own "version" value, not the text from the ".ver" URL; the
				// next launch compares against this value.
				PlayerPrefs.SetString(CONFIG_VERSION_KEY, BalanceVersion);
				// Caches the downloaded text so that later launches can use it when its saved
				// version is newer than the bundled one, even without network access.
				File.WriteAllText(GetConfigFilePath(), loader.text);
			}
			loader.Dispose();

			if (Ready)
			{
				// Successful download ends the coroutine; otherwise execution continues to the
				// local sources.
				yield break;
			}
		}


		Ready = false;

		string saved_file_url = GetConfigFilePath();

		// The cache is used only when the saved version is strictly greater than the bundled one.
		// With saved 5 and integrated 4 it is read; with saved 4 and integrated 4 the bundled file
		// is used instead.
		if (saved_version > integrated_version && File.Exists(saved_file_url))
		{
			try
			{
				Read(saved_file_url);
				Ready = true;
			}
			catch
			{
				// A read or parse error is swallowed so that the bundled config can still be tried
				// below.
				Debug.Log("[GameConfigReader] failed to load cached config");
			}
		}

		if (!Ready)
		{
			Debug.Log("[GameConfigReader] loading integrated config");

			yield return ReadFileFromStreamingAssets("gameparams.cfg");

			if (!string.IsNullOrEmpty(ReadFileFromStreamingAssetsResult))
			{
				try
				{
					// Last fallback; if this fails too, Ready stays false and mConfig keeps
					// whatever value it had before.
					mConfig = new IniReader(ReadFileFromStreamingAssetsResult);
					Ready = true;
				}
				catch
				{
					Debug.LogError("[GameConfigReader] failed to parse config file");
				}
			}
			else
			{
				Debug.LogError("[GameConfigReader] failed. Could not read the file or it is empty");
			}
		}
		
		// Releases the bundled file text once it has been parsed.
		ReadFileFromStreamingAssetsResult = "";

	}


	//-------------------------------------------------------------------------
	private string ReadFileFromStreamingAssetsResult;

	/// <summary>
	/// Reads a StreamingAssets file into ReadFileFromStreamingAssetsResult, leaving an empty string
	/// on any failure. The caller must yield on this coroutine before it reads the field.
	/// </summary>
	private IEnumerator ReadFileFromStreamingAssets(string filename)
	{
		ReadFileFromStreamingAssetsResult = "";

		string file_url = Path.Combine(Application.streamingAssetsPath, filename);

		// On platforms where streamingAssetsPath is a URL rather than a filesystem path, direct
		// file access fails and the file has to be fetched through WWW; plain paths are read
		// synchronously.
		if (file_url.Contains("://"))
		{
			WWW w = new WWW(file_url);
			yield return w;

			if (string.IsNullOrEmpty(w.error))
			{
				ReadFileFromStreamingAssetsResult = w.text;
			}
			else
			{
				Debug.LogError("[GameConfigReader] failed to load: " + w.error + " file_url: " + file_url);
				ReadFileFromStreamingAssetsResult = "";
			}
			w.Dispose();
		}
		else
		{
			try
			{
				ReadFileFromStreamingAssetsResult = File.ReadAllText(file_url);
			}
			catch
			{
				Debug.LogError("[GameConfigReader] failed to load config file: " + file_url);
				ReadFileFromStreamingAssetsResult = "";
			}
		}
	}

	//-------------------------------------------------------------------------
	public static void GetPlayerParams()
	{
		// The live spreadsheet takes priority over the INI whenever it is both connected and
		// inited; every Get* method below repeats this check.
		if(SpreadsheetEntity.IsConnected && SpreadsheetEntity.IsInited)
		{
			SpreadsheetEntity.GetPlayerParams();
			return;
		}

		if(mConfig != null)
		{
			// Unlike Start, this does not trim the value, so surrounding whitespace is kept in
			// BalanceVersion.
			BalanceVersion = mConfig.GetValue("version", "Common");

			// The Parse calls throw if a key is missing or not numeric, which stops the rest of
			// this method; the TryParse keys further down fail softly instead.
			MITGameController.instance.player.moveSpeed = float.Parse(mConfig.GetValue("moveSpeed", "Common"));
			MITGameController.instance.player.rollFactor = float.Parse(mConfig.GetValue("rollFactor", "Common"));

			MITEnemyIndicatorDispatcher.instance.maxIndicators = int.Parse(mConfig.GetValue("maxIndicators", "Common"));

			MITGameController.instance.cameraSizeOffset = float.Parse(mConfig.GetValue("cameraSizeOffset", "Common"));

			MITGameController.instance.idleKillRate = float.Parse(mConfig.GetValue("idleKillRate", "Common"));
			MITGameController.instance.idleMaxHours = float.Parse(mConfig.GetValue("idleMaxHours", "Common"));

			// On a parse failure TryParse writes 0 into the target field, so a missing warp key
			// yields 0 rather than keeping the old value.
			int.TryParse(mConfig.GetValue("warp_allowed_level", "Common"), out MITGameController.WarpAllowedLevel);
			int.TryParse(mConfig.GetValue("warp_charge_time", "Common"), out MITGameController.WarpChargeTime);
			int.TryParse(mConfig.GetValue("warp_unlock_price", "Common"), out MITGameController.WarpUnlockPrice);
			// This value is a JSON array of WarpEnterWeaponCondition objects stored inline in the
			// INI value.
			MITBattleStage.warpEnterWeaponCondition = JsonConvert.DeserializeObject<List<MITBattleStage.WarpEnterWeaponCondition>>(mConfig.GetValue("warp_enter_weapon_condition", "Common"));

			MITGameController.PrestigeResetAllowedLvl = int.Parse(mConfig.GetValue("prestige_allowed_level", "Common"));
			MITGameController.PrestigeLogK = double.Parse(mConfig.GetValue("prestige_log_k", "Common"));
			MITGameController.PrestigeAllowedLvlGrow = float.Parse(mConfig.GetValue("prestige_allowed_level_grow", "Common"));

			// TryParse writes 0 on failure, so this branch restates 0 as the default; the two
			// grades below fall back to 1.0 instead.
			if (!float.TryParse(mConfig.GetValue("BaseWeakMobProbability", "Common"), out MITGameController.instance.baseWeakMobsProbability))
			{
				MITGameController.instance.baseWeakMobsProbability = 0.0f;
			}

			if (!double.TryParse(mConfig.GetValue("dmg_grade", "Common"), out MITGunLevelParameters.dmg_grade))
			{
				MITGunLevelParameters.dmg_grade = 1.0d;
			}

			if (!double.TryParse(mConfig.GetValue("price_grade", "Common"), out MITGunLevelParameters.price_grade))
			{
				MITGunLevelParameters.price_grade = 1.0d;
			}

			double auto_dps_saved;
			// The secondary DPS is replaced only when the key parses, so a missing value leaves
			// the current BaseSecondaryDPS as it is.
			if (double.TryParse(mConfig.GetValue("base_auto_dps", "Common"), out auto_dps_saved))
			{
				MITGun.BaseSecondaryDPS = new MITNumberValue(auto_dps_saved);
			}

		}
	}

	//-------------------------------------------------------------------------
	public static void GetDifficultyCoefs()
	{
		if(SpreadsheetEntity.IsConnected && SpreadsheetEntity.IsInited)
		{
			SpreadsheetEntity.GetDifficultyCoefs();
			return;
		}

		if (mConfig != null)
		{
			// The format is "key;mob_speed;spawn_interval" entries separated by '|', for example
			// "1;1.2;0.8|2;1.5;0.6", which makes two SetCoefs calls. This matches the string that
			// Save builds.
			var coef_values = mConfig.GetValue("difficultyCoefs", "Common").Split(new char[] { '|' });

			foreach (var k in coef_values)
			{
				var coef_legend = k.Split(new char[]{';'});

				// Entries without exactly three fields are skipped silently, but a non-numeric
				// field inside a three-field entry throws.
				if (coef_legend.Length == 3)
				{
					MITGameController.instance.difficultyCoefs.SetCoefs(
						float.Parse(coef_legend[0]),
						float.Parse(coef_legend[1]), 
						float.Parse(coef_legend[2])
						);
				}
			}
		}
	}

	//-------------------------------------------------------------------------
	public static List<MITBattleStage> GetStages()
	{
		if(SpreadsheetEntity.IsConnected && SpreadsheetEntity.IsInited)
		{
			return SpreadsheetEntity.GetStages();
		}

		if (mConfig != null)
		{
			// The "stages" value is a JSON object whose list holds the serialized stage fields;
			// Save writes this same shape.
			var serialized_stages= JsonConvert.DeserializeObject<MITBattleStage.SerializationFieldsList>(mConfig.GetValue("stages", "Common"));

			// Returns null, not an empty list, when the JSON is null or has no list, and also when
			// mConfig itself is null.
			if(serialized_stages != null && serialized_stages.list != null)
			{
				var stages = new List<MITBattleStage>(serialized_stages.list.Count);

				foreach(var serialized_stage in serialized_stages.list)
				{
					var stage = new MITBattleStage();
					stage.num = serialized_stage.num;
					stage.needkill = serialized_stage.needkill;
					stage.stageType = serialized_stage.stageType;
					stage.type = serialized_stage.type;
					stage.enemieslimit = serialized_stage.enemieslimit;
					stage.nextStageNum = serialized_stage.nextStageNum;
					stage.enemyHealthMultiplier = serialized_stage.enemyHealthMultiplier;
					stage.enemyRewardMultiplier = serialized_stage.enemyRewardMultiplier;
					stage.mobScale = serialized_stage.mobScale;
					stage.mobSpeed = serialized_stage.mobSpeed;
					stage.locationNum = serialized_stage.locationNum;
					stage.timeToComplete = serialized_stage.timeToComplete;
					stage.difficulty = serialized_stage.difficulty;
					stage.warpExitNumber = serialized_stage.warpExitNumber;
					// Colour and enemy list are rebuilt through SpreadsheetEntity helpers from the
					// hex string and the mob-name string that Save writes.
					stage.mobsColor = SpreadsheetEntity.hexToColor(serialized_stage.mobsColor);

					stage.enemies = SpreadsheetEntity.instance.GetEnemiesList(serialized_stage.mobs);

					stage.moneyMobRewardGoldAd = serialized_stage.moneyMobRewardGoldAd;
					stage.moneyMobRewardSphereAd = serialized_stage.moneyMobRewardSphereAd;
					stage.moneyMobRewardGold = serialized_stage.moneyMobRewardGold;

					stages.Add(stage);
				}

				return stages;
			}
		}

		return null;
	}

	//-------------------------------------------------------------------------
	public static Dictionary<string, MITGunLevelParameters> GetWeaponParams()
	{
		if(SpreadsheetEntity.IsConnected && SpreadsheetEntity.IsInited)
		{
			return SpreadsheetEntity.GetWeaponParams();
		}

		if(mWeaponParams == null)
		{
			mWeaponParams = new Dictionary<string, MITGunLevelParameters>();
			var sections = mConfig.GetSections();
			foreach(var section in sections)
			{
				// Any section whose name begins with "Weapon" is treated as a weapon; Save writes
				// these as "[Weapon<id>]".
				if(section.StartsWith("Weapon"))
				{
					var name = "";
					var keys = mConfig.GetKeys(section);
					foreach(var key in keys)
					{
						if(key.StartsWith("weapon_level_"))
						{
							// 13 is the length of "weapon_level_", so "weapon_level_7" gives level
							// 7. A non-numeric suffix throws, and so does a repeated level for the
							// same weapon name, through the Add below.
							var level = int.Parse (key.Substring(13));
							var parameter = JsonConvert.DeserializeObject<MITGunParameter>(mConfig.GetValue(key, section));
							// The configured rate is copied as the default before anything can
							// change rate at run time.
							parameter.defaultRate = parameter.rate;
							// The dictionary key comes from the JSON "name" field, not from the
							// section name. Sections whose levels share a name merge into one
							// entry, and the coefficients below go to the name of the last level
							// parsed.
							name = parameter.name;
							if(!mWeaponParams.ContainsKey (name))
							{
								mWeaponParams.Add(name, new MITGunLevelParameters());
							}
							mWeaponParams[name].parametersByLevel.Add(level, parameter);
						}
					}
					// A Weapon section with no level keys leaves name empty and adds nothing.
					if(!string.IsNullOrEmpty (name))
					{
						// Each TryParse writes 0 into the coefficient when the key is missing or
						// not numeric.
						double.TryParse(mConfig.GetValue("dmg_k", section), out mWeaponParams[name].dmg_k);
						double.TryParse(mConfig.GetValue("dmg_grow", section), out mWeaponParams[name].dmg_grow);
						double.TryParse(mConfig.GetValue("dmg_pow", section), out mWeaponParams[name].dmg_pow);
						double.TryParse(mConfig.GetValue("price_k", section), out mWeaponParams[name].price_k);
						double.TryParse(mConfig.GetValue("price_pow", section), out mWeaponParams[name].price_pow);
						double.TryParse(mConfig.GetValue("price_grow", section), out mWeaponParams[name].price_grow);
					}
				}
			}
		}

		if(mWeaponParams != null)
		{
			return mWeaponParams;
		}

		return null;
	}

	//-------------------------------------------------------------------------
	public static Dictionary<string, MITEnemyParams> GetEnemiesParams()
	{
		if(SpreadsheetEntity.IsConnected && SpreadsheetEntity.IsInited)
		{
			return SpreadsheetEntity.GetEnemiesParams();
		}

		if(mEnemiesParams == null)
		{
			mEnemiesParams = new Dictionary<string, MITEnemyParams>();
			var sections = mConfig.GetSections();
			foreach(var section in sections)
			{
				if(section.StartsWith("enemy_"))
				{
					var param = new MITEnemyParams();
					// The prefab name is both the stored path and the dictionary key, so two enemy
					// sections with the same prefab_name make Add throw.
					param.path = mConfig.GetValue("prefab_name", section);
					// The hp value is ';'-separated, giving one health entry per part; for example
					// "10;25;60" yields three values.
					var hp_strings = mConfig.GetValue("hp", section).Split(new char[]{';'});
					param.health = new List<MITNumberValue>(hp_strings.Length);
					foreach(var hp in hp_strings)
					{
						param.health.Add(MITNumberValue.ParseFromStringNumber(hp.Trim()));
					}
					param.spawnChance = float.Parse(mConfig.GetValue("spawn", section));
					param.speed = float.Parse(mConfig.GetValue("speed", section));
					param.reward = MITNumberValue.ParseFromStringNumber(mConfig.GetValue("reward", section));
					param.sideSpeedMin = float.Parse(mConfig.GetValue("side_speed_min", section));
					param.sideSpeedMax = float.Parse(mConfig.GetValue("side_speed_max", section));
					param.turnDelay = float.Parse(mConfig.GetValue("turn_delay", section));
					param.turnTime = float.Parse(mConfig.GetValue("turn_time", section));
					// reward_currency is optional: a missing or unknown value leaves the field at
					// its default. Enum.Parse accepts both member names and the numeric form that
					// Save writes.
					try
					{
						param.rewardCurrency = (MITGameController.Currency)Enum.Parse(typeof(MITGameController.Currency), mConfig.GetValue("reward_currency", section));
					}
					catch
					{
					}
					mEnemiesParams.Add(param.path, param);
				}
			}
		}

		if(mEnemiesParams != null)
		{
			return mEnemiesParams;
		}

		return null;
	}

	//-------------------------------------------------------------------------
	public static void GetEnhancements()
	{
		if(SpreadsheetEntity.IsConnected && SpreadsheetEntity.IsInited)
		{
			SpreadsheetEntity.GetEnhancements();
			return;
		}

		// The key is spelled "enhahecements" here and in Save; both spellings must stay identical
		// or the data will not round-trip.
		var enhancements_json = mConfig.GetValue("enhahecements", "Common");
		if(!string.IsNullOrEmpty(enhancements_json))
		{
			var enhancements = JsonConvert.DeserializeObject<List<Enhancement>>(enhancements_json);
			if(enhancements != null)
			{
				MITGameController.instance.mShopEnhancements = new Dictionary<int, Enhancement>();
				foreach(Enhancement enhancement in enhancements)
				{
					// A repeated id makes Add throw, leaving the dictionary partly filled.
					MITGameController.instance.mShopEnhancements.Add(enhancement.id, enhancement);
				}
			}
		}
	}

	//-------------------------------------------------------------------------
	public static void GetAchievements()
	{
		if(SpreadsheetEntity.IsConnected && SpreadsheetEntity.IsInited)
		{
			SpreadsheetEntity.GetAchievements();
			return;
		}

		var achievements_json = mConfig.GetValue("achievements", "Common");
		if(!string.IsNullOrEmpty(achievements_json))
		{
			// Replaces the controller's list outright and resets every achievement to active with
			// value 0, so any progress held in the old list is not carried over.
			var achievements = JsonConvert.DeserializeObject<List<Achievement>>(achievements_json);
			if(achievements != null)
			{
				AchievementsController.mAchievements = achievements;
				foreach(Achievement achievement in achievements)
				{
					achievement.active = true;
					achievement.value = 0;
				}
			}
		}
	}

	//-------------------------------------------------------------------------
	public static void GetSkins()
	{
		if(SpreadsheetEntity.IsConnected && SpreadsheetEntity.IsInited)
		{
			SpreadsheetEntity.GetSkins();

			// The spreadsheet path fills mShopSkins itself; this loop then only refreshes the
			// bought state of each skin.
			foreach(var skin in MITGameController.instance.mShopSkins.Values)
			{
				skin.CheckBought();
			}
		}
		else
		{
			var skins_json = mConfig.GetValue("skins", "Common");
			if(!string.IsNullOrEmpty(skins_json))
			{
				var skins = JsonConvert.DeserializeObject<List<AircraftSkin>>(skins_json);
				if(skins != null)
				{
					// Clears the existing skins only once the JSON has parsed to a non-null list.
					// A repeated index makes Add throw after the clear, leaving a partial set.
					MITGameController.instance.mShopSkins.Clear();
					foreach(var skin in skins)
					{
						skin.CheckBought();
						MITGameController.instance.mShopSkins.Add(skin.index, skin);
					}
				}
			}
		}
	}

	//-------------------------------------------------------------------------
	public static void GetSuperWeaponsEffects()
	{
		if(SpreadsheetEntity.IsConnected && SpreadsheetEntity.IsInited)
		{
			SpreadsheetEntity.GetSuperWeaponsEffects();
		}
		else
		{
			var effects_json = mConfig.GetValue("super_weapons_effects", "Common");
			if(!string.IsNullOrEmpty(effects_json))
			{
				var effects = JsonConvert.DeserializeObject<List<WeaponEffect>>(effects_json);
				if(effects != null)
				{
					foreach(var effect in effects)
					{
						// Assignment through the indexer lets later duplicates overwrite earlier
						// ones, and keeps effects that are absent from the JSON.
						MITGameController.instance.mSuperWeaponsEffects[effect.string_id] = effect;
					}
				}
			}
		}
	}

	//-------------------------------------------------------------------------
	public static void GetBodyPrices()
	{
		if(SpreadsheetEntity.IsConnected && SpreadsheetEntity.IsInited)
		{
			SpreadsheetEntity.GetBodyPrices();
		}
		else
		{
			// The list is emptied before reading, so a missing key leaves no body prices at all;
			// values are separated by '|'.
			MITPlayer.instance.bodiesPrices = new List<MITNumberValue>();
			var serialized = mConfig.GetValue("bodyPrices", "Common");
			if(!string.IsNullOrEmpty(serialized))
			{
				var values = serialized.Split(new char[]{'|'});
				foreach(var v in values)
				{
					MITPlayer.instance.bodiesPrices.Add(MITNumberValue.ParseFromStringNumber(v));
				}
			}
		}
	}

	//-------------------------------------------------------------------------
	public static void GetIAPCoefs()
	{
		if(SpreadsheetEntity.IsConnected && SpreadsheetEntity.IsInited)
		{
			SpreadsheetEntity.GetIAPCoefs();
		}
		else
		{
			// These Parse calls throw when the [IAP] section or a key is missing, stopping the
			// method before any list below is set.
			IAPController.CoefStairs = int.Parse(mConfig.GetValue("stairs", "IAP"));
			IAPController.CoefGoldPow = float.Parse(mConfig.GetValue("gold_pow", "IAP"));
			IAPController.CoefSpherePow = float.Parse(mConfig.GetValue("sphere_pow", "IAP"));

			var serialized = mConfig.GetValue("gold_k", "IAP");
			// Each list is replaced only when its key has a value, so missing lists keep their
			// previous contents.
			if(!string.IsNullOrEmpty(serialized))
			{
				var values = serialized.Split(new char[]{';'});
				IAPController.CoefGoldK = new List<float>(values.Length);
				foreach(var v in values)
				{
					IAPController.CoefGoldK.Add(float.Parse(v));
				}
			}

			serialized = mConfig.GetValue("sphere_k", "IAP");
			if(!string.IsNullOrEmpty(serialized))
			{
				var values = serialized.Split(new char[]{';'});
				IAPController.CoefSphereK = new List<float>(values.Length);
				foreach(var v in values)
				{
					IAPController.CoefSphereK.Add(float.Parse(v));
				}
			}

			serialized = mConfig.GetValue("crystal_k", "IAP");
			if(!string.IsNullOrEmpty(serialized))
			{
				var values = serialized.Split(new char[]{';'});
				IAPController.CrystalBuyCounts = new List<int>(values.Length);
				foreach(var v in values)
				{
					IAPController.CrystalBuyCounts.Add(int.Parse(v));
				}
			}

			// MoneyConverter gets copies of the stairs and sphere power just read, so this method
			// must run after those two assignments.
			MoneyConverter.stairs = IAPController.CoefStairs;
			MoneyConverter.iap_sphere_pow = IAPController.CoefSpherePow;
			MoneyConverter.stair_shift = int.Parse(mConfig.GetValue("stair_shift", "IAP"));
			MoneyConverter.crystals_to_spheres_pow = double.Parse(mConfig.GetValue("crystals_to_spheres_pow", "IAP"));
			MoneyConverter.spheres_to_gold_k = double.Parse(mConfig.GetValue("spheres_to_gold_k", "IAP"));
			MoneyConverter.spheres_to_gold_pow = double.Parse(mConfig.GetValue("spheres_to_gold_pow", "IAP"));
			MoneyConverter.iap_spheres_grow = double.Parse(mConfig.GetValue("iap_spheres_grow", "IAP"));
		}
	}

	//-------------------------------------------------------------------------
	public static void Save()
	{
		// Overwrites the cache file with INI text built from the live game state. Every key
		// mirrors one that a Get* method reads, so the file can be loaded back through Read.
		// Numbers go through ToString and string concatenation, which follow the thread culture
		// that Awake sets.
		using (StreamWriter writer = File.CreateText(GetConfigFilePath()))
		{
			writer.WriteLine("[Common]");
			writer.WriteLine("version = " + BalanceVersion);
			writer.WriteLine("moveSpeed = " + MITGameController.instance.player.moveSpeed.ToString());
			writer.WriteLine("rollFactor = " + MITGameController.instance.player.rollFactor.ToString());
			writer.WriteLine("maxIndicators = " + MITEnemyIndicatorDispatcher.instance.maxIndicators.ToString());
			writer.WriteLine("cameraSizeOffset = " + MITGameController.instance.cameraSizeOffset.ToString());
			writer.WriteLine("idleKillRate = " + MITGameController.instance.idleKillRate.ToString()); 
			writer.WriteLine("idleMaxHours = " + MITGameController.instance.idleMaxHours.ToString()); 
			writer.WriteLine("warp_allowed_level = " + MITGameController.WarpAllowedLevel.ToString()); 
			writer.WriteLine("warp_charge_time = " + MITGameController.WarpChargeTime.ToString()); 
			writer.WriteLine("warp_unlock_price = " + MITGameController.WarpUnlockPrice.ToString()); 
			writer.WriteLine("prestige_allowed_level = " + MITGameController.prestigeAllowedLvl.ToString());
			writer.WriteLine("prestige_log_k = " + MITGameController.PrestigeLogK.ToString());
			writer.WriteLine("prestige_allowed_level_grow = " + MITGameController.PrestigeAllowedLvlGrow.ToString());

			writer.WriteLine("BaseWeakMobProbability = " + MITGameController.instance.baseWeakMobsProbability.ToString());

			writer.WriteLine("dmg_grade = " + MITGunLevelParameters.dmg_grade.ToString());
			writer.WriteLine("price_grade = " + MITGunLevelParameters.price_grade.ToString());

			writer.WriteLine("base_auto_dps = " + MITGun.BaseSecondaryDPS.Value.ToString());

			var difficulty_coefs_serializer = "";
			foreach (var difficulty_coef_pair in MITGameController.instance.difficultyCoefs.coefs)
			{
				if(!string.IsNullOrEmpty(difficulty_coefs_serializer))
				{
					difficulty_coefs_serializer += "|";
				}
				// Produces "key;mob_speed;spawn_interval" joined by '|', which is the form
				// GetDifficultyCoefs splits.
				difficulty_coefs_serializer += difficulty_coef_pair.Key.ToString() + ";" + 
					difficulty_coef_pair.Value.mob_speed_multiplyier + ";" +
					difficulty_coef_pair.Value.spawn_interval_multiplyier;
			}
			writer.WriteLine("difficultyCoefs = " + difficulty_coefs_serializer);

			// bodies prices
			string serializedPrices = "bodyPrices = ";
			// The flag starts false and becomes true after the first item, so separators go only
			// between items; for example prices A, B and C give "A|B|C".
			bool first = false;
			foreach(var number in MITPlayer.instance.bodiesPrices)
			{
				if(first)
				{
					serializedPrices += "|";
				}
				first = true;
				serializedPrices += number.ToString();
			}
			writer.WriteLine(serializedPrices);

			// enhancements
			string enhancements_serialized = "enhahecements = [";
			first = false;
			foreach (Enhancement enhancement in MITGameController.instance.mShopEnhancements.Values)
			{
				if(first)
				{
					enhancements_serialized += ",";
				}
				first = true;
				// Items are serialized one at a time and wrapped in brackets by hand, forming the
				// JSON array that GetEnhancements deserializes.
				enhancements_serialized += JsonConvert.SerializeObject(enhancement);
			}
			enhancements_serialized += "]";
			writer.WriteLine(enhancements_serialized);

			// achievements
			string achievements_serialized = "achievements = [";
			first = false;
			foreach(var achievement in AchievementsController.mAchievements)
			{
				if(first)
				{
					achievements_serialized += ",";
				}
				first = true;
				achievements_serialized += JsonConvert.SerializeObject(achievement);
			}
			achievements_serialized += "]";
			writer.WriteLine(achievements_serialized);

			// skins
			string skins_serialized = "skins = [";
			first = false;
			foreach(var skin in MITGameController.instance.mShopSkins.Values)
			{
				if(first)
				{
					skins_serialized += ",";
				}
				first = true;
				skins_serialized += JsonConvert.SerializeObject(skin);
			}
			skins_serialized += "]";
			writer.WriteLine(skins_serialized);

			// stages
			var serialized_stages = new MITBattleStage.SerializationFieldsList();
			foreach(var stage in MITGameController.instance.stages)
			{
				var serialized_stage = new MITBattleStage.SerializationFields();
				serialized_stage.num = stage.num;
				serialized_stage.type = stage.type;
				serialized_stage.needkill = stage.needkill;
				serialized_stage.enemieslimit = stage.enemieslimit;
				serialized_stage.nextStageNum = stage.nextStageNum;
				serialized_stage.enemyHealthMultiplier = stage.enemyHealthMultiplier;
				serialized_stage.enemyRewardMultiplier = stage.enemyRewardMultiplier;
				serialized_stage.locationNum = stage.locationNum;
				serialized_stage.mobScale = stage.mobScale;
				serialized_stage.mobSpeed = stage.mobSpeed;
				serialized_stage.difficulty = stage.difficulty;
				serialized_stage.mobsColor = GameConfigReader.ColorToHex(stage.mobsColor);
				serialized_stage.stageType = stage.stageType;

				serialized_stage.moneyMobRewardGoldAd = stage.moneyMobRewardGoldAd;
				serialized_stage.moneyMobRewardSphereAd = stage.moneyMobRewardSphereAd;
				serialized_stage.moneyMobRewardGold = stage.moneyMobRewardGold;

				serialized_stage.warpExitNumber = stage.warpExitNumber;
				serialized_stage.timeToComplete = stage.timeToComplete;

				// Mob names are joined with ", " into the single string that GetStages passes to
				// GetEnemiesList.
				serialized_stage.mobs = "";
				foreach(var enemy in stage.enemies)
				{
					if(!string.IsNullOrEmpty(serialized_stage.mobs))
					{
						serialized_stage.mobs += ", ";
					}
					serialized_stage.mobs += enemy.name;
				}

				serialized_stages.list.Add(serialized_stage);
			}
			var serializer = JsonConvert.SerializeObject(serialized_stages);
			writer.WriteLine("stages = " + serializer);

			// weapons
			foreach(var entry in MITGameController.instance.player.weaponParams)
			{
				// The section name uses the id of the level-1 entry, so every weapon must have a
				// level 1 or this indexer throws.
				writer.WriteLine("[Weapon" + entry.Value.parametersByLevel[1].id + "]");
				writer.WriteLine("dmg_k = " + entry.Value.dmg_k);
				writer.WriteLine("dmg_grow = " + entry.Value.dmg_grow);
				writer.WriteLine("dmg_pow = " + entry.Value.dmg_pow);
				writer.WriteLine("price_k = " + entry.Value.price_k);
				writer.WriteLine("price_pow = " + entry.Value.price_pow);
				writer.WriteLine("price_grow = " + entry.Value.price_grow);
				foreach(var gun in entry.Value.parametersByLevel)
				{
					writer.WriteLine("weapon_level_" + gun.Key + " = " + JsonConvert.SerializeObject(gun.Value));
				}
			}

			// enemies
			writer.WriteLine("[Enemies]");
			// Sections are numbered from the loop counter rather than any enemy id, which fits the
			// "enemy_" prefix that GetEnemiesParams matches; the earlier "[Enemies]" header does
			// not match that prefix.
			int num = 0;
			foreach(var enemy in MITGameController.instance.enemyParams.Values)
			{
				writer.WriteLine("[enemy_" + num + "]");
				num++;
				writer.WriteLine("prefab_name = " + enemy.path);
				string hp_line = "hp = ";
				bool is_first = false;
				foreach(var hp in enemy.health)
				{
					if(is_first)
					{
						hp_line += ";";
					}
					is_first = true;
					hp_line += hp.Value;
				}
				writer.WriteLine(hp_line);
				writer.WriteLine("spawn = " + enemy.spawnChance);
				writer.WriteLine("speed = " + enemy.speed);
				writer.WriteLine("reward = " + enemy.reward.Value);
				writer.WriteLine("side_speed_min = " + enemy.sideSpeedMin);
				writer.WriteLine("side_speed_max = " + enemy.sideSpeedMax);
				writer.WriteLine("turn_delay = " + enemy.turnDelay);
				writer.WriteLine("turn_time = " + enemy.turnTime);
				// The currency is written as its integer value, which Enum.Parse in
				// GetEnemiesParams converts back.
				writer.WriteLine("reward_currency = " + ((int)enemy.rewardCurrency).ToString("d"));
			}

			// IAP coefs
			writer.WriteLine("[IAP]");

			writer.WriteLine("stairs = " + IAPController.CoefStairs);

			var string_coefs = "";
			bool is_first_coef = false;
			foreach (float coef in IAPController.CoefGoldK)
			{
				if(is_first_coef)
				{
					string_coefs += ";";
				}
				is_first_coef = true;
				string_coefs += coef.ToString();
			}
			writer.WriteLine("gold_k = " + string_coefs);

			writer.WriteLine("gold_pow = " + IAPController.CoefGoldPow);

			string_coefs = "";
			is_first_coef = false;
			foreach (float coef in IAPController.CoefSphereK)
			{
				if(is_first_coef)
				{
					string_coefs += ";";
				}
				is_first_coef = true;
				string_coefs += coef.ToString();
			}
			writer.WriteLine("sphere_k = " + string_coefs);

			writer.WriteLine("sphere_pow = " + IAPController.CoefSpherePow);

			string_coefs = "";
			is_first_coef = false;
			foreach(var count in IAPController.CrystalBuyCounts)
			{
				if(is_first_coef)
				{
					string_coefs += ";";
				}
				is_first_coef = true;
				string_coefs += count.ToString();
			}
			writer.WriteLine("crystal_k = " + string_coefs);

			writer.WriteLine("stair_shift = " + MoneyConverter.stair_shift);
			writer.WriteLine("crystals_to_spheres_pow = " + MoneyConverter.crystals_to_spheres_pow);
			writer.WriteLine("spheres_to_gold_k = " + MoneyConverter.spheres_to_gold_k);
			writer.WriteLine("spheres_to_gold_pow = " + MoneyConverter.spheres_to_gold_pow);
			writer.WriteLine("iap_spheres_grow = " + MoneyConverter.iap_spheres_grow);
		}

		// Writes the balance version into a ".ver" file next to the cache file.
		using (StreamWriter writer = File.CreateText(GetConfigFilePath() + ".ver"))
		{
			writer.Write(BalanceVersion.ToString());
		}
	}

	//-------------------------------------------------------------------------
	private static void Read(string filepath)
	{
		// Replaces mConfig with the parsed file. Read and parse errors propagate to the caller,
		// which is the try block in Start.
		using (StreamReader reader = new StreamReader(filepath))
        {
            mConfig = new IniReader(reader.ReadToEnd());
        }
	}

	//-------------------------------------------------------------------------
	public static string ColorToHex(Color c) 
	{
		// Each channel is clamped to 0..1, scaled by 255 and truncated by the byte cast; alpha is
		// dropped. For example, (1, 0.5, 0) gives 255, 127 and 0, which is "#FF7F00".
		return string.Format("#{0:X2}{1:X2}{2:X2}", 
			(byte)(Mathf.Clamp01(c.r) * 255), 
			(byte)(Mathf.Clamp01(c.g) * 255), 
			(byte)(Mathf.Clamp01(c.b) * 255));
	}
}
