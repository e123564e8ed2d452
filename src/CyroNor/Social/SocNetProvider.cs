using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyroNor.Social
{
	/// <summary>
	/// Base of the social network providers. SocialNetwork forwards its calls here, and a provider
	/// answers through the SocialNetwork events with DispatchEvent. The profiles a provider receives
	/// are cached by user id; the viewer's profile is the cached one with the viewer's id.
	/// </summary>
	public abstract class SocNetProvider
	{
		protected bool mInitialized = false;
		protected string mViewerID = "";

		/// <summary>
		/// When set, the first application friends list is kept and later requests are answered
		/// from it.
		/// </summary>
		public bool mCacheAppFriends = false;

		private SocialNetworkType mNetworkType;
		private Dictionary<string, SocialUserProfile> mProfiles = new Dictionary<string, SocialUserProfile>();
		private List<SocialUserProfile> mAppFriends = null;

		public SocNetProvider(int networktype)
		{
			mNetworkType = new SocialNetworkType(networktype);
		}

		public abstract void Init(ExpandoObject parameters, string private_key = null);

		public bool Initialized
		{
			get { return mInitialized; }
		}

		public SocialNetworkType NetworkType
		{
			get { return mNetworkType; }
		}

		public string ViewerID
		{
			get { return mViewerID; }
		}

		public SocialUserProfile ViewerProfile
		{
			get { return GetCachedProfile(mViewerID); }
		}

		public virtual void Logout()
		{
			mInitialized = false;
			DispatchEvent(SocialNetwork.LogoutEvent);
		}

		/// <summary>
		/// userids is a comma separated list.
		/// </summary>
		public void RequestProfiles(string userids)
		{
			RequestProfiles((userids ?? "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
		}

		/// <summary>
		/// The answer comes with SocialNetwork.ProfilesEvent.
		/// </summary>
		public void RequestProfiles(string[] userids)
		{
			DoRequestProfiles(userids, OnProfiles);
		}

		/// <summary>
		/// The answer comes with SocialNetwork.ApplicationFriendsEvent.
		/// </summary>
		public void RequestAppFriends()
		{
			if (mCacheAppFriends && mAppFriends != null)
			{
				DispatchEvent(SocialNetwork.ApplicationFriendsEvent, mAppFriends);
				return;
			}
			if (mCacheAppFriends)
			{
				SocialNetwork.SocialProfilesEventHandler keep = null;
				keep = (profiles) =>
				{
					SocialNetwork.ApplicationFriendsEvent -= keep;
					mAppFriends = profiles;
				};
				SocialNetwork.ApplicationFriendsEvent += keep;
			}
			DoRequestAppFriends();
		}

		/// <summary>
		/// The answer comes with SocialNetwork.FriendsEvent.
		/// </summary>
		public void RequestFriends()
		{
			DoRequestFriends();
		}

		protected abstract void DoRequestProfiles(string[] userids, DataCallback callback);
		protected abstract void DoRequestAppFriends();
		protected abstract void DoRequestFriends();

		/// <summary>
		/// Takes a profiles answer that was requested without a callback of its own.
		/// </summary>
		protected virtual void OnProfiles(ExpandoObject data)
		{
		}

		/// <summary>
		/// A network without its own payment window does nothing.
		/// </summary>
		public virtual void ShowPaymentWindow(float price = 0f, string id = "", string name = "")
		{
		}

		/// <summary>
		/// A network without its own invite window does nothing.
		/// </summary>
		public virtual void ShowInviteWindow(string text = "")
		{
		}

		public abstract void WallPost(string title, string text, string image_url = "", ExpandoObject extra_params = null);

		public virtual void ShowUserPage(string user_id)
		{
			string url = SocialNetwork.GetUserPage(mNetworkType.id, user_id);
			if (url != "")
			{
				Application.OpenURL(url);
			}
		}

		public void SetProfileData(SocialUserProfile profile)
		{
			mProfiles[profile.id] = profile;
		}

		/// <summary>
		/// data holds the profile's fields by their SocialUserProfile names; "id" is required.
		/// </summary>
		public void SetProfileData(ExpandoObject data)
		{
			SocialUserProfile profile = new SocialUserProfile(Convert.ToString(data["id"]), mNetworkType);
			profile.first_name = Convert.ToString(data["first_name"]);
			profile.last_name = Convert.ToString(data["last_name"]);
			profile.name = Convert.ToString(data["name"]);
			profile.photo_small = Convert.ToString(data["photo_small"]);
			profile.photo_medium = Convert.ToString(data["photo_medium"]);
			profile.link = Convert.ToString(data["link"]);
			SetProfileData(profile);
		}

		public bool HasProfileData(string id)
		{
			return id != null && mProfiles.ContainsKey(id);
		}

		public SocialUserProfile GetCachedProfile(string user_id)
		{
			SocialUserProfile profile = null;
			if (user_id != null)
			{
				mProfiles.TryGetValue(user_id, out profile);
			}
			return profile;
		}

		/// <summary>
		/// network_type is the network's short code, e.g. "VK"; another network's user gives null.
		/// </summary>
		public SocialUserProfile GetCachedProfile(string user_id, string network_type)
		{
			return mNetworkType.Equals(network_type) ? GetCachedProfile(user_id) : null;
		}

		protected void DispatchEvent(Delegate handler, ExpandoObject data = null)
		{
			SocialNetwork.DispatchEvent(handler, data);
		}

		protected void DispatchEvent(Delegate handler, List<SocialUserProfile> profiles)
		{
			SocialNetwork.DispatchEvent(handler, profiles);
		}
	}
}
