/*
 * Provides game configuration access as a scene singleton: Awake registers the instance and adds a
 * GameConfigReader, and Start marks initialization finished. The static getters for stages, weapon
 * and enemy parameters return new empty collections, and the other Get methods do nothing.
 * hexToColor and GetEnemiesList do real parsing.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class SpreadsheetEntity : MonoBehaviour
{
    public static SpreadsheetEntity instance;

    bool inited;
    public bool isConnected;
    public bool mInitialationFinished;

    /// <summary>
    /// Taken from the GAME_CONFIG_URL environment variable when it is set.
    /// </summary>
    public string configURL = System.Environment.GetEnvironmentVariable("GAME_CONFIG_URL") ?? "http://cdn.example/test/gameparams.cfg";

    /// <summary>
    /// Reads instance directly, so Awake must have run first. InitialationFinished is the getter
    /// that checks for null.
    /// </summary>
    public static bool IsInited
    {
        get
        {
            return instance.inited;
        }
    }

    public static bool IsConnected
    {
        get
        {
            return instance.isConnected;
        }
    }

    public static bool InitialationFinished
    {
        get
        {
            return instance != null && instance.mInitialationFinished;
        }
    }

    void Awake()
    {
        instance = this;
        gameObject.AddComponent<GameConfigReader>();
    }

    void Start()
    {
        mInitialationFinished = true;
    }

    public static void GetPlayerParams()
    {
    }

    public static void GetDifficultyCoefs()
    {
    }

    public static List<MITBattleStage> GetStages()
    {
        return new List<MITBattleStage>();
    }

    public static Color hexToColor( string hex )
    {
        // Every "0x" and "#" is removed, not only a prefix.
        hex = hex.Replace("0x", "");
        hex = hex.Replace("#", "");
        byte a = 255;
        // The first six hex digits give red, green and blue, and an 8-character string adds alpha
        // while other lengths keep 255. For example, "#FF8000" gives (1, 128/255, 0, 1). Fewer
        // than six digits make Substring throw.
        byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
        if (hex.Length == 8)
        {
            a = byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber);
        }
        return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
    }

    public static Dictionary<string, MITGunLevelParameters> GetWeaponParams()
    {
        return new Dictionary<string, MITGunLevelParameters>();
    }

    /// <summary>
    /// Splits a comma-separated list, skipping every space even inside names, and keeps only names
    /// GetEnemyParams returns parameters for. For "grunt, tank", the comma flushes "grunt", the
    /// space is skipped and the final letter completes "tank", giving two elements if both are
    /// known.
    /// </summary>
    internal List<MITSpawnElement> GetEnemiesList( string names )
    {
        List<MITSpawnElement> result = new List<MITSpawnElement>();
        string str = "";
        // Trailing spaces are dropped, so the last name still ends the string and is flushed.
        names = names.TrimEnd(' ');
        for (int i = 0; i < names.Length; i++)
        {
            switch (names[i])
            {
                case ' ':
                    break;
                case ',':
                    // The spawn chance and health come from the lookup, and the name doubles as
                    // the path.
                    MITEnemyParams par = MITGameController.GetEnemyParams(str);
                    if (par != null)
                    {
                        result.Add(new MITSpawnElement
                        {
                            name = str,
                            path = str,
                            chance = par.spawnChance,
                            enemyHealth = par.health
                        });
                    }
                    str = "";
                    break;
                default:
                    // The last character completes the final name, since no comma follows it.
                    if (i == names.Length - 1)
                    {
                        str += names[i].ToString();
                        MITEnemyParams par2 = MITGameController.GetEnemyParams(str);
                        if (par2 != null)
                        {
                            result.Add(new MITSpawnElement
                            {
                                name = str,
                                path = str,
                                chance = par2.spawnChance,
                                enemyHealth = par2.health
                            });
                        }
                        str = "";
                    }
                    else
                    {
                        str += names[i].ToString();
                    }
                    break;
            }
        }
        return result;
    }

    public static Dictionary<string, MITEnemyParams> GetEnemiesParams()
    {
        return new Dictionary<string, MITEnemyParams>();
    }

    public static void GetEnhancements()
    {
    }

    public static void GetAchievements()
    {
    }

    public static void GetSkins()
    {
    }

    public static void GetSuperWeaponsEffects()
    {
    }

    public static void GetBodyPrices()
    {
    }

    public static void GetIAPCoefs()
    {
    }
}
