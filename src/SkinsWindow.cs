using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using CyroNor.Utils;

public class SkinsWindow : MonoBehaviour 
{
	public string mBoughtSkin = "Default_Skin";

	private static string AIRCRAFT_PREFAB_PATH = "Prefabs/SkinsWindowAircraft";

	private GameObject mAircraft;
	public List<GameObject> objectsToHide = new List<GameObject>();
	
	public Transform container;
	public SkinsWindowItem protoItem;
	
	public Text textSkinName;
	public Text textSkinNote;
	public Text textPrice;
	public Button btnBuy;
	public Text textBtnBuy;
	
	private AircraftSkin mSelectedSkin;
	private SkinsWindowItem mSelectedItem;

	private Dictionary<GameObject, bool> objectsVisibleBeforeHide;
	
	private void FillItems()
	{
		for (int i = container.transform.childCount - 1; i >= 0; i--)
		{
			GameObject go = container.transform.GetChild(i).gameObject;
			go.SetActive(false);
			if (go != protoItem.gameObject)
				Destroy(go);
		}
		
		string selected_skin = PlayerPrefs.GetString("com.cyronor.tapodyssey.CurrentSkin", "");
		
		foreach (var skin in MITGameController.instance.mShopSkins.Values)
		{
			// Small hack for compatibility
			if (!skin.bought)
			{
				if (skin.GetPriceSphere().Value + skin.GetPriceCrystal().Value <= 0)
					skin.bought = true;
			}
			
			SkinsWindowItem item = Instantiate(protoItem);
			if (item != null)
			{
				item.SetData(skin);
				item.mSkinsWindow = this;
				item.transform.parent = container;
				item.transform.localScale = Vector3.one;
				item.gameObject.SetActive(true);
				if (!string.IsNullOrEmpty(selected_skin) && skin.texture.Equals(selected_skin))
				{
					item.GetComponent<Toggle>().isOn = true;
					selected_skin = null;
				}
			}
		}
	}
	
	void OnEnable()
	{
		MITUI.LockPopups();
		mBoughtSkin = PlayerPrefs.GetString("com.cyronor.tapodyssey.CurrentSkin", mBoughtSkin);

		mAircraft = Instantiate(Resources.Load(AIRCRAFT_PREFAB_PATH)) as GameObject;
		mAircraft.transform.parent = null;

		if (objectsVisibleBeforeHide == null)
			objectsVisibleBeforeHide = new Dictionary<GameObject, bool>(objectsToHide.Count);

		foreach (var item in objectsToHide)
		{
			if (item != null)
			{
				objectsVisibleBeforeHide[item] = item.activeSelf;
				item.SetActive(false);
			}
		}
		
		if (textSkinName != null)
			textSkinName.text = "";
		if (textSkinNote != null)
			textSkinNote.text = "";
		if (btnBuy != null)
		{
			btnBuy.interactable = false;
			btnBuy.targetGraphic.raycastTarget = false;
		}

		if (textBtnBuy != null)
			textBtnBuy.text = LocaleManager.GetString("SKINS_SET");
		
		FillItems();

		Statistics.TrackEvent(Statistics.EVENT_SKINS_WINDOW_OPEN);
	}

	void OnDisable()
	{
		MITUI.UnlockPopups();

		MITPlayer.instance.ChangeSkin(mBoughtSkin);
		MITUI.instance.RecalculateWeaponsDamage();

		if (mAircraft != null)
		{
			Destroy(mAircraft);
			mAircraft = null;
		}

		if (objectsVisibleBeforeHide != null)
		{
			foreach (var item in objectsToHide)
			{
				if (item != null)
					item.SetActive(objectsVisibleBeforeHide[item]);

			}

			objectsVisibleBeforeHide.Clear();
		}
	}
	
	internal void SelectSkin(AircraftSkin skin, SkinsWindowItem item)
	{
		mSelectedSkin = skin;
		
		MITPlayer.instance.ChangeSkin(mSelectedSkin.texture);

		if (btnBuy != null)
		{
			btnBuy.interactable = !mSelectedSkin.texture.Equals(mBoughtSkin);
			btnBuy.targetGraphic.raycastTarget = btnBuy.interactable;
		}

		if (textBtnBuy != null)
			textBtnBuy.text = LocaleManager.GetString(skin.bought ? "SKINS_SET" : "SKINS_BUY");

		mSelectedItem = item;

		if (textSkinName != null)
			textSkinName.text = LocaleManager.GetString(skin.string_id).Replace("\n", " ");

		if (textSkinNote != null)
			textSkinNote.text = LocaleManager.GetString(skin.string_id + "_NOTE");
	}
	
	public void BuySelectedSkin()
	{
		if (mSelectedSkin == null)
			return;

		if (mSelectedSkin.bought)
		{
			mBoughtSkin = mSelectedSkin.texture;
			MITPlayer.instance.ChangeSkin(mBoughtSkin);

			if (btnBuy != null)
			{
				btnBuy.interactable = false;
				btnBuy.targetGraphic.raycastTarget = false;
			}

			if (textBtnBuy != null)
				textBtnBuy.text = LocaleManager.GetString("SKINS_SET");

			return;
		}
		
		MITNumberValue priceSphere = mSelectedSkin.GetPriceSphere();
		MITNumberValue priceCrystal = mSelectedSkin.GetPriceCrystal();
		
		if (MITGameController.HaveMoneySphere(priceSphere) && MITGameController.HaveMoneyCrystal(priceCrystal))
		{
			if (priceSphere.Value > 0)
				MITGameController.instance.ChangeMoney(priceSphere * -1, MITGameController.Currency.Sphere);
			
			if (priceCrystal.Value > 0)
				MITGameController.instance.ChangeMoney(priceCrystal * -1, MITGameController.Currency.Crystal);

			mSelectedSkin.bought = true;
			mBoughtSkin = mSelectedSkin.texture;

			MITPlayer.instance.ChangeSkin(mSelectedSkin.texture);
			
			if (mSelectedItem != null)
				mSelectedItem.SetData(mSelectedSkin);

			if (btnBuy != null)
			{
				btnBuy.interactable = false;
				btnBuy.targetGraphic.raycastTarget = false;
			}

			if (textBtnBuy != null)
				textBtnBuy.text = LocaleManager.GetString("SKINS_SET");
			
			AchievementsController.AddTaskValue(AchievementTaskType.BuySkins, 1, true);
		}
		else
		{
			CommonNotify.Show(LocaleManager.GetString("SKINS_NOT_ENOUGH_MONEY_HEADER"),
			                  LocaleManager.GetString("SKINS_NOT_ENOUGH_MONEY_TEXT"),
			                  CommonNotify.IconType.Negative);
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
#if UNITY_ANDROID
		if (Input.GetKeyDown(KeyCode.Escape))
        {
			CloseWindow();
        }
#endif
    }
}
