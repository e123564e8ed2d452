/*
 * Drives the warp button through three states: Ready, Charging and Unavailable. Setting
 * ButtonState re-skins the button only when the state changes. Update counts the Charging timer
 * down and then moves the button to Ready or Unavailable, depending on whether warp is allowed.
 * Start must collect the skin components before ApplySkin can change anything. Pressing the button
 * while Ready, or paying the unlock price in crystals, opens the warp screen.
 */
using CyroNor;
using CyroNor.Utils;
using UnityEngine;
using UnityEngine.UI;

public class WarpButton : MonoBehaviour
{
	public enum WarpButtonState {
		Ready,
		Charging,
		Unavailable
	}

	private WarpButtonState mButtonState;
	public WarpButtonState ButtonState {
		get { return mButtonState; } 
		set { if (mButtonState != value) { mButtonState = value; UpdateSkin(); } 
		}
	}

	private BoosterButtonSkin[] mSkins;
	private BoosterButtonSkinType mCurrentSkin;

	public float timeleft;

	public Button button;
	public Image cooldownProgress;
	public Text cooldownTimeText;
	public Text unlockPriceText;
	public GameObject notAllowedByLevelField;
	public LocalizableText notAllowedText;

	private float mUpdateTimeout;
	private void Start()
	{	
		// Skins are sibling components on this GameObject; until this runs, mSkins is null and
		// ApplySkin does nothing.
		mSkins = GetComponents<BoosterButtonSkin>();
		UpdateSkin();
		notAllowedText.SetValue(keyForText, "{0}", MITGameController.WarpAllowedLevel.ToString());
	}
	
	protected void UpdateSkin() {
		// The not-allowed field is hidden first, so it shows only in the Unavailable case below
		// when the level forbids warp.
		if (notAllowedByLevelField != null)
		{
			notAllowedByLevelField.SetActive(false);
		}

		if (mButtonState == WarpButtonState.Ready)
		{
			ApplySkin(BoosterButtonSkinType.BuyAvailable);
		}
		else if (mButtonState == WarpButtonState.Charging)
		{
			ApplySkin(BoosterButtonSkinType.UpgradeAvailable);
			if (unlockPriceText != null) {
				unlockPriceText.text = MITGameController.WarpUnlockPrice.ToString ();
			}
		}
		else
		{
			ApplySkin(BoosterButtonSkinType.BuyInavailable);
			if (notAllowedByLevelField != null)
			{
				notAllowedByLevelField.SetActive (!MITGameController.instance.WarpAllowedByLevel);
			}
		}

		if (button != null)
		{
			button.interactable = (mButtonState == WarpButtonState.Ready);
		}
	}

	protected void ApplySkin(BoosterButtonSkinType skin_type)
	{
		// Every skin is reverted before the matching ones are applied, so skins of other types
		// never stay applied; an unchanged skin type skips the work.
		if ((mSkins != null) && (mCurrentSkin != skin_type))
		{
			foreach (BoosterButtonSkin skin in mSkins)
			{
				skin.Revert();
			}
			
			foreach (BoosterButtonSkin skin in mSkins)
			{
				if (skin.type == skin_type)
				{
					skin.Apply();
				}
			}
			mCurrentSkin = skin_type;
		}
	}


	private void Update() {
		if (ButtonState == WarpButtonState.Charging) {
			timeleft -= Time.deltaTime;
			if (timeleft > 0) {
				// The UI refreshes at most every 0.5 seconds rather than every frame.
				mUpdateTimeout -= Time.deltaTime;
				if (mUpdateTimeout <= 0) {
					mUpdateTimeout = 0.50f;
					if (cooldownProgress != null) {
						// The fill is the remaining fraction of the charge, e.g. 30 of 60 seconds
						// left gives 0.5.
						cooldownProgress.fillAmount = timeleft / MITGameController.WarpChargeTime;
					}
					if (cooldownTimeText != null && isActiveAndEnabled) {
						cooldownTimeText.text = FormatTime(timeleft);
					}
				}
			} else {
				// Going through the setter rather than the field runs UpdateSkin.
				ButtonState = (MITGameController.instance.WarpAllowed ? WarpButtonState.Ready : WarpButtonState.Unavailable);
			}
		}
	}


	public static string FormatTime(float seconds)
	{
		// For example, 3725 seconds gives 1, 2 and 5, shown as "01:02:05"; hours wrap after a full
		// day.
		int hours = (int)((seconds % (24 * 3600)) / 3600);
		int minutes = (int)((seconds % 3600) / 60);
		int sec = (int)(seconds % 60);
		
		return string.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, sec);
	}

	public void BuyWarpUnlock() {
		MITNumberValue cost = new MITNumberValue(MITGameController.WarpUnlockPrice);
		if  (!MITGameController.HaveMoneyCrystal(cost)) {
			CommonNotify.Show(LocaleManager.GetString("WARP_NOT_ENOUGHT_MONEY_TO_UNLOCK_HEADER"), LocaleManager.GetString("WARP_NOT_ENOUGHT_MONEY_TO_UNLOCK_TEXT"), CommonNotify.IconType.Negative);
			return;
		}

		// The cost is negated so that ChangeMoney deducts it.
		MITGameController.instance.ChangeMoney(-cost, MITGameController.Currency.Crystal);
		MITUI.instance.GoToWarp ();

	}

	public string keyForText = "GOODS_WARP_DESCRIPTION_1";
	public void OnButtonWarpPressed() {
		if (ButtonState == WarpButtonState.Ready) {
			MITGameController.PanelToggleNotifyObject.DeactivateWarpNofity();
			MITUI.instance.GoToWarp();
		}
	}
}
