using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Statistics : MonoBehaviour 
{
	public const string EVENT_WEAPON_BOUGHT = "Weapon bought";
	public const string EVENT_LEVEL_REACHED = "Level reached";
	public const string EVENT_FIGHT_BOSS = "Fight boss";
	public const string EVENT_BODY_UPGRADE = "Body upgrade";
	public const string EVENT_ENHANCEMENT_BOUGHT = "Enhancement bought";
	public const string EVENT_SKIN_BOUGHT = "Skin bought";
	public const string EVENT_ACHIEVEMENT = "Achievement reached";
	public const string EVENT_WARP_ENTER = "Warp enter";
	public const string EVENT_WARP_EXIT = "Warp exit";
	public const string EVENT_ADS_OFFER_WINDOW = "Ads offer window";
	public const string EVENT_ADS_WATCHED = "Ads watched";
	public const string EVENT_ADS_REJECTED = "Ads rejected";
	public const string EVENT_ADS_FAILED = "Ads failed";
	public const string EVENT_ADS_INTERSTITIAL = "Ads interstitial";
	public const string EVENT_IAP_INIT_PURCHASE = "IAP init purchase";
	public const string EVENT_IAP_BOUGHT = "IAP bought";
	public const string EVENT_FPS = "FPS";
	public const string EVENT_WEAPON_INFO_OPEN = "Weapon info open";
	public const string EVENT_SKINS_WINDOW_OPEN = "Skins window open";
	public const string EVENT_IAP_WINDOW_OPEN = "IAP window open";
	public const string EVENT_ACHIEVEMENTS_WINDOW_OPEN = "Achievements window open";
	public const string EVENT_WARP_WINDOW_OPEN = "Warp window open";
	public const string EVENT_LOCALE_CHANGED = "Locale changed";
	public const string EVENT_TUTORIAL_SHOWN = "Tutorial shown";
	public const string EVENT_TUTORIAL_COMPLETED = "Tutorial completed";
	public const string PROPERTY_LEVEL = "Level";
	public const string PROPERTY_MONEY_GOLD = "Money Gold";
	public const string PROPERTY_MONEY_SPHERE = "Money Sphere";
	public const string PROPERTY_MONEY_CRYSTAL = "Money Crystal";
	public const string PROPERTY_ENHANCEMENT = "Enhancement";
	public const string PROPERTY_BODY_LEVEL = "Body level";
	public const string PROPERTY_DPS = "DPS";
	public const string PROPERTY_WEAPON_LEVEL = "Weapon level ";
	public const string PROPERTY_ACHIEVEMENT = "Achievement ";
	public const string PROPERTY_MUSIC = "Music";
	public const string PROPERTY_SOUND = "Sound";
	public const string PROPERTY_LOCALE = "Locale";
	private const string PROPERTY_APP_VERSION = "App version";
	public const string PROPERTY_BALANCE_VERSION = "Balance version";
	public const string EVENT_PRESTIGE_USED = "Prestige used";
	

	private void Awake() 
	{
		Amplitude amplitude = Amplitude.Instance;
		amplitude.logging = false;
		amplitude.trackSessionEvents(true);
		#if UNITY_ANDROID && !UNITY_EDITOR
		amplitude.init("YOUR_AMPLITUDE_ANDROID_API_KEY");
		#elif UNITY_IOS && !UNITY_EDITOR
		amplitude.init("YOUR_AMPLITUDE_IOS_API_KEY");
		#else
		amplitude.init("00000000000000000000000000000000");
		#endif
		Amplitude.Instance.setUserProperty(PROPERTY_APP_VERSION, Application.version);
	}
	
	public static void SetUserID(string uid)
	{
		Amplitude.Instance.setUserId(uid);
	}
	
	public static void SetUserProperty(string name, string value)
	{
		Amplitude.Instance.setUserProperty(name, value);
	}
	
	public static void SetUserProperty(string name, int value)
	{
		Amplitude.Instance.setUserProperty(name, value);
	}
	
	public static void SetUserProperty(string name, float value)
	{
		Amplitude.Instance.setUserProperty(name, value);
	}
	
	public static void SetUserProperty(string name, double value)
	{
		Amplitude.Instance.setUserProperty(name, value);
	}
	
	public static void SetUserProperty(string name, bool value)
	{
		Amplitude.Instance.setUserProperty(name, value);
	}
	
	public static void SetUserProperty<T>(string name, IList<T> value)
	{
		Amplitude.Instance.setUserProperty<T>(name, value);
	}
	
	public static void SetUserProperty(string name, IDictionary<string, object> value)
	{
		Amplitude.Instance.setUserProperty(name, value);
	}
	
	public static void TrackEvent(string name)
	{
		Amplitude.Instance.logEvent(name);
	}
	
	public static void TrackEvent(string name, IDictionary<string, object> properties)
	{
		Amplitude.Instance.logEvent(name, properties);
	}

	public static void TrackEvent(string name, string propertie_name, object property_value)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>(1);
		properties[propertie_name] = property_value;
		TrackEvent(name, properties);
	}

	public static void TrackEvent(string name, object property_value)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>(1);
		properties["value"] = property_value;
		TrackEvent(name, properties);
	}
}
