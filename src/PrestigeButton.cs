/*
 * Drives the prestige button: it switches between a ready look and an unavailable look, shows the
 * current and next damage multipliers as percentages, and opens the confirm widget when pressed.
 * Setting ButtonState calls UpdateSkin only when the value changes, and UpdateSkin applies one of
 * the BoosterButtonSkin components found on the same GameObject. On quit it saves the prestige
 * multiplier and the availability flag through PlayerPrefsParams.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Globalization;

public class PrestigeButton : MonoBehaviour
{
	public GameObject PrestigeConfirmWidgetObjectWithAnim;

	private Animator PrestigeAnimator;

	public LocalizableText CurrentDPSText;
	public LocalizableText FutureDPSText;
	public Text NotificationDamageText;

	public LocalizableText NotAllowedText;

	public string CurrentDPSTextKey = "GOODS_PRESTIGE_CURRENT_DPS ";
	public string FutureDPSTextKey =  "GOODS_PRESTIGE_FUTURE_DPS ";

	public string NotificationTextKey = "PRESTIGE_DESCRIPTION_TEXT";
	public string PrestigeNotReadyTextKey = "GOODS_PRESTIGE_NOT_READY";

	public enum PrestigeButtonState
	{
		Ready,
		Unavailable
	}

	/// <summary>
	/// Starts as Ready; Start applies the skin for whatever state is set by then.
	/// </summary>
	private PrestigeButtonState mButtonState = PrestigeButtonState.Ready;

	public PrestigeButtonState ButtonState
	{
		get { return mButtonState; }
		set
		{
			// Skipping equal values avoids reapplying skins and toggling texts on every
			// assignment.
			if (mButtonState == value) return;
			mButtonState = value;
			UpdateSkin();
		}
	}

	private BoosterButtonSkin[] mSkins;
	private BoosterButtonSkinType mCurrentSkin;

	public Button button;
	public Text unlockPriceText;
	public GameObject notAllowedByLevelField;

	void Start()
	{
		// Skins are collected only here, so before Start mSkins is null and ApplySkin does
		// nothing.
		mSkins = GetComponents<BoosterButtonSkin>();
		UpdateSkin();

		// Fills the {0} placeholder of the not-ready text with the level at which prestige
		// unlocks.
		NotAllowedText.SetValue (PrestigeNotReadyTextKey, "{0}", MITGameController.PrestigeResetAllowedLvl.ToString());
	}

	protected void UpdateSkin()
	{
		// The Ready branch only turns texts on; Unavailable hides the future DPS text first.
		if (mButtonState == PrestigeButtonState.Ready)
		{
			ApplySkin(BoosterButtonSkinType.BuyAvailable);
			if (MITGameController.SceneLoadedFirstTime) {
                FutureDPSText.gameObject.SetActive(true);
            }
            else {
                CurrentDPSText.gameObject.SetActive(true);
                FutureDPSText.gameObject.SetActive(true);
            }
            notAllowedByLevelField.SetActive(false);
		}
		else
		{
			FutureDPSText.gameObject.SetActive(false);
			if (!MITGameController.SceneLoadedFirstTime)
			{
				ApplySkin(BoosterButtonSkinType.UpgradeInavailable);
				CurrentDPSText.gameObject.SetActive(true);
			}
			else 
			{
				ApplySkin(BoosterButtonSkinType.BuyInavailable);
				if (!MITGameController.SceneLoadedFirstTime)
				{
					CurrentDPSText.gameObject.SetActive(true);
					FutureDPSText.gameObject.SetActive(true);
				}
			}
			notAllowedByLevelField.SetActive(true);
		}
		
		if (button != null)
		{
			button.interactable = mButtonState == PrestigeButtonState.Ready;
		}
	}

	void OnApplicationQuit()
	{
		PlayerPrefsParams.SavePrestigeDps (MITGameController.PrestigeMultiplyer);
		PlayerPrefsParams.SavePrestigeAlreadyAvailable (MITGameController.instance.PrestigeAlreadyAllowed);
	}

	protected void ApplySkin(BoosterButtonSkinType skin_type)
	{
		// Reverting every skin and then applying the matches leaves only skins of the requested
		// type applied; a repeat request for the current type is ignored.
		if (mSkins != null && mCurrentSkin != skin_type)
		{
			foreach(BoosterButtonSkin skin in mSkins)
			{
				skin.Revert();
			}
			
			foreach(BoosterButtonSkin skin in mSkins)
			{
				if (skin.type == skin_type)
				{
					skin.Apply();
				}
			}
			
			mCurrentSkin = skin_type;
		}
	}

	public void OnButtonPrestigePressed()
	{
		// Presses in the Unavailable state are ignored here, on top of UpdateSkin making the
		// button non-interactable.
		if (ButtonState == PrestigeButtonState.Ready)
		{
			MITGameController.PanelToggleNotifyObject.DeactivatePrestigeNotify();
			PrestigeConfirmWidgetObjectWithAnim.SetActive(true);
		}
	}

	public void UpdateDpsValue()
	{
		// Multipliers become percentages: 1.5 turns into 150, and the "0" format rounds it to a
		// whole number before "%" is added, giving "150%".
		double currentDpsValue = MITUI.instance.GetCurrentPrestigeDpsMultiplyer () * 100.0;
		double futureDpsValue = MITUI.instance.GetNewPrestigeDpsMultiplyer () * 100.0;
		if (CurrentDPSText != null && FutureDPSText != null) {
			CurrentDPSText.replaces [0].text = String.Format ("{0}%", currentDpsValue.ToString ("0", CultureInfo.InvariantCulture));
			FutureDPSText.replaces [0].text = String.Format ("{0}%", futureDpsValue.ToString ("0", CultureInfo.InvariantCulture));
			CurrentDPSText.UpdateValue ();
			FutureDPSText.UpdateValue ();
			// The localized template's own placeholder receives the future percentage; this text
			// is updated only when both DPS texts are assigned.
			NotificationDamageText.text = String.Format (CyroNor.Utils.LocaleManager.GetString (NotificationTextKey), String.Format ("{0}%", futureDpsValue.ToString ("0", CultureInfo.InvariantCulture)));
		}
	}
}
