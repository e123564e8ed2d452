/*
 * Keeps the PlayerPrefs keys that the game stores its progress under, along with routines that
 * read, write, export, import and wipe them. Every key is the shared prefix plus a suffix, and
 * weapons, achievements and weapon charge get one key per index or string id. SerializeAllToJSON
 * copies a fixed set of keys into a JSON object with per-key defaults, and DeserializeFromJSON
 * writes whichever of those keys are present back into PlayerPrefs. ResetAll wipes progress and
 * settings for a new game, while PrestigeRestartReset clears only run progress and re-saves the
 * prestige values. Several routines walk MITPlayer.instance.weapons or
 * AchievementsController.mAchievements, so those must be filled before they run.
 */
using UnityEngine;
using LitJson;
using MiniJSON;
using System;
using System.Globalization;
using System.Collections.Generic;

//
//   PlayerPrefs keys list
//


public class PlayerPrefsParams
{
	/// <summary>
	/// Prepended to every key below, so changing it makes all values saved under the old keys
	/// unreachable by this code.
	/// </summary>
	internal const string PREFIX = "com.cyronor.tapodyssey.";

	public const string APP_VERSION                            = PREFIX + "AppVersion";
	public const string PREVENT_SCREEN_SLEEP                   = PREFIX + "PreventScreenSleep";

	public const string BODY_LEVEL                             = PREFIX + "BodyLevel";
	public const string STAGE_INDEX                            = PREFIX + "StageIndex";
	public const string STAGE_WIN                              = PREFIX + "StageWin";
	public const string STAGE_IS_WARP                          = PREFIX + "StageIsWarp";
	public const string STAGE_WARP_INDEX                       = PREFIX + "StageWarpIndex";
	public const string MONEY_GOLD                             = PREFIX + "MoneyGold";
	public const string MONEY_SPHERE                           = PREFIX + "MoneySphere";
	public const string MONEY_CRYSTAL                          = PREFIX + "MoneyCrystal";
	/// <summary>
	/// Base for per-slot keys: callers append an index, and the reset, export and import loops
	/// cover this base plus 0 through 49.
	/// </summary>
	public const string WEAPON                                 = PREFIX + "Weapon";
	public const string LEVEL_KILLS                            = PREFIX + "LevelKills";

	public const string TUTORIAL_ACTIVE                        = PREFIX + "TutorialActive";
	public const string TUTORIAL_COMPLETED                     = PREFIX + "TutorialCompleted";
	public const string TUTORIAL_CURRENT_STEP_ID               = PREFIX + "TutorialCurrentStepId";
	public const string TUTORIAL_CURRENT_STEP_INDEX            = PREFIX + "TutorialCurrentStepIndex";
	public const string TUTORIAL_WAITING_STEPS                 = PREFIX + "TutorialWaitingSteps";

	public const string EXIT_TIME                              = PREFIX + "ExitTime";
	public const string IDLE_MODE_ENABLED                      = PREFIX + "IdleModeEnabled";
	public const string TOTAL_IDLE_TIME                        = PREFIX + "TotalIdleTime";
	public const string TOTAL_ACTIVE_TIME                      = PREFIX + "TotalActiveTime";
	public const string TAPS_COUNT                             = PREFIX + "TapsCount";

	/// <summary>
	/// The stored key is the literal suffix, not the constant's name, so the constant can be
	/// renamed but the literal must stay as it is or saved warp counts are no longer found.
	/// </summary>
	public const string WARP_NUMBER                            = PREFIX + "WaprNumber";
	public const string PRESTIGE_NUMBER                        = PREFIX + "PrestigeNumber";
	public const string WARP_EXIT_TIME                         = PREFIX + "WarpExitTime";

	/// <summary>
	/// Used as a prefix for one float per achievement, with the achievement's string_id appended
	/// after the underscore.
	/// </summary>
	public const string ACHIEVEMENT_VALUE                      = PREFIX + "AchievementValue_";

	public const string ENHANCEMENT_LEVEL                      = PREFIX + "EnhancementLevel";

	public const string DAILY_MONEY_GOLD_LAST_TIME             = PREFIX + "DailyGoldLastRewardTime";
	public const string DAILY_MONEY_SPHERE_LAST_TIME           = PREFIX + "DailySphereLastRewardTime";

	public const string BOUGHT_SKINS                           = PREFIX + "BoughtSkins";
	public const string CURRENT_SKIN                           = PREFIX + "CurrentSkin";

	public const string ACTIVE_ENHANCEMENT_EFFECTS             = PREFIX + "ActiveEnhancementEffect";

	public const string BOSS_IS_WAITING                        = PREFIX + "BossIsWaiting";

	public const string SOUND_ENABLED                          = PREFIX + "SoundEnabled";
	public const string MUSIC_ENABLED                          = PREFIX + "MusicEnabled";
	public const string NOTIFICATIONS_ENABLED                  = PREFIX + "NotificationsEnabled";

	public const string LOCALE                                 = PREFIX + "Locale";
	public const string LOGIN_NETWORK                          = PREFIX + "LoginNetwork";

	public const string PRESTIGE_DPS                           = PREFIX + "PrestigeDPS";
	public const string PRESTIGE_AVAILABLE                     = PREFIX + "PrestigeAvailable";
	public const string LOADED_FIRST_TIME                      = PREFIX + "LoadedFirstTime";

	public const string APP_NOTIFICATIONS                      = PREFIX + "NotificationsString";

	/// <summary>
	/// Suffixed with each weapon's stringID; it holds a whole-second charge value written by
	/// SaveWeaponsChargeTime and deleted again by LoadWeaponsChargeTime.
	/// </summary>
	public const string WEAPON_CHARGE_PROGRESS                 = PREFIX + "WeaponChargeProgress";

	/// <summary>
	/// Stores the charge of every weapon at level 1 or higher, except the Body and Secondary types,
	/// and then flushes to disk; LoadWeaponsChargeTime uses the same filter, so the two conditions
	/// must change together.
	/// </summary>
	public static void SaveWeaponsChargeTime()
	{
		foreach (MITBoosterUnit unit in MITPlayer.instance.weapons)
		{
			if (unit.unitLevel >= 1 && unit.type != MITUpgradeType.Body && unit.type != MITUpgradeType.Secondary)
			{
				// The cast drops the fraction, so a charge of 12.9 is stored as 12.
				int value = (int) unit.gun.ChargeTime.current;
				PlayerPrefs.SetInt(WEAPON_CHARGE_PROGRESS + unit.stringID, value);
				Debug.LogWarning("Save charge time for: " + unit.name + ", charge time: " + value);
			}
		}
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Advances each eligible weapon's saved charge by the seconds spent away, caps it at the gun's
	/// maximum, and then deletes the saved key.
	/// </summary>
	public static void LoadWeaponsChargeTime(float passedSeconds)
	{
		// Truncated like the save side, so 7.8 seconds away counts as 7.
		int timeToReload = (int) passedSeconds;
		Debug.LogWarning("Seconds for cooldown: " + timeToReload);
		foreach (MITBoosterUnit unit in MITPlayer.instance.weapons)
		{
			if (unit.unitLevel >= 1 && unit.type != MITUpgradeType.Body && unit.type != MITUpgradeType.Secondary)
			{
				// A missing key reads as 0, so a weapon with no saved value ends up with just the
				// elapsed seconds as its charge.
				int chargeTime = PlayerPrefs.GetInt(WEAPON_CHARGE_PROGRESS + unit.stringID);
				chargeTime += timeToReload;
				// Example: a saved value of 40 plus 30 seconds away gives 70; that is not below a
				// maximum of 60, so the else branch sets the charge to 60. A saved 20 with the
				// same gap gives 50, which is kept.
				if (chargeTime < unit.gun.ChargeTime.max)
				{
					Debug.LogWarning("Update charge. Name: " + unit.gun.name + " chargeTime = " + chargeTime);
					unit.gun.ChargeTime.current = chargeTime;
				}
				else
				{
					Debug.LogWarning("Gun with name: " + unit.gun.name + " has chargeTime max");
					unit.gun.ChargeTime.current = unit.gun.ChargeTime.max;
				}
				// Deleting makes each saved value usable once; a later load without a new save
				// starts again from 0.
				PlayerPrefs.DeleteKey(WEAPON_CHARGE_PROGRESS + unit.stringID);
			}
		}
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Resets for a fresh game: it marks every shop skin unbought in memory, deletes the listed
	/// keys, the fifty weapon slots, each achievement value, each weapon's charge key and the
	/// config version, and then saves. APP_VERSION, PREVENT_SCREEN_SLEEP and APP_NOTIFICATIONS are
	/// left untouched. MITGameController.instance, MITPlayer.instance and the achievement list must
	/// all exist when this runs.
	/// </summary>
	public static void ResetAll()
	{
		// Skin objects already loaded keep their flags in memory, so deleting BOUGHT_SKINS alone
		// would not change them; they are cleared here as well.
		foreach (AircraftSkin skin in MITGameController.instance.mShopSkins.Values)
		{
			skin.bought = false;
		}
		PlayerPrefs.DeleteKey(BODY_LEVEL);
		PlayerPrefs.DeleteKey(STAGE_INDEX);
		PlayerPrefs.DeleteKey(STAGE_WIN);
		PlayerPrefs.DeleteKey(STAGE_IS_WARP);
		PlayerPrefs.DeleteKey(STAGE_WARP_INDEX);
		PlayerPrefs.DeleteKey(MONEY_GOLD);
		PlayerPrefs.DeleteKey(MONEY_SPHERE);
		PlayerPrefs.DeleteKey(MONEY_CRYSTAL);
		PlayerPrefs.DeleteKey(LEVEL_KILLS);

		PlayerPrefs.DeleteKey(TUTORIAL_ACTIVE);
		PlayerPrefs.DeleteKey(TUTORIAL_COMPLETED);
		PlayerPrefs.DeleteKey(TUTORIAL_CURRENT_STEP_ID);
		PlayerPrefs.DeleteKey(TUTORIAL_CURRENT_STEP_INDEX);
		PlayerPrefs.DeleteKey(TUTORIAL_WAITING_STEPS);

		PlayerPrefs.DeleteKey(IDLE_MODE_ENABLED);
		PlayerPrefs.DeleteKey(TAPS_COUNT);

		PlayerPrefs.DeleteKey(WARP_NUMBER);
		PlayerPrefs.DeleteKey(WARP_EXIT_TIME);

		PlayerPrefs.DeleteKey(DAILY_MONEY_GOLD_LAST_TIME);
		PlayerPrefs.DeleteKey(DAILY_MONEY_SPHERE_LAST_TIME);

		PlayerPrefs.DeleteKey(BOUGHT_SKINS);
		PlayerPrefs.DeleteKey(CURRENT_SKIN);
		PlayerPrefs.DeleteKey(ENHANCEMENT_LEVEL);
		PlayerPrefs.DeleteKey(ACTIVE_ENHANCEMENT_EFFECTS);

		PlayerPrefs.DeleteKey(BOSS_IS_WAITING);

		PlayerPrefs.DeleteKey(EXIT_TIME);
		PlayerPrefs.DeleteKey(TOTAL_IDLE_TIME);
		PlayerPrefs.DeleteKey(TOTAL_ACTIVE_TIME);
		PlayerPrefs.DeleteKey(TAPS_COUNT);

		PlayerPrefs.DeleteKey(SOUND_ENABLED);
		PlayerPrefs.DeleteKey(MUSIC_ENABLED);
		PlayerPrefs.DeleteKey(NOTIFICATIONS_ENABLED);
		PlayerPrefs.DeleteKey(LOCALE);
		PlayerPrefs.DeleteKey(LOGIN_NETWORK);

		// Only slots 0 to 49 are cleared, matching the export and import loops.
		for (int i = 0; i < 50; i++)
		{
			PlayerPrefs.DeleteKey(WEAPON + i);
		}

		foreach (Achievement achievementDesc in AchievementsController.mAchievements)
		{
			PlayerPrefs.DeleteKey(ACHIEVEMENT_VALUE + achievementDesc.string_id);
		}

		PlayerPrefs.DeleteKey(PRESTIGE_DPS);
		PlayerPrefs.DeleteKey(PRESTIGE_AVAILABLE);

		PlayerPrefs.DeleteKey(LOADED_FIRST_TIME);

		// Unlike the charge save and load, this loop covers every weapon regardless of level or
		// type.
		foreach (MITBoosterUnit weapon in MITPlayer.instance.weapons)
		{
			PlayerPrefs.DeleteKey(WEAPON_CHARGE_PROGRESS + weapon.stringID);	
		}

		// Also clears the stored config version, whose key is defined on GameConfigReader.
		PlayerPrefs.DeleteKey(GameConfigReader.CONFIG_VERSION_KEY);

		PlayerPrefs.Save();
	}

    //
    //  Serialization
    //

    public static string SerializeAllToJSON()
    {
        // Each FillData call stores the saved value or, when the key is absent, the given default.
        // The type of the default picks the overload, so the JSON value becomes a string, int or
        // float to match. Example: with no stage saved, STAGE_INDEX exports as 1 while the other
        // stage keys export as 0. Sound, music, locale, exit and total times, daily reward times,
        // prestige and charge keys are not exported.
        Dictionary<string, object> data = new Dictionary<string, object>();
    	FillData(data, APP_VERSION, "");

        FillData(data, BODY_LEVEL, 0);
        FillData(data, STAGE_INDEX, 1);
        FillData(data, STAGE_WIN, 0);
        FillData(data, STAGE_IS_WARP, 0);
        FillData(data, STAGE_WARP_INDEX, 0);
        FillData(data, MONEY_GOLD, "");
        FillData(data, MONEY_SPHERE, "");
        FillData(data, MONEY_CRYSTAL, "");
        FillData(data, LEVEL_KILLS, 0);

        FillData(data, TUTORIAL_ACTIVE, 0);
        FillData(data, TUTORIAL_COMPLETED, "");
        FillData(data, TUTORIAL_CURRENT_STEP_ID, 0);
        FillData(data, TUTORIAL_CURRENT_STEP_INDEX, 0);
        FillData(data, TUTORIAL_WAITING_STEPS, "");

        FillData(data, IDLE_MODE_ENABLED, 0);
        FillData(data, TAPS_COUNT, 0);

        FillData(data, WARP_NUMBER, 0);
        // This key is exported with the string overload, so its default is the text "0" rather
        // than the number.
        FillData(data, WARP_EXIT_TIME, "0");

        FillData(data, ENHANCEMENT_LEVEL, 0);

        FillData(data, BOUGHT_SKINS, "");
        FillData(data, CURRENT_SKIN, "");
        FillData(data, ACTIVE_ENHANCEMENT_EFFECTS, "");

        FillData(data, BOSS_IS_WAITING, 0);

        FillData(data, NOTIFICATIONS_ENABLED, 1);
        FillData(data, LOGIN_NETWORK, "");

        for (int i=0; i<50; i++)
        {
            FillData(data, WEAPON + i, 0);
        }

        foreach (Achievement achievementDesc in AchievementsController.mAchievements)
        {
            // The float cast selects the float overload, so achievement values are read with
            // GetFloat.
            FillData(data, ACHIEVEMENT_VALUE + achievementDesc.string_id, (float)0);
        }

        return Json.Serialize(data);
    }

	public static void DeserializeFromJSON(string json)
	{
		// The cast expects the text to be a JSON object. Only keys present in it are written, so
		// anything missing keeps its current PlayerPrefs value. Each key is read back with the
		// same type it is exported with, and nothing here calls PlayerPrefs.Save.
		Dictionary<string, object> data = (Dictionary<string, object>)Json.Deserialize(json);

		ReadDataString(data, APP_VERSION);

        ReadDataInt(data, BODY_LEVEL);
        ReadDataInt(data, STAGE_INDEX);
        ReadDataInt(data, STAGE_WIN);
        ReadDataInt(data, STAGE_IS_WARP);
        ReadDataInt(data, STAGE_WARP_INDEX);
        ReadDataString(data, MONEY_GOLD);
        ReadDataString(data, MONEY_SPHERE);
        ReadDataString(data, MONEY_CRYSTAL);
        ReadDataInt(data, LEVEL_KILLS);

        ReadDataInt(data, TUTORIAL_ACTIVE);
        ReadDataString(data, TUTORIAL_COMPLETED);
        ReadDataInt(data, TUTORIAL_CURRENT_STEP_ID);
        ReadDataInt(data, TUTORIAL_CURRENT_STEP_INDEX);
        ReadDataString(data, TUTORIAL_WAITING_STEPS);

        ReadDataInt(data, IDLE_MODE_ENABLED);
        ReadDataInt(data, TAPS_COUNT);

        ReadDataInt(data, WARP_NUMBER);
        ReadDataString(data, WARP_EXIT_TIME);

        ReadDataInt(data, ENHANCEMENT_LEVEL);

        ReadDataString(data, BOUGHT_SKINS);
        ReadDataString(data, CURRENT_SKIN);
        ReadDataString(data, ACTIVE_ENHANCEMENT_EFFECTS);

        ReadDataInt(data, BOSS_IS_WAITING);

        ReadDataInt(data, NOTIFICATIONS_ENABLED);
        ReadDataString(data, LOGIN_NETWORK);

        for (int i=0; i<50; i++)
        {
            ReadDataInt(data, WEAPON + i);
        }

        foreach (Achievement achievementDesc in AchievementsController.mAchievements)
        {
           ReadDataFloat(data, ACHIEVEMENT_VALUE + achievementDesc.string_id);
        }
	}

    /// <summary>
    /// The three FillData overloads differ only in which PlayerPrefs getter they call, and C#
    /// overload resolution picks one from the default's static type.
    /// </summary>
    static void FillData(Dictionary<string, object> data, string key, string default_value)
    {
        data[key] = PlayerPrefs.GetString(key, default_value);
    }

    static void FillData(Dictionary<string, object> data, string key, int default_value)
    {
        data[key] = PlayerPrefs.GetInt(key, default_value);
    }

    static void FillData(Dictionary<string, object> data, string key, float default_value)
    {
        data[key] = PlayerPrefs.GetFloat(key, default_value);
    }

    /// <summary>
    /// Convert.ToInt32 narrows the boxed number the JSON parser produced; a fractional value is
    /// rounded. A value that cannot convert, such as text or 3000000000 beyond int range, throws,
    /// is swallowed, and leaves the old value in place.
    /// </summary>
    static void ReadDataInt(Dictionary<string, object> data, string key)
    {
        Debug.Log("[PlayerPrefsParams] ReadDataInt " + key);
        if (data.ContainsKey(key))
        {
            try
            {
				PlayerPrefs.SetInt(key, Convert.ToInt32(data[key]));
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Same pattern as ReadDataInt. Convert.ToSingle narrows to float, so very long fractions lose
    /// digits.
    /// </summary>
    static void ReadDataFloat(Dictionary<string, object> data, string key)
    {
        Debug.Log("[PlayerPrefsParams] ReadDataFloat " + key);
        if (data.ContainsKey(key))
        {
            try
            {
				PlayerPrefs.SetFloat(key, Convert.ToSingle(data[key]));
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Accepts any JSON value, because Convert.ToString turns numbers into text using the current
    /// culture.
    /// </summary>
    static void ReadDataString(Dictionary<string, object> data, string key)
    {
        Debug.Log("[PlayerPrefsParams] ReadDataString " + key);
        if (data.ContainsKey(key))
        {
            try
            {
				PlayerPrefs.SetString(key, Convert.ToString(data[key]));
            }
            catch
            {
            }
        }
    }

    //
    // Get
    //

    public static Dictionary<string, string> GetAllStringParams()
    {
        // The result holds only keys that exist in PlayerPrefs, so an absent key is left out
        // rather than mapped to a default; the read delegate adds to the captured data dictionary.
        Dictionary<string, string> data = new Dictionary<string, string>();

        Action<string> read = delegate(string key)
        {
            if (PlayerPrefs.HasKey(key)) data[key] = PlayerPrefs.GetString(key);
        };

        read(APP_VERSION);

        read(MONEY_GOLD);
        read(MONEY_SPHERE);
        read(MONEY_CRYSTAL);
        
        read(TUTORIAL_COMPLETED);
        read(TUTORIAL_WAITING_STEPS);

        read(BOUGHT_SKINS);
        read(CURRENT_SKIN);
        read(ACTIVE_ENHANCEMENT_EFFECTS);

        read(BOSS_IS_WAITING);

        read(LOGIN_NETWORK);

        return data;
    }

    /// <summary>
    /// Same presence rule as the string version; of the fifty weapon slots, only those actually
    /// saved appear.
    /// </summary>
    public static Dictionary<string, int> GetAllIntParams()
    {
        Dictionary<string, int> data = new Dictionary<string, int>();

        Action<string> read = delegate(string key)
        {
            if (PlayerPrefs.HasKey(key)) data[key] = PlayerPrefs.GetInt(key);
        };

        read(BODY_LEVEL);
        read(STAGE_INDEX);
        read(STAGE_WIN);
        read(STAGE_IS_WARP);
        read(STAGE_WARP_INDEX);
        read(LEVEL_KILLS);

        read(TUTORIAL_ACTIVE);
        read(TUTORIAL_CURRENT_STEP_ID);
        read(TUTORIAL_CURRENT_STEP_INDEX);

        read(IDLE_MODE_ENABLED);
        read(TAPS_COUNT);

        read(WARP_NUMBER);
        read(WARP_EXIT_TIME);

        read(ENHANCEMENT_LEVEL);

        read(NOTIFICATIONS_ENABLED);

        for (int i=0; i<50; i++)
        {
            read(WEAPON + i);
        }

        return data;
    }

    /// <summary>
    /// Holds one entry per achievement that has a saved value.
    /// </summary>
    public static Dictionary<string, float> GetAllFloatParams()
    {
        Dictionary<string, float> data = new Dictionary<string, float>();

        Action<string> read = delegate(string key)
        {
            if (PlayerPrefs.HasKey(key)) data[key] = PlayerPrefs.GetFloat(key);
        };

        foreach (Achievement achievementDesc in AchievementsController.mAchievements)
        {
            read(ACHIEVEMENT_VALUE + achievementDesc.string_id);
        }

        return data;
    }

	/// <summary>
	/// Gold is stored as text and parsed with the current culture. Call this only once the key
	/// holds a number, since an absent or empty value makes Single.Parse throw.
	/// </summary>
	public static float GetMoneyGold()
	{
		return Single.Parse(PlayerPrefs.GetString(MONEY_GOLD));
	}

	/// <summary>
	/// Same contract as GetMoneyGold, for crystals.
	/// </summary>
	public static float GetMoneyCrystal()
	{
		return Single.Parse(PlayerPrefs.GetString(MONEY_CRYSTAL));
	}

	/// <summary>
	/// Returns 1.0 when the key is absent or its text does not parse. Parsing uses the invariant
	/// culture to match SavePrestigeDps, so a stored "2.5" returns 2.5.
	/// </summary>
	public static double GetPrestigeDpsMult()
	{
		double dpsMultiply = 1.0;
		try
		{
			dpsMultiply = double.Parse(PlayerPrefs.GetString(PRESTIGE_DPS), NumberStyles.Number, CultureInfo.InvariantCulture);
		}
		catch
		{
		}
		return dpsMultiply;
	}

	public static void SavePrestigeDps(double pDps)
	{
		// The invariant culture keeps a dot as the decimal mark whatever the device locale, so 2.5
		// is stored as "2.5" and never "2,5".
		PlayerPrefs.SetString(PRESTIGE_DPS, Convert.ToString(pDps, CultureInfo.InvariantCulture));
	}

	public static void SavePrestigeAlreadyAvailable(bool pAvailable)
	{
		// Booleans are stored as the ints 1 and 0.
		int availableInt = pAvailable == true ? 1 : 0;
		PlayerPrefs.SetInt(PRESTIGE_AVAILABLE, availableInt);
	}

	public static bool GetPrestigeAlreadyAvailable()
	{
		// An absent key reads as 0, so prestige counts as not yet available by default.
		return PlayerPrefs.GetInt(PRESTIGE_AVAILABLE) == 1;
	}

	public static void SaveSceneLoadedFirstTime(bool fTime)
	{
		int fTimeInt = fTime == true ? 1 : 0;
		PlayerPrefs.SetInt(LOADED_FIRST_TIME, fTimeInt);
	}

	public static bool GetSceneLoadedFirstTime()
	{
		// The opposite default to the prestige flag: with no saved value the scene counts as
		// loaded for the first time, and only a stored 0 makes this false.
		return PlayerPrefs.HasKey(LOADED_FIRST_TIME) == false || PlayerPrefs.GetInt(LOADED_FIRST_TIME) == 1;
	}

	/// <summary>
	/// Clears run progress for a prestige restart. Crystals, tutorial state, skins, settings, daily
	/// reward times and weapon charge keys are kept. It then stores the prestige multiplier, the
	/// availability flag and the first-load flag from MITGameController, resets the notify panel
	/// and saves.
	/// </summary>
	public static void PrestigeRestartReset()
	{
		PlayerPrefs.DeleteKey(BODY_LEVEL);
		PlayerPrefs.DeleteKey(STAGE_INDEX);
		PlayerPrefs.DeleteKey(STAGE_WIN);
		PlayerPrefs.DeleteKey(STAGE_IS_WARP);
		PlayerPrefs.DeleteKey(STAGE_WARP_INDEX);
		PlayerPrefs.DeleteKey(MONEY_GOLD);
		PlayerPrefs.DeleteKey(MONEY_SPHERE);
		PlayerPrefs.DeleteKey(LEVEL_KILLS);

		PlayerPrefs.DeleteKey(WARP_NUMBER);
		PlayerPrefs.DeleteKey(WARP_EXIT_TIME);

		PlayerPrefs.DeleteKey(ENHANCEMENT_LEVEL);
		PlayerPrefs.DeleteKey(ACTIVE_ENHANCEMENT_EFFECTS);

		PlayerPrefs.DeleteKey(BOSS_IS_WAITING);

		PlayerPrefs.DeleteKey(EXIT_TIME);
		PlayerPrefs.DeleteKey(TOTAL_IDLE_TIME);
		PlayerPrefs.DeleteKey(TAPS_COUNT);

		for (int i = 0; i < 50; i++)
		{
			PlayerPrefs.DeleteKey(WEAPON + i);
		}

		foreach (Achievement achievementDesc in AchievementsController.mAchievements)
		{
			PlayerPrefs.DeleteKey(ACHIEVEMENT_VALUE + achievementDesc.string_id);
		}

		// These writes must come after the deletes; they copy values held on MITGameController
		// into PlayerPrefs so they are still there after the controller is destroyed and the scene
		// reloads.
		SavePrestigeDps (MITGameController.PrestigeMultiplyer);
		SavePrestigeAlreadyAvailable (MITGameController.instance.PrestigeAlreadyAllowed);

		SaveSceneLoadedFirstTime (MITGameController.SceneLoadedFirstTime);

		PanelToggleNotify.instance.ResetState();
		
		PlayerPrefs.Save();
	}
}
