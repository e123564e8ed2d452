/*
 * Runs the options screen: it copies sound, music, tutorial, screen-sleep and notification
 * settings into toggles, and writes user changes back to the sound dispatcher, the tutorial,
 * Screen and PlayerPrefs. Start syncs the toggles once and subscribes to social network events.
 * OnEnable and OnDisable bracket the window's open time by locking popups and hiding the touch
 * pad, then undoing both. Social login, logout and profile callbacks switch between the login
 * panel and the user-info panel, which shows the avatar and name. Other button handlers open web
 * pages or feed steps to CheatsPanel.
 */
using UnityEngine;
using UnityEngine.UI;
using CyroNor.TapOdyssey;

public class OptionsWindow : MonoBehaviour
{
	/// <summary>
	/// When true, Update ignores Escape. Because it is static, code without a reference to the
	/// window can set it.
	/// </summary>
	public static bool ignoreBackButton = false;

	public Toggle btnSound;

	public Toggle btnMusic;

	public Toggle btnTutorial;

	public Toggle btnScreenSleep;

	public Toggle btnNotifications;

	public GameObject panelSocialLogin;

	public Text textVersion;

	[Space(10f)]
	public GameObject panelUserInfo;
	public CyroNor.Utils.ImageWithPreloader imageAvatar;
	public Text labelPlayerName;

	/// <summary>
	/// Found on the first enable only, then reused to hide and restore the touch pad.
	/// </summary>
	private ETCTouchPad mETCTouchPad = null;

	private void Start()
	{
		UpdateSoundButtonsState();

		// OnToggleScreenSleep stores 0 for "keep awake" and 1 for the system setting, so a stored
		// 0 turns the toggle on. With no saved key the toggle starts off.
		if (PlayerPrefs.HasKey("com.cyronor.tapodyssey.PreventScreenSleep"))
			btnScreenSleep.isOn = (PlayerPrefs.GetInt("com.cyronor.tapodyssey.PreventScreenSleep") <= 0);
		else
			btnScreenSleep.isOn = false;
		// Notifications count as enabled (1) when no value has been saved yet.
		btnNotifications.isOn = PlayerPrefs.GetInt("com.cyronor.tapodyssey.NotificationsEnabled", 1) == 1;

		textVersion.text = Application.version;

		if (panelUserInfo != null)
		{
			// Shown only once the social network is initialized. UpdatePlayerAvatar turns it on
			// later, when a profile is available.
			panelUserInfo.SetActive(CyroNor.Social.SocialNetwork.Initialized);
		}

		CyroNor.Social.SocialNetwork.ProfilesEvent += OnPlayerProfile;
		CyroNor.Social.SocialNetwork.InitializedEvent += OnSocialLogin;

		if (CyroNor.Social.SocialNetwork.ViewerProfile != null)
		{
			UpdatePlayerAvatar();
		}
	}

	private void OnEnable()
	{
		// Paired with UnlockPopups in OnDisable, so popups stay locked for as long as this window
		// is active.
		MITUI.LockPopups();

		if (panelSocialLogin != null)
		{
			panelSocialLogin.SetActive(!CyroNor.Social.SocialNetwork.Initialized);
		}

		if (mETCTouchPad == null)
			mETCTouchPad = FindObjectOfType<ETCTouchPad>();

		if (mETCTouchPad != null)
			mETCTouchPad.gameObject.SetActive(false);

		if (MITUI.instance.windowMoneyAd.gameObject.activeSelf) // close any MITMoneyAd block here
			MITUI.instance.windowMoneyAd.gameObject.SetActive(false);

		// Unity's Invoke finds the method by its name string, so renaming
		// UpdateTutorialButtonState would quietly stop this call.
		Invoke("UpdateTutorialButtonState", 0.1f);
		// Each enable passes -1, while OnVersionClick and OnStatsClick pass the CheatsPanel button
		// ids.
		CheatsPanel.CheckSequenceStep(-1);
	}

	private void OnDisable()
	{
		if (mETCTouchPad != null)
		{
			mETCTouchPad.gameObject.SetActive(true);
			// The pad becomes active again but stays hidden through visible = false.
			mETCTouchPad.visible = false;
		}

		MITUI.UnlockPopups();
	}

	public void OnHideAnimationFinished()
	{
		gameObject.SetActive(false);
	}

	public void SetSoundEnabled(bool value)
	{
		MITSoundDispatcher.instance.SetSoundEnabled(value);
	}

	public void SetMusicEnabled(bool value)
	{
		MITSoundDispatcher.instance.SetMusicEnabled(value);
	}

	private void UpdateSoundButtonsState()
	{
		if (btnSound != null)
			btnSound.isOn = MITSoundDispatcher.soundEnabled;

		if (btnMusic != null)
			btnMusic.isOn = MITSoundDispatcher.musicEnabled;
	}

	private void UpdateTutorialButtonState()
	{
		if (btnTutorial != null)
		{
			// Setting isOn raises onValueChanged. Removing the listener first keeps this sync from
			// calling OnToggleTutorial, which would call back into this method.
			btnTutorial.onValueChanged.RemoveListener(OnToggleTutorial);
			btnTutorial.isOn = MITTutorial.instance.tutorIsActive;
			btnTutorial.onValueChanged.AddListener(OnToggleTutorial);
		}
	}

	public void OnToggleSoundEnabled()
	{
		SetSoundEnabled(!btnSound.isOn);
	}

	public void OnToggleMusicEnabled()
	{
		SetMusicEnabled(!btnMusic.isOn);
	}

	public void OnToggleTutorial(bool value)
	{
		// Reads the toggle, not the value argument. Both branches then resync the toggle from
		// tutorIsActive, and only the enabling branch saves TutorialActive.
		if (btnTutorial.isOn)
		{
			MITGameController.instance.tutorial = true;
			PlayerPrefs.SetInt("com.cyronor.tapodyssey.TutorialActive", 1);
			MITTutorial.instance.Activate();
			UpdateTutorialButtonState();
		}
		else
		{
			MITGameController.instance.tutorial = false;
			MITTutorial.instance.Deactivate(true);
			UpdateTutorialButtonState();
		}
	}

	public void OnToggleScreenSleep()
	{
		if (btnScreenSleep.isOn)
		{
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			PlayerPrefs.SetInt("com.cyronor.tapodyssey.PreventScreenSleep", 0);
		}
		else
		{
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			PlayerPrefs.SetInt("com.cyronor.tapodyssey.PreventScreenSleep", 1);
		}
	}

	public void OnToggleNotifications()
	{
		PlayerPrefs.SetInt("com.cyronor.tapodyssey.NotificationsEnabled", (btnNotifications.isOn ? 1 : 0));
	}

	public void OnBtnSocialLogin()
	{
		CyroNor.Social.SocialNetwork.Init(CyroNor.Social.SocialNetworkType.VKONTAKTE, null, null);
	}

	public void OnBtnSocialLogout()
	{
		// Does nothing unless initialized. It drops any server login and deletes the saved login
		// network before logging out, then switches panels by calling OnSocialLogout directly.
		if (CyroNor.Social.SocialNetwork.Initialized)
		{
			if (Server.Instance.LoggedIn)
				Server.Instance.Disconnect();

			PlayerPrefs.DeleteKey("com.cyronor.tapodyssey.LoginNetwork");
			CyroNor.Social.SocialNetwork.Logout();
			OnSocialLogout();
		}
	}

	public void OpenSiteCyroNor()
	{
		Application.OpenURL("http://developer.example/");
	}

	public void OpenSiteCastle()
	{
		Application.OpenURL("https://publisher.example/");
	}

	public void OpenSiteVKGames()
	{
		Application.OpenURL("https://vk.com/vkgames");
	}


	public void OpenSiteVKGroup()
	{
		Application.OpenURL("https://community.example/group");
	}



	public void OnVersionClick()
	{
		CheatsPanel.CheckSequenceStep(CheatsPanel.SEQUENCE_BTN_VERSION);
	}

	public void OnStatsClick()
	{
		CheatsPanel.CheckSequenceStep(CheatsPanel.SEQUENCE_BTN_STATS);
	}

	public void CloseWindow()
	{
		// Restores the upgrade and top panels. Deactivating this object triggers OnDisable, which
		// unlocks popups and brings back the touch pad.
		MITUI.instance.upgradePanelAnimator.gameObject.SetActive(true);
		MITUI.instance.topPanel.SetActive(true);
		gameObject.SetActive(false);
	}

	private void Update()
	{
		if (!ignoreBackButton && Input.GetKeyDown(KeyCode.Escape))
		{
			CloseWindow();
		}
	}

	private void OnSocialLogin(CyroNor.DataEventArgs e)
	{
		Debug.Log("[OptionsWindow] OnSocialLogin");

		if (panelSocialLogin != null)
		{
			panelSocialLogin.SetActive(false);
		}

		if (CyroNor.Social.SocialNetwork.ViewerProfile != null)
		{
			UpdatePlayerAvatar();
		}
		else
		{
			// With no cached profile, it requests one by viewer ID. The answer comes through
			// ProfilesEvent into OnPlayerProfile.
			CyroNor.Social.SocialNetwork.RequestProfiles(CyroNor.Social.SocialNetwork.ViewerID);
		}
	}

	private void OnSocialLogout()
	{
		Debug.Log("[OptionsWindow] OnSocialLogout");

		if (panelUserInfo != null)
		{
			panelUserInfo.SetActive(false);
		}

		if (panelSocialLogin != null)
		{
			panelSocialLogin.SetActive(true);
		}
	}

	private void OnPlayerProfile(System.Collections.Generic.List<CyroNor.Social.SocialUserProfile> profiles)
	{
		Debug.Log("[OptionsWindow] Social Profile received");

		// Only the first profile is compared with ViewerProfile, and an empty list changes
		// nothing.
		if (profiles.Count > 0 && profiles[0].Equals(CyroNor.Social.SocialNetwork.ViewerProfile))
		{
			UpdatePlayerAvatar();
		}
	}

	private void UpdatePlayerAvatar()
	{
		if (panelUserInfo != null)
		{
			// Callers reach this only after ViewerProfile was found non-null or matched a received
			// profile.
			CyroNor.Utils.AvatarLoader.LoadAvatar(imageAvatar, CyroNor.Social.SocialNetwork.ViewerProfile);
			if (labelPlayerName != null)
			{
				labelPlayerName.text = CyroNor.Social.SocialNetwork.ViewerProfile.name;
			}
			panelUserInfo.SetActive(true);
		}
	}
}
