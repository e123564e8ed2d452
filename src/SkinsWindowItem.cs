/*
 * Shows one skin in the skins list, with its name, crystal price or bought mark, and icon. When
 * its Toggle turns on, it reports the skin to the owning SkinsWindow.
 */
using UnityEngine;
using UnityEngine.UI;
using CyroNor.Utils;

public class SkinsWindowItem : MonoBehaviour
{
	private static Sprite[] mIcons;
	
	public Text textName;
	public Text textPrice;
	public Text textBought;
	public GameObject iconCurrency;
	public Image imageIcon;
	
	internal SkinsWindow mSkinsWindow;
	
	private AircraftSkin mSkin;
	
	private Toggle mToggle;
	
	
	public void SetData(AircraftSkin skin)
	{
		mSkin = skin;
		
		textName.text = LocaleManager.GetString(skin.string_id);
		
		textPrice.text = skin.GetPriceCrystal().ToRoundedString();

		if (textBought != null)
			textBought.gameObject.SetActive(skin.bought);
		
		if (textPrice != null)
			textPrice.gameObject.SetActive(!skin.bought);
		
		if (iconCurrency != null)
			iconCurrency.SetActive(!skin.bought);
		
		// Icons are loaded once into a static array shared by every item.
		if (mIcons == null)
			mIcons = Resources.LoadAll<Sprite>("Prefabs/GUI/Sprites/SkinIcons/SkinIcons");
		
		foreach (var icon in mIcons)
		{
			// The first sprite whose name matches wins; with no match the previous sprite stays.
			if (icon.name == skin.icon)
			{
				imageIcon.sprite = icon;
				break;
			}
		}
		
		if (mToggle == null)
		{
			mToggle = GetComponent<Toggle>();
			if (mToggle != null)
			{
				// Wiring happens only on the first SetData, so repeated calls do not stack
				// OnToggle listeners.
				mToggle.onValueChanged.RemoveAllListeners();
				mToggle.onValueChanged.AddListener(OnToggle);
			}
		}
	}
	
	private void OnToggle(bool is_on)
	{
		if (mSkin != null & is_on && mSkinsWindow != null)
			mSkinsWindow.SelectSkin(mSkin, this);
	}
}
