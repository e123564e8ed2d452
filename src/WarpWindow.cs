/*
 * Shows the warp entry window, whose enter button works only when the player owns the weapon named
 * by the current warp condition at its required level. OnEnable runs that check, which also caches
 * the weapon and condition used to fill the texts. OnEnable locks popups until OnDisable unlocks
 * them.
 */
using CyroNor;
using CyroNor.Utils;
using UnityEngine;
using UnityEngine.UI;

public class WarpWindow : MonoBehaviour {
	public Button buttonEnter;
	public Text textAvailable;
	public Text textWeapon;
	public Image imgWeaponIcon;
	public Image imgWeaponRank;

	private MITBattleStage.WarpEnterWeaponCondition mCondition;
	private MITBoosterUnit mWeapon;


	public bool CheckEnterWarpAllowed() {
		mWeapon = null;
		if (MITBattleStage.warpEnterWeaponCondition == null) {
			return false;
		}

		// The stored counter is clamped to the last condition, e.g. a value of 5 with 3 conditions
		// uses index 2.
		int cond = PlayerPrefs.GetInt("com.cyronor.tapodyssey.WaprNumber", 0);
		if (cond >= MITBattleStage.warpEnterWeaponCondition.Count) {
			cond = MITBattleStage.warpEnterWeaponCondition.Count - 1;
		}
		mCondition = MITBattleStage.warpEnterWeaponCondition[cond];
		foreach (MITBoosterUnit unit in MITPlayer.instance.weapons) {
			if (unit.id == mCondition.WeaponID) {
				mWeapon = unit;
				// The first weapon with a matching id decides the result; with no match, mWeapon
				// stays null and the text below stays empty.
				return unit.unitLevel >= mCondition.WeaponLevel;
			}
		}
		return false;
	}

	private void OnEnable() {
		MITUI.LockPopups();

		bool allowed = CheckEnterWarpAllowed();
		if (buttonEnter != null) {
			buttonEnter.interactable = allowed;
			// Raycasts are also turned off so that the disabled graphic does not catch clicks.
			buttonEnter.targetGraphic.raycastTarget = allowed;
		}
		if (textAvailable !=null) {
			textAvailable.text = LocaleManager.GetString(allowed ? "GOODS_WARP_AVAILABLE" : "GOODS_WARP_UNAVAILABLE");
		}
		if (textWeapon != null) {
			textWeapon.text = (mWeapon == null) ? "" : LocaleManager.GetString(mWeapon.stringID) + "\n" + mWeapon.unitLevel.ToString() + "/" + mCondition.WeaponLevel.ToString();
		}
		if (imgWeaponIcon != null && mWeapon != null) {
			imgWeaponIcon.sprite = mWeapon.icon;
		}
		if (imgWeaponRank != null) {
			imgWeaponRank.gameObject.SetActive(false);
		}

		Statistics.TrackEvent("Warp window open");
	}

	private void OnDisable() {
		MITUI.UnlockPopups();
	}

	public void CloseWindow() {
		MITUI.instance.RestoreUpgradePanel();
		MITUI.instance.topPanel.SetActive(true);
		// Deactivating triggers OnDisable, which unlocks popups again.
		gameObject.SetActive(false);
	}

	private void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			CloseWindow();
		}
	}
}
