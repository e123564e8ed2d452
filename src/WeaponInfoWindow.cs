/*
 * A popup that shows a gun's icon, rank, damage, level, name and description, plus a freshly
 * instantiated aircraft preview. Show replaces any previous preview, stores the gun and activates
 * the window. OnEnable hides the listed objects, remembering their states, and fills the labels.
 * OnDisable restores those states and destroys the preview. CloseWindow, also on Escape, restores
 * the upgrade and top panels first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CyroNor.Utils;
using System.Text;

public class WeaponInfoWindow : MonoBehaviour 
{
	public List<GameObject> objectsToHide = new List<GameObject>();
	private static WeaponInfoWindow mInstance;
	
	public WeaponInfoWindowAircraft aircraft;
	public Image icon;
	public Image rank;

	public Text labelDamageValue;
	public Text labelLevelValue;
	public Text labelWeaponName;
	public Text labelWeaponDescription;

	Dictionary<GameObject, bool> objectsVisibleBeforeHide;

	MITGun mGun;

	static string AIRCRAFT_PREFAB_PATH = "Prefabs/WeaponInfoWindowAircraft";

	/// <summary>
	/// Taken from MITUI on first use, then cached in mInstance.
	/// </summary>
	private static WeaponInfoWindow instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = MITUI.instance.weaponInfoWindow;
			}
			return mInstance;
		}
	}
	
	public static void Show(MITGun gun, Sprite icon_sprite, Sprite rank_sprite)
	{
		if (instance.aircraft != null)
		{
			Destroy(instance.aircraft.gameObject);
		}

        // mGun must be set before SetActive(true), since OnEnable reads it to fill the labels.
        instance.mGun = gun;

        instance.aircraft = Instantiate(Resources.Load<WeaponInfoWindowAircraft>(AIRCRAFT_PREFAB_PATH));
        instance.aircraft.transform.parent = null;

        instance.aircraft.Init(gun);

        instance.gameObject.SetActive(true);

        if (instance.icon != null)
        {
            instance.icon.sprite = icon_sprite;
        }

        if (instance.rank != null)
        {
            if (rank_sprite != null)
            {
                instance.rank.sprite = rank_sprite;
                instance.rank.gameObject.SetActive(true);
            }
            else
            {
                instance.rank.gameObject.SetActive(false);
            }
        }

		MITUI.instance.HideAndDisableUpgradePanel();
	}

    void OnEnable()
	{
		MITUI.LockPopups();

        if (objectsVisibleBeforeHide == null)
		{
			objectsVisibleBeforeHide = new Dictionary<GameObject, bool>(objectsToHide.Count);
		}

        foreach (var go in objectsToHide)
		{
			if (go == null) continue;

			objectsVisibleBeforeHide[go] = go.activeSelf;
			go.SetActive(false);
		}

		if (labelLevelValue != null)
		{
			// A gun at level 0 or below is shown as level 1, with damage and name taken from the
			// level-1 parameters.
			labelLevelValue.text = mGun.Level > 0 ? mGun.Level.ToString() : 1.ToString();
		}

		if (labelDamageValue != null)
		{
			if (mGun.Level > 0)
			{
				// Damage per second is shown when positive, otherwise per-shot damage.
				if (mGun.DamagePerSecond > MITNumberValue.Zero)
				{
					labelDamageValue.text = mGun.DamagePerSecond.ToRoundedString();
				}
				else
				{
					labelDamageValue.text = mGun.Damage.ToRoundedString();
				}
			}
			else
			{
				var param = mGun.gunData.GetParametersByLevel(1);
				// The level-1 value is scaled by DamageMultiplyer: damage 10 with multiplier 1.5
				// shows 15 before rounding.
				labelDamageValue.text = ((param.DamagePerSecond > MITNumberValue.Zero ? param.DamagePerSecond : param.damage) * mGun.DamageMultiplyer).ToRoundedString();
			}
		}

		string stringID = mGun.Level > 0 ? mGun.parameters.stringID : mGun.gunData.GetParametersByLevel(1).stringID;

		if (labelWeaponName != null)
		{
			labelWeaponName.text = CyroNor.Utils.LocaleManager.GetString(stringID);
		}

		if (labelWeaponDescription != null)
		{
			// The description key is the name key with _DESCRIPTION appended.
			labelWeaponDescription.text = CyroNor.Utils.LocaleManager.GetString(stringID + "_DESCRIPTION");
		}

		Statistics.TrackEvent("Weapon info open");
	}

	void OnDisable()
	{
        MITUI.UnlockPopups();

        if (aircraft != null)
        {
            Destroy(aircraft.gameObject);
            aircraft = null;
        }

        if (objectsVisibleBeforeHide != null)
		{
			foreach (var go in objectsToHide)
			{
				if (go == null) continue;

				// Each object returns to its state recorded on enable, so ones already hidden stay
				// hidden.
				go.SetActive(objectsVisibleBeforeHide[go]);
			}

			objectsVisibleBeforeHide.Clear();
		}
	}
        
	public void CloseWindow()
	{
		MITUI.instance.RestoreUpgradePanel();
		MITUI.instance.topPanel.SetActive(true);
		gameObject.SetActive(false);
	}

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CloseWindow();
        }
    }
}
