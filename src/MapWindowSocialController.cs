/*
 * Drives the map's social panel and its friend markers. Start shows either the login panel or the
 * user panel, depending on whether the social network is initialized. When a viewer profile exists
 * it shows the avatar, then either requests app friends once the server is logged in and the map
 * layout is ready, or defers that to server login. Pressing login runs network init, then a
 * profile event, then server login, then the friends request, then one short-info request per
 * friend. Each reply with a positive level adds a marker at that level's map height. OnDisable
 * removes every subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using CyroNor;
using CyroNor.Utils;
using CyroNor.Social;
using CyroNor.TapOdyssey;

public class MapWindowSocialController : MonoBehaviour
{
	private const string FRIEND_ITEM_PREFAB_PATH = "Prefabs/MapFriend";

	public GameObject panelLogin;
	public GameObject panelUserInfo;
	public Button buttonLogin;
	public Image imageAvatar;
	public Text labelPlayerName;
	public Transform friendsContainer;

	private MapWindow mMapWindow;
	private MapWindowFriendItem mFriendItemPrototype;

	IEnumerator Start()
	{
		// Initial settings
		if (panelLogin != null)
		{
			// The login panel shows only while the social network is not initialized, and the user
			// info panel only while it is.
			panelLogin.SetActive(!SocialNetwork.Initialized);
		}
		if (panelUserInfo != null)
		{
			panelUserInfo.SetActive(SocialNetwork.Initialized);
		}

		if (imageAvatar != null)
		{
			imageAvatar.gameObject.SetActive(false);
		}

		// The name stays hidden until SetPlayerName fills it in and shows it.
		if (labelPlayerName != null)
		{
			labelPlayerName.gameObject.SetActive(false);
		}
		
		// Subscribe for the info events
		if (SocialNetwork.Initialized)
		{
			// When the network is not yet initialized, OnSocNetInitialized adds this subscription
			// after login instead.
			SocialNetwork.ProfilesEvent += OnPlayerProfile;
		}
		

		// We should show player info if already signed in
		if (SocialNetwork.ViewerProfile != null)
		{
			// A viewer profile that is already available shows the user panel, avatar and name at
			// once.
			UpdatePlayerAvatar();

			if (Server.Instance.LoggedIn)
			{
				// Removing before adding keeps exactly one subscription even if this handler was
				// attached earlier.
				Server.Instance.UserShortInfo -= OnUserShortInfo;
				Server.Instance.UserShortInfo += OnUserShortInfo;

				if (mMapWindow == null)
				{
					mMapWindow = GetComponent<MapWindow>();
				}

				// Waits for MapWindow's layout pass, since friend markers are positioned from its
				// min and max markers.
				while (!mMapWindow.mLayoutInitialized)
					yield return null;
					
				SocialNetwork.ApplicationFriendsEvent += OnSocNetAppFriends;
				SocialNetwork.RequestAppFriends();
			}
			else
			{
				// Not yet logged in to the server, so the friends request is deferred to
				// Server_LoginSucceeded.
				Server.Instance.LoginSucceeded += Server_LoginSucceeded;
			}
		}
	}
	
	void OnDisable()
	{
		// Drops every subscription this controller may hold; removing a handler that was never
		// attached has no effect on a C# event.
		SocialNetwork.InitializedEvent -= OnSocNetInitialized;
		SocialNetwork.InitializationFailedEvent -= OnSocNetInitializationFailed;
		SocialNetwork.ProfilesEvent -= OnPlayerProfile;
		SocialNetwork.ApplicationFriendsEvent -= OnSocNetAppFriends;
		Server.Instance.LoginSucceeded -= Server_LoginSucceeded;
		Server.Instance.UserShortInfo -= OnUserShortInfo;
	}

	// Login button press handler
	public void OnButonLoginPressed()
	{
		Debug.Log("[MapWindowSocialController] OnButonLoginPressed");

		buttonLogin.interactable = false;

		SocNetLogin(SocialNetwork.ESocialNetwork.VK);
	}

	public void SocNetLogin(int networktype)
	{
		// Unsubscribing first avoids duplicate init handlers when login is pressed again after a
		// failure.
		UnsubscribeSocNetInit();
		SocialNetwork.InitializedEvent += OnSocNetInitialized;
		SocialNetwork.InitializationFailedEvent += OnSocNetInitializationFailed;
		SocialNetwork.Init(networktype);
	}
	
	private void UnsubscribeSocNetInit()
	{
		SocialNetwork.InitializedEvent -= OnSocNetInitialized;
		SocialNetwork.InitializationFailedEvent -= OnSocNetInitializationFailed;
	}

	private void OnSocNetInitialized(DataEventArgs e)
	{
		// Init handlers are one-shot; the profile handler is removed and re-added so it stays
		// attached only once.
		Debug.Log("[MapWindowSocialController] OnSocNetInitialized");

		// subscribe to profile info event
		UnsubscribeSocNetInit();
		SocialNetwork.ProfilesEvent -= OnPlayerProfile;
		SocialNetwork.ProfilesEvent += OnPlayerProfile;
	}

	private void OnSocNetInitializationFailed(DataEventArgs e)
	{
		Debug.Log("[MapWindowSocialController] OnSocNetInitialized");
		UnsubscribeSocNetInit();
		// Re-enables the login button that OnButonLoginPressed disabled, so the user can retry.
		buttonLogin.interactable = true;
	}

	private void OnPlayerProfile(List<SocialUserProfile> profiles)
	{
		Debug.Log("[MapWindowSocialController] Social Profile received");
		UpdatePlayerAvatar();

		// Without a server session, friends are requested later from Server_LoginSucceeded;
		// remove-then-add avoids a double subscription.
		if (!Server.Instance.LoggedIn)
		{
			Server.Instance.LoginSucceeded -= Server_LoginSucceeded;
			Server.Instance.LoginSucceeded += Server_LoginSucceeded;
		}
	}

	private void Server_LoginSucceeded(ExpandoObject data = null)
	{
		Debug.Log("[MapWindowSocialController] Server_LoginSucceeded");

		// Unsubscribes itself so it runs once, before subscribing for short info and requesting
		// app friends.
		Server.Instance.LoginSucceeded -= Server_LoginSucceeded;

		Server.Instance.UserShortInfo += OnUserShortInfo;

		SocialNetwork.ApplicationFriendsEvent += OnSocNetAppFriends;
		SocialNetwork.RequestAppFriends();
	}

	private void OnUserShortInfo(ExpandoObject data)
	{
		Debug.Log("OnUserShortInfo " + data.ToJSONString());

		// Replies without attrs are ignored; markers are only made for a positive level and a
		// profile found in the provider's cache.
		if (!data.HasMember("attrs"))
			return;
			
		ExpandoObject attrs = (ExpandoObject) data["attrs"];
		
		SocialUserProfile profile = SocialNetwork.Provider.GetCachedProfile((string)data["networkID"], (string)data["networkType"]);
		
		int level = (int) attrs["level"];
		if (level > 0 && profile != null)
		{
			if (mFriendItemPrototype == null)
			{
				// The prefab is loaded on first use and reused for later friends.
				mFriendItemPrototype = Resources.Load<MapWindowFriendItem>(FRIEND_ITEM_PREFAB_PATH);
			}
			
			MapWindowFriendItem item = UnityEngine.Object.Instantiate<MapWindowFriendItem>(mFriendItemPrototype);
			item.imageAvatar.gameObject.SetActive(false);
			
			LoadAvatar(item.imageAvatar, profile);
			
			item.labelName.text = profile.first_name;
			
			if (mMapWindow == null)
			{
				mMapWindow = GetComponent<MapWindow>();
			}
			
			item.transform.parent = friendsContainer;
			item.transform.localScale = Vector3.one;
			
			// The marker is set to the world Y for the friend's level, then its local X and Z are
			// zeroed to line it up inside the container; e.g. level 128 with the default bounds
			// lands halfway between the min and max markers.
			Vector3 position = Vector3.zero;
			position.y = mMapWindow.CalculateYForLevel(level);
			item.transform.position = position;
			
			position = item.transform.localPosition;
			position.x = 0f;
			position.z = 0f;
			item.transform.localPosition = position;
		}
	}
	
	private void OnSocNetAppFriends(List<SocialUserProfile> profiles)
	{
		// Removes itself so one friends response is handled per request; each friend then triggers
		// one short-info request whose reply arrives in OnUserShortInfo.
		SocialNetwork.ApplicationFriendsEvent -= OnSocNetAppFriends;
		foreach (var profile in profiles)
		{
			Server.Instance.RequestUserShortInfo(profile.network_type.StringID, profile.id);
		}
	}

	// Update avatar and user name that are displayed in UI
	private void UpdatePlayerAvatar()
	{
		if (panelLogin != null)
		{
			panelLogin.SetActive(false);
		}
		if (panelUserInfo != null)
		{
			panelUserInfo.SetActive(true);
		}

		if (imageAvatar != null)
		{
			// Uses the cached texture when present; otherwise it loads the small photo and stores
			// it on the viewer profile, so later calls reuse it.
			if (SocialNetwork.ViewerProfile.loaded_photo_small != null)
			{
				SetPlayerAvatar(SocialNetwork.ViewerProfile.loaded_photo_small);
			}
			else
			{
				SimpleImageLoader.Load(SocialNetwork.ViewerProfile.photo_small, delegate(Texture2D tex)
				{
					SocialNetwork.ViewerProfile.loaded_photo_small = tex;
					SetPlayerAvatar(tex);
				});
			}
		}

		SetPlayerName();
	}

	private void LoadAvatar(Image image, SocialUserProfile profile)
	{
		AvatarLoader.LoadAvatar(image, profile);
	}

	private void SetPlayerAvatar(Texture2D tex)
	{
		SetAvatar(imageAvatar, tex);
	}

	private void SetAvatar(Image image, Texture2D tex)
	{
		AvatarLoader.SetAvatar(image, tex);
	}

	// Update user name that are displayed in UI
	private void SetPlayerName()
	{
		if (labelPlayerName != null)
		{
			labelPlayerName.text = (SocialNetwork.ViewerProfile.first_name);
			labelPlayerName.gameObject.SetActive(true); 
		}
	}
	
	public void OnBtnInvitePressed()
	{
		MITUI.instance.ShowInviteWindow();
	}

}
