using UnityEngine;
using Newtonsoft.Json;
using System.IO;

public enum KeyPrefs
{
    MONEY,
    GOLD,
    SPHERE,
    CRYSTALL,

    IAP_CURRENCY,

    ADS_END_TIME,
    ADS_GIVEN_MONEY,
    ADS_GIVEN_SPHERES,
    ADS_GIVEN_DIAMONDS,

    ADS_GIVEN_REWARDS,
    ADS_TIME,
    ADS_GIVEN_ADS,

    GIFT_TIME,
    GIFT_GIVEN,
    GIFT_REWARDS,
    CASE_COUNTER,
    FINGER_PRINTS,
    FIRST_BONUS

}

public static class MITJSONPrefs
{
    private static string prefsFolder = "JNJSONPrefs" + Path.DirectorySeparatorChar;

    public static string GetPrefFilePathForKey( KeyPrefs key )
    {
        return prefsFolder + key;
    }

    public static bool Exists( KeyPrefs key )
    {
        return File.Exists(GetPrefFilePathForKey(key));
    }

    public static T Load<T>( KeyPrefs key )
    {
#if !UNITY_WP8
        if (Exists(key) == false)
        {
            return default(T);
        }
#endif
        string json = File.ReadAllText(GetPrefFilePathForKey(key));
        return JsonConvert.DeserializeObject<T>(json);
    }

    public static void Save( KeyPrefs key, object value )
    {
        string json = JsonConvert.SerializeObject(value);
        if (Directory.Exists(prefsFolder) == false)
        {
            Directory.CreateDirectory(prefsFolder);
        }
        File.WriteAllText(GetPrefFilePathForKey(key), json);
    }

    public static void Delete( KeyPrefs key )
    {
        if (Directory.Exists(prefsFolder) == false)
        {
            return;
        }
        if (Exists(key))
        {
            File.Delete(GetPrefFilePathForKey(key));
        }
    }
}
