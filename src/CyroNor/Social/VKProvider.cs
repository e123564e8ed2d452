/*
 * Connects the game to VK through the VkApi plugin instance. Init restores the stored user id and
 * photo album id, logs in if needed and raises InitializedEvent; after that, Request turns a
 * method name and ExpandoObject parameters into a query URL and hands the parsed JSON answer to a
 * callback. Profile lookups are split into portions of up to 100 ids, counted down through
 * mProfilesPortionsCount and collected in mProfiles, and later lookups wait in a queue until the
 * batch ends. Invitable friends are paged the same way and then cached. Images go up in steps: the
 * album id yields an upload server URL, the upload answer is saved with photos.save, and that save
 * can trigger a wall post.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CyroNor.Snipe;
using UnityEngine;

namespace CyroNor.Social
{
	/// <summary>
	/// Every VK call goes through Request, which does nothing until OnLoggedIn sets mInitialized,
	/// so a call made before login brings no callback and no event.
	/// </summary>
	public class VKProvider:SocNetProvider, ISocNetUserWallPoster, ISocNetUserRequestSender, ISocNetOnlineFriendsRequester, ISocNetInvitableFriendsRequester
	{
		/// <summary>
		/// Page size for invitable-friend paging and also the portion size for users.get lookups.
		/// </summary>
		private const int REQUEST_INVITABLE_FRIENDS_COUNT = 100;

		/// <summary>
		/// One deferred lookup: ids with their callback, or both left null to stand for a deferred
		/// friends.get.
		/// </summary>
		protected class RequestProfilesQueueItem
		{
			internal string[] userids;
			internal DataCallback callback;
		}

		/// <summary>
		/// Field list sent with every profile request; PrepareProfile reads these keys back.
		/// </summary>
		protected string PROFILE_FIELDS			= "first_name,last_name,domain,sex,photo_50,photo_100,online,city,country";


		/// <summary>
		/// Taken from VkApiInstance in Init; it also hosts the coroutine that refreshes the upload
		/// URL.
		/// </summary>
		com.playGenesis.VkUnityPlugin.VkApi					mVK;

		/// <summary>
		/// Zero means no album is known; the value is kept in PlayerPrefs as a string and read back
		/// in Init.
		/// </summary>
		private long				mAppPhotoAlbumID			= 0;
		private string				mAppAlbumTitle				= null;
		/// <summary>
		/// Empty until photos.getUploadServer answers; the upload methods do nothing while it is
		/// empty. When a proxy is set, it holds the proxy prefix plus the escaped server URL.
		/// </summary>
		private string				mAppAlbumUploadURL			= "";
		/// <summary>
		/// Post title, text and extras waiting for photos.save to finish; OnPhotosSaveResponse
		/// consumes them.
		/// </summary>
		private ExpandoObject		mAppAlbumPostData			= null;
		/// <summary>
		/// One slot shared by all uploads, so the description set by the latest upload call is the
		/// one photos.save receives.
		/// </summary>
		private string				mUploadingImageDescription	= "";
		private string				mUploadProxyURL				= "";


		/// <summary>
		/// Single-slot callbacks; a second call made before the answer arrives replaces the first
		/// callback.
		/// </summary>
		private DataCallback		mCreatePhotoAlbumCallback		= null;
		private DataCallback		mUpdateAppAlbumUploadURLCallback = null;

		
		/// <summary>
		/// Number of users.get or friends.get answers still awaited for the current batch; above
		/// zero means a batch is running and new lookups get queued.
		/// </summary>
		protected int									mProfilesPortionsCount = 0;
		protected List<SocialUserProfile>				mProfiles 	= null;
		/// <summary>
		/// Offset of the last apps.getFriendsList page requested; it grows by 100 per page.
		/// </summary>
		private int										mRequestInvitableFriendsOffset = 0;
		/// <summary>
		/// Null until the first paging run finishes; after that, RequestInvitabeFriends answers
		/// from this list without calling VK.
		/// </summary>
		private List<SocialUserProfile>					mInvitableFriendsProfiles = null;

		protected Queue<RequestProfilesQueueItem>		mRequestProfilesQueue = new Queue<RequestProfilesQueueItem>();

		
		
		public		VKProvider() : base(SocialNetworkType.VKONTAKTE)
		{
		}
		
		/// <summary>
		/// Both parameters are ignored; initialization depends only on PlayerPrefs and the plugin's
		/// login state.
		/// </summary>
		public override void Init(ExpandoObject parameters, string private_key = null)
		{
			Init();
		}
		
		public void		Init()
		{
			// A second call returns here, so it cannot start a second login or subscribe the
			// handlers twice.
			if (mInitialized)
			{
				Debug.LogWarning("VKProvider is already initialized");
				return;
			}
			
			if (PlayerPrefs.HasKey("com.cyronor.social.vk.VKAccessUserId"))
				mViewerID = PlayerPrefs.GetString("com.cyronor.social.vk.VKAccessUserId");

			// A missing or empty key means no album. Any other value must parse as a long, or
			// Convert.ToInt64 throws.
			var album_id = PlayerPrefs.GetString("com.cyronor.social.vk.VKAppPhotoAlbumId", "");
			if(String.IsNullOrEmpty(album_id)){
				mAppPhotoAlbumID = 0;
			} else {
				mAppPhotoAlbumID = System.Convert.ToInt64(album_id);
			}

			mVK = com.playGenesis.VkUnityPlugin.VkApi.VkApiInstance;
			// A logged-in user still passes through OnLoggedIn, which may log in again if the
			// token is close to expiry.
			if (mVK.IsUserLoggedIn)
			{
				OnLoggedIn();
			}
			else
			{
				Login();
			}
		}
		
		/// <summary>
		/// Joins the members as key=value pairs separated by '&amp;'. For example, user_ids and
		/// fields give "user_ids=...&amp;fields=...". A null object gives an empty string.
		/// </summary>
		private string		BuildParamsString(ExpandoObject methodParams)
		{
			string str = string.Empty;
			if (methodParams != null) {
				foreach (var key in methodParams.GetDynamicMemberNames()) {
					if (!string.IsNullOrEmpty (str)) {
						str += "&";
					}
					// Values are URL-escaped, so one holding '&', '=' or '#' stays one parameter.
					str += key + "=" + WWW.EscapeURL(Convert.ToString(methodParams [key]));
				}
			}
			return str;
		}
		
		private void	OnLoggedIn()
		{
			// A token with under 120 seconds left is renewed through a new login, so calls are not
			// started on a token about to lapse.
			if (com.playGenesis.VkUnityPlugin.VkApi.CurrentToken.expires_in < 120)
			{
				Login();
				return;
			}
			// Removing handlers that were never added does nothing in C#, so this line is harmless
			// when Init found the user already logged in.
			mVK.LoggedIn -= OnLoggedIn;
			mVK.AccessDenied -= OnLoginFailed;
			
			mViewerID = com.playGenesis.VkUnityPlugin.VkApi.CurrentToken.user_id;

			mInitialized = true;
			DispatchEvent(SocialNetwork.InitializedEvent, (ExpandoObject)null);
		}
		
		/// <summary>
		/// Clears the plugin token and every stored key, including the album id, so the next Init
		/// starts with no user and no album.
		/// </summary>
		public void		OnLoginFailed(object sender = null, com.playGenesis.VkUnityPlugin.Error e = null)
		{
			Debug.Log("[VKProvider] OnLoginFailed");
			
			mInitialized = false;
			mVK.LoggedIn -= OnLoggedIn;
			mVK.AccessDenied -= OnLoginFailed;
			com.playGenesis.VkUnityPlugin.VKToken.ResetToken ();
			PlayerPrefs.DeleteKey("com.cyronor.social.vk.VKAccessUserId");
			PlayerPrefs.DeleteKey("com.cyronor.social.vk.VKAccessToken");
			PlayerPrefs.DeleteKey("com.cyronor.social.vk.VKAccessTokenExpiryDate");
			PlayerPrefs.DeleteKey("com.cyronor.social.vk.VKAppPhotoAlbumId");
			PlayerPrefs.Save();
			
			DispatchEvent(SocialNetwork.InitializationFailedEvent, (ExpandoObject)null);
		}
		
		/// <summary>
		/// The handlers stay subscribed until OnLoggedIn or OnLoginFailed removes them.
		/// </summary>
		public void		Login()
		{
			mVK.LoggedIn += OnLoggedIn;
			mVK.AccessDenied += OnLoginFailed;
			
			mVK.Login ();
		}

		// use Request plugin with calling the url ("method params")
		public void		Request(string methodName, ExpandoObject methodParams, DataCallback completion_handler)
		{
			// Before login, nothing is sent and completion_handler is never called.
			if (!mInitialized)
				return;
			
			Debug.Log("[VK] Request " + methodName + (methodParams != null ? methodParams.ToJSONString() : ""));
			// The URL is the method name, followed by "?" and the escaped parameters only when
			// parameters are given; "friends.getOnline" with null stays bare.
			com.playGenesis.VkUnityPlugin.VKRequest req = new com.playGenesis.VkUnityPlugin.VKRequest(){
				url = methodName + (methodParams != null ? "?" + BuildParamsString(methodParams) : ""),
			};
			if (completion_handler != null) {
				req.CallBackFunction = delegate(com.playGenesis.VkUnityPlugin.VKRequest request) {
					if(request.error == null)
					{
						Debug.Log("[VK] Response " + request.response);
						completion_handler(ExpandoObject.FromJSONString(request.response));
						return;
					}
					
					// Only error code "15" is raised as ErrorEvent; every error goes to the
					// completion handler, as an answer with "error" and no "response".
					if(request.error.error_code == "15")
					{
						DispatchEvent(SocialNetwork.ErrorEvent, ExpandoObject.FromJSONString(request.error.fullJson));
					}
					completion_handler(ExpandoObject.FromJSONString(request.error.fullJson));
				};
			}
			mVK.Call (req);
		}
		
		/// <summary>
		/// Starts a batch of users.get calls, or queues the ids if a batch is still running. Each
		/// answer goes to callback, or to OnProfiles when callback is null. Results are gathered in
		/// mProfiles by ProcessProfilesResponce. Null or empty ids return without any event.
		/// </summary>
		protected override void		DoRequestProfiles(string[] userids, DataCallback callback)
		{
			if (userids == null || userids.Length == 0)
			{
				return;
			}
			
			if (mProfilesPortionsCount > 0)
			{
				RequestProfilesQueueItem item = new RequestProfilesQueueItem();
				item.userids = userids;
				item.callback = callback;
				mRequestProfilesQueue.Enqueue(item);
				return;
			}
			
			// Number of portions of 100 ids. For example, 250 ids give Ceiling(2.5) = 3 portions,
			// holding 100, 100 and 50 ids; the third Min gives 250 - 200 = 50.
			mProfilesPortionsCount = (int)System.Math.Ceiling(userids.Length / (double)REQUEST_INVITABLE_FRIENDS_COUNT);
			// A fresh list per batch, so profiles from an earlier batch are not dispatched again.
			mProfiles = new List<SocialUserProfile>();
			
			for (int portion = 0; portion < mProfilesPortionsCount; portion++)
			{
				int count = System.Math.Min(REQUEST_INVITABLE_FRIENDS_COUNT,
				                            userids.Length - REQUEST_INVITABLE_FRIENDS_COUNT * portion);
				string[] ids = new string[count];
				System.Array.Copy(userids, REQUEST_INVITABLE_FRIENDS_COUNT * portion, ids, 0, count);
				
				ExpandoObject paramsd = new ExpandoObject();
				paramsd ["user_ids"] = string.Join(",", ids);
				paramsd ["fields"] = PROFILE_FIELDS;
				// All portions are sent at once; their answers may arrive in any order, and only
				// the count of answers decides when the batch ends.
				Request("users.get", paramsd, (callback != null) ? callback : OnProfiles);
			}
		}
		
		protected override void		DoRequestFriends()
		{
			// friends.get is answered as a batch of one portion: it waits, queued without ids,
			// for a batch still counting down, and starts a list of its own.
			if (mProfilesPortionsCount > 0)
			{
				mRequestProfilesQueue.Enqueue(new RequestProfilesQueueItem());
				return;
			}
			mProfilesPortionsCount = 1;
			mProfiles = new List<SocialUserProfile>();
			
			ExpandoObject paramsd = new ExpandoObject();
			paramsd ["fields"] = PROFILE_FIELDS;
			Request("friends.get", paramsd, OnFriendsProfiles);
		}
		
		protected override void		DoRequestAppFriends()
		{
			// Not counted as a batch; the profile lookup it leads to in OnAppFriends is what joins
			// the batch logic.
			Request("friends.getAppUsers", null, OnAppFriends);
		}
		
		public void		RequestOnlineFriends()
		{
			if (!mInitialized)
				return;
			
			Request("friends.getOnline", null, OnOnlineFriends);
		}
		
		/// <summary>
		/// Turns the id list from friends.getOnline into a profile lookup that ends in
		/// OnlineFriendsEvent; a malformed answer raises that event with null.
		/// </summary>
		protected void	OnOnlineFriends(ExpandoObject data)
		{
			if (data != null && data["response"] != null && data["response"] is ArrayList)
			{
				// The ids come as numbers; no one online asks for no profiles, so it is answered here.
				string[] user_ids = Array.ConvertAll((data["response"] as ArrayList).ToArray(), Convert.ToString);
				if (user_ids.Length > 0)
					DoRequestProfiles(user_ids, OnOnlineFriendsProfiles);
				else
					DispatchEvent(SocialNetwork.OnlineFriendsEvent, new List<SocialUserProfile>());
			}
			else
			{
				DispatchEvent(SocialNetwork.OnlineFriendsEvent, (ExpandoObject)null);
			}
		}
		
		/// <summary>
		/// A cached list is dispatched at once. Otherwise paging restarts from offset 0.
		/// </summary>
		public void				RequestInvitabeFriends()
		{
			if (!mInitialized)
				return;
			
			if (mInvitableFriendsProfiles != null)
			{
				DispatchEvent(SocialNetwork.InvitableFriendsEvent, mInvitableFriendsProfiles);
				return;
			}
			
			ExpandoObject paramsd = new ExpandoObject();
			paramsd ["extended"] = 1;
			paramsd ["count"] = REQUEST_INVITABLE_FRIENDS_COUNT;
			paramsd ["type"] = "invite";
			paramsd ["fields"] = PROFILE_FIELDS;
			paramsd ["offset"] = mRequestInvitableFriendsOffset = 0;
			Request("apps.getFriendsList", paramsd, OnInvitableFriendsPortion);
		}

		/// <summary>
		/// Adds one apps.getFriendsList page to the cache and asks for the next page until the
		/// total is reached. For example, a total of 250 gives pages at offsets 0, 100 and 200;
		/// after the third page, 250 is not below 250, so the event fires. A reply without a
		/// response object raises no event.
		/// </summary>
		protected void			OnInvitableFriendsPortion(ExpandoObject data)
		{
			if (data != null && data["response"] != null && data["response"] is ExpandoObject)
			{
				var responce = data["response"] as ExpandoObject;
				// A cast that unboxes, so the parsed count must be a boxed int.
				int count = (int)responce["count"];
				
				if (count > 400)
				{
					count = 400;
				}
				
				if (mInvitableFriendsProfiles == null)
				{
					// Sized once, from the first page's capped total.
					mInvitableFriendsProfiles = new List<SocialUserProfile>(count);
				}
				
				var ids = (ArrayList)responce["items"];
				
				if (ids != null)
				{
					foreach(var id in ids)
					{
						// Each item is a full profile object, since extended=1 was requested.
						SocialUserProfile profile = PrepareProfile(id as ExpandoObject);
						profile.invitable = true;
						mInvitableFriendsProfiles.Add(profile);
					}
					
					// Paging stops once the collected count reaches the reported total (capped to
					// 400), or at an empty page; a page with fewer items than expected still asks
					// for the next offset.
					if (mInvitableFriendsProfiles.Count < count && ids.Count > 0)
					{
						ExpandoObject paramsd = new ExpandoObject();
						paramsd ["extended"] = 1;
						paramsd ["count"] = REQUEST_INVITABLE_FRIENDS_COUNT;
						paramsd ["type"] = "invite";
						paramsd ["fields"] = PROFILE_FIELDS;
						mRequestInvitableFriendsOffset += REQUEST_INVITABLE_FRIENDS_COUNT;
						paramsd ["offset"] = mRequestInvitableFriendsOffset;
						
						Request("apps.getFriendsList", paramsd, OnInvitableFriendsPortion);
					}
					else
					{
						DispatchEvent(SocialNetwork.InvitableFriendsEvent, mInvitableFriendsProfiles);
					}
				}
			}
		}

		/// <summary>
		/// Posts to the viewer's own wall.
		/// </summary>
		public override void	WallPost(string title, string text, string image_id = "", ExpandoObject extra_params = null)
		{
			UserWallPost(mViewerID, title, text, image_id, extra_params);
		}
		
		public void		UserWallPost(string user_id, string title, string text, string image_id = "", ExpandoObject extra_params = null)
		{
			ExpandoObject paramsd = new ExpandoObject();
			paramsd ["owner_id"] = user_id;
			paramsd ["message"] = text;
			// Image ids are given as "owner_item" and become "photo" + id, e.g. "5_7" becomes
			// "photo5_7"; an empty id adds no attachment.
			if (image_id != "")
			{
				paramsd ["attachments"] = "photo" + image_id;
			}
			
			Request("wall.post", paramsd, OnWallPost);
		}

		public void		Invite(string message, string user_id)
		{
			ExpandoObject paramsd = new ExpandoObject();
			paramsd ["user_id"] = user_id;
			paramsd ["text"] = message;
			paramsd ["type"] = "invite";
			paramsd ["separate"] = 1;
			// The viewer id goes in as the request name, and the key carries it again in
			// serialized form.
			paramsd ["name"] = mViewerID;
			paramsd ["key"] = GetPersonalRequestKey();
			Request("apps.sendRequest", paramsd, OnUserInvite);
		}
		
		/// <summary>
		/// An empty key is replaced by the personal key, so every request carries the sender's
		/// ref_id.
		/// </summary>
		public void		SendUserRequest(string user_id, string title, string text, string request_key = "")
		{
			ExpandoObject paramsd = new ExpandoObject();
			paramsd ["user_id"] = user_id;
			paramsd ["text"] = text;
			paramsd ["name"] = title;
			paramsd ["type"] = "request";
			if (!string.IsNullOrEmpty(request_key))
			{
				paramsd ["key"] = request_key;
			}
			else
			{
				paramsd ["key"] = GetPersonalRequestKey();
			}
			Request("apps.sendRequest", paramsd, OnUserRequest);
		}
		
		/// <summary>
		/// Extra data travels as its JSON text in the key; without it, the personal key is used.
		/// </summary>
		public void		SendUserRequest(string user_id, string title, string text, ExpandoObject extra_data = null)
		{
			SendUserRequest(user_id, title, text, extra_data != null ? extra_data.ToJSONString() : "");
		}
		
		public void		SendUserRequest(string[] user_ids, string title, string text, ExpandoObject extra_data = null)
		{
			// apps.sendRequest takes one user, so each id in the array gets its own request.
			foreach (string user_id in user_ids)
				SendUserRequest(user_id, title, text, extra_data != null ? extra_data.ToJSONString() : "");
		}
		
		/// <summary>
		/// Builds { ref_id: viewer id } and passes it through HaxeSerializer.Run.
		/// </summary>
		public string	GetPersonalRequestKey()
		{
			ExpandoObject reqdata = new ExpandoObject();
			reqdata["ref_id"] = mViewerID;
			return HaxeSerializer.Run(reqdata);
		}
		
		/// <summary>
		/// Accepts the id list either bare or inside an object's "items". Ids become decimal
		/// strings through UInt32. An empty or missing list still raises ApplicationFriendsEvent,
		/// with an empty "data" list; a reply without "response" only logs.
		/// </summary>
		protected void	OnAppFriends(ExpandoObject data)
		{
			if (data != null && data.HasMember("response")) {
				object response = data["response"];
				IList users_ids = null;
				if (response is IList){
					users_ids = (IList) response;
				} else if(response is ExpandoObject && ((ExpandoObject) response).HasMember("items") && ((ExpandoObject) response)["items"] is IList) {
					users_ids = (IList) (((ExpandoObject) response)["items"]);
				}
				if (users_ids != null && users_ids.Count > 0) {
					string[] user_ids_strings = new string[users_ids.Count];
					int index = 0;
					foreach(var id in users_ids) {
						// Convert.ToUInt32 throws on a negative value or on one above
						// UInt32.MaxValue.
						user_ids_strings[index++] = "" + Convert.ToUInt32(id);
					}
					
					DoRequestProfiles(user_ids_strings , OnAppFriendsProfiles);
				} else {
					ExpandoObject eventData = new ExpandoObject();
					eventData["data"] = new List<SocialUserProfile>(0);
					DispatchEvent(SocialNetwork.ApplicationFriendsEvent, eventData);
				}
			} else {
				Debug.Log("[VK Provider] OnAppFriends - invalid response format");
			}
		}
		
		protected override void		OnProfiles(ExpandoObject data)
		{
			ProcessProfilesResponce(data, SocialNetwork.ProfilesEvent);
		}
		
		protected void			OnAppFriendsProfiles(ExpandoObject data)
		{
			Debug.Log("[VK Provider] OnAppFriendsProfiles");
			ProcessProfilesResponce(data, SocialNetwork.ApplicationFriendsEvent);
		}
		
		protected void			OnFriendsProfiles(ExpandoObject data)
		{
			Debug.Log("[VK Provider] OnFriendsProfiles");
			ProcessProfilesResponce(data, SocialNetwork.FriendsEvent);
		}
		
		protected void			OnOnlineFriendsProfiles(ExpandoObject data)
		{
			Debug.Log("[VK Provider] OnOnlineFriendsProfiles");
			ProcessProfilesResponce(data, SocialNetwork.OnlineFriendsEvent);
		}
		
		/// <summary>
		/// Handles one portion of a batch: it adds the portion's profiles to mProfiles, counts the
		/// portion down, and after the last one dispatches event_type and starts the next queued
		/// lookup. A portion that answers neither as a list nor as an object with "items" is not
		/// counted, so the batch stays open.
		/// </summary>
		protected void			ProcessProfilesResponce(ExpandoObject data, SocialNetwork.SocialProfilesEventHandler event_type)
		{
			if (data != null && (data.HasMember("response") || data.HasMember("error"))) {
				// An error answer is a portion without profiles: it still counts, so the batch
				// ends and the queued requests go on.
				object response = data.HasMember("error") ? new ArrayList() : data["response"];
				IList profiles = null;
				if (response is IList){
					profiles = (IList) response;
				} else if(response is ExpandoObject && ((ExpandoObject) response).HasMember("items") && ((ExpandoObject) response)["items"] is IList) {
					profiles = (IList) (((ExpandoObject) response)["items"]);
				}
				if (profiles != null)
				{
					if (mProfiles == null){
						mProfiles = new List<SocialUserProfile>();
					}
					// Each element must be an ExpandoObject, or the foreach cast throws.
					foreach (ExpandoObject item in profiles)
					{
						mProfiles.Add(PrepareProfile(item));
					}
					
					mProfilesPortionsCount--;
					if (mProfilesPortionsCount <= 0)
					{
						// Reset to zero so that further answers cannot leave a negative count that
						// would let a new batch start mid-flight.
						mProfilesPortionsCount = 0;
						// A batch that failed without bringing a profile raises no event.
						if (mProfiles.Count > 0 || !data.HasMember("error"))
							DispatchEvent(event_type, mProfiles);
						if (mRequestProfilesQueue != null && mRequestProfilesQueue.Count > 0)
						{
							// Only one queued item is started here; the next ones wait for that
							// batch to end in turn.
							RequestProfilesQueueItem item = mRequestProfilesQueue.Dequeue();
							if (item.userids == null)
								DoRequestFriends();
							else
								DoRequestProfiles(item.userids, item.callback);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Accepts both "id" and "uid" answers, and likewise each photo key or its fallback. The id
		/// must unbox as int. Gender maps sex 1 to 2, and any other value, or a missing sex, to 1.
		/// The link is the VK address followed by the domain.
		/// </summary>
		protected SocialUserProfile	PrepareProfile(ExpandoObject data)
		{
			SocialUserProfile profile = new SocialUserProfile(Convert.ToString((int)(data.HasMember("id") ? data["id"] : data["uid"])), NetworkType);
			
			profile.first_name = Convert.ToString(data["first_name"]);
			profile.last_name = Convert.ToString(data["last_name"]);
			profile.photo_small = Convert.ToString(data.HasMember("photo_50") ? data["photo_50"] : data["photo_rec"]);
			profile.photo_medium = Convert.ToString(data.HasMember("photo_100") ? data["photo_100"] : data["photo_medium"]);
			profile.link = "https://vk.com/" + Convert.ToString(data["domain"]);
			profile.gender = (data.HasMember("sex") ? ((int)data["sex"] != 1 ? 1 : 2) : 1);
			profile.online = Convert.ToBoolean(data["online"]);
			
			SetProfileData(profile);
			
			return profile;
		}
		
		protected void	OnWallPost(ExpandoObject data)
		{
			ExpandoObject eventData = new ExpandoObject();
			// Success means the answer carried "response"; an error answer gives false.
			eventData["result"] = data.HasMember("response");
			DispatchEvent(SocialNetwork.WallPostEvent, eventData);
		}
		
		protected void	OnUserInvite(ExpandoObject data)
		{
			ExpandoObject eventData = new ExpandoObject();
			eventData["result"] = data.HasMember("response");
			DispatchEvent(SocialNetwork.UsersInvitedEvent, eventData);
		}
		
		protected void	OnUsersInvite(ExpandoObject data)
		{
			ExpandoObject eventData = new ExpandoObject();
			
			if (data.HasMember("response") && data["response"] is IList)
			{
				string res = Convert.ToString((data["response"] as IList)[0]);
				eventData["result"] = (!string.IsNullOrEmpty(res) && res != "false" && res != "null");
			}
			else
			{
				eventData["result"] = false;
			}
			
			DispatchEvent(SocialNetwork.UsersInvitedEvent, eventData);
		}
		
		protected void	OnUserRequest(ExpandoObject data)
		{
			if (data.HasMember("response"))
			{
				DispatchEvent(SocialNetwork.UsersRequestSentEvent, (ExpandoObject)null);
			}
			else
			{
				DispatchEvent(SocialNetwork.UsersRequestFailedEvent, (ExpandoObject)null);
			}
		}
		
		/// <summary>
		/// Searches photos.getAlbums for an album whose title equals the given one. On a match, the
		/// setter stores and persists the id and then the upload URL is requested. With no match,
		/// the stored id is reset to 0.
		/// </summary>
		public void					InitAppAlbum(string title)
		{
			Debug.Log("[VK Provider] InitAppAlbum " + title);
			Request("photos.getAlbums", null, (ExpandoObject response) => {
				var data = (ExpandoObject)response["response"];
				if( data!=null && data.HasMember("count") && data.HasMember("items") ) {
					int count = (int)data["count"];
					IList albums = (IList)data["items"];
					// Walks "count" entries of "items"; a non-matching or null entry is skipped.
					for(int i = 0; i < count; i++) {
						var albumInfo = (ExpandoObject)albums[i];
						if(albumInfo != null && (albumInfo["title"] as String).Equals(title)) {
							AppPhotoAlbumID = Convert.ToInt64(albumInfo["id"]);
							mAppAlbumTitle = title;
							Debug.Log("[VK Provider] InitAppAlbum -- album found: " + AppPhotoAlbumID);
							UpdateAppAlbumUploadURL();
							return;
						}
					}
					
					Debug.Log("[VK Provider] InitAppAlbum -- album NOT FOUND");
					AppPhotoAlbumID = 0;
				}});
		}
		
		public void					CreateAppPhotoAlbum(string app_album_title, string app_album_description = "", DataCallback callback = null)
		{
			if (!mInitialized)
				return;
			
			// The callback is called only when a non-zero album id comes back.
			mCreatePhotoAlbumCallback = callback;
			
			ExpandoObject paramsd = new ExpandoObject();
			paramsd ["title"] = app_album_title;
			paramsd ["description"] = app_album_description;
			Request("photos.createAlbum", paramsd, OnCreateAppPhotoAlbum);
		}
		
		/// <summary>
		/// Takes the new album id from "id", "aid" or "album_id", in that order; if none is
		/// present, the previous id is kept. The id is written to the field directly, so the
		/// setter's upload URL refresh does not run here.
		/// </summary>
		private void					OnCreateAppPhotoAlbum(ExpandoObject data)
		{
			if (data != null && data["response"] != null)
			{
				data = (ExpandoObject)data["response"];

				if (data.HasMember("id"))
				{
					mAppPhotoAlbumID = Convert.ToInt64(data["id"]);
				}
				else if (data.HasMember("aid"))
				{
					mAppPhotoAlbumID = Convert.ToInt64(data["aid"]);
				}
				else if (data.HasMember("album_id"))
				{
					mAppPhotoAlbumID = Convert.ToInt64(data["album_id"]);
				}
				
                // Persisted even when it is 0, so the next Init reads what was saved here.
                PlayerPrefs.SetString("com.cyronor.social.vk.VKAppPhotoAlbumId", mAppPhotoAlbumID.ToString());
				
				if (mAppPhotoAlbumID != 0 && mCreatePhotoAlbumCallback != null)
				{
					ExpandoObject eventData = new ExpandoObject();
					eventData["id"] = mAppPhotoAlbumID;
					mCreatePhotoAlbumCallback(eventData);
				}
				
				mCreatePhotoAlbumCallback = null;
			}
		}
		
		public void					UpdateAppAlbumUploadURL(DataCallback callback = null)
		{
			if (!mInitialized)
				return;
			
			// With no album, nothing is requested and callback is not stored or called.
			if (mAppPhotoAlbumID != 0)
			{
				mUpdateAppAlbumUploadURLCallback = callback;
				
				ExpandoObject paramsd = new ExpandoObject();
				paramsd ["album_id"] = mAppPhotoAlbumID;
				Request("photos.getUploadServer", paramsd, OnGetUploadServer);
			}
		}

		/// <summary>
		/// Runs as a coroutine on the VkApi instance, after OnImageUploaded.
		/// </summary>
		private IEnumerator WaitAndUpdateAppAlbumUploadURL() {
			yield return new WaitForSeconds(2f);
			UpdateAppAlbumUploadURL();
		}
		
		private void				OnGetUploadServer(ExpandoObject data)
		{
			Debug.Log("[VKProvider] OnGetUploadServer " + (data == null ? "null" : data.ToJSONString()));
			if (data != null && data["response"] != null)
			{
				data = (ExpandoObject)data["response"];
				// With a proxy P and a server URL U, the stored URL becomes P + EscapeURL(U); the
				// UploadProxyURL setter relies on this exact shape to undo it.
				if (!string.IsNullOrEmpty(mUploadProxyURL)){
					mAppAlbumUploadURL = mUploadProxyURL + WWW.EscapeURL((string)data["upload_url"]);
				} else {
					mAppAlbumUploadURL = (string)data["upload_url"];
				}
				Debug.Log("[VKProvider] mAppAlbumUploadURL = " + mAppAlbumUploadURL);
				
				if (mUpdateAppAlbumUploadURLCallback != null)
				{
					ExpandoObject eventData = new ExpandoObject();
					eventData["url"] = mAppAlbumUploadURL;
					mUpdateAppAlbumUploadURLCallback(eventData);
				}
			}
		}
		
		/// <summary>
		/// Nothing happens until an upload URL is known, i.e. after InitAppAlbum, AppPhotoAlbumID
		/// or UpdateAppAlbumUploadURL has been answered.
		/// </summary>
		public void		UploadImageToAppAlbum(Texture2D texture, string image_description = "")
		{
			if (!mInitialized)
				return;
			
			Debug.Log("[VKProvider] UploadImageToAppAlbum " + mAppAlbumUploadURL);
			if (!string.IsNullOrEmpty(mAppAlbumUploadURL))
			{
				mUploadingImageDescription = image_description;
				Utils.ImageUploader.UploadJPEG(texture, mAppAlbumUploadURL, "file1", OnImageUploaded);
			}
		}
		
		public void		UploadImagesToAppAlbum(Texture2D[] textures, string image_description = "")
		{
			if (!mInitialized)
				return;
			
			Debug.Log("[VKProvider] UploadImagesToAppAlbum " + mAppAlbumUploadURL);
			if (!string.IsNullOrEmpty(mAppAlbumUploadURL))
			{
				mUploadingImageDescription = image_description;
				// Several textures go under the field "file" and a single one under "file1";
				// either way, the answer comes back to OnImageUploaded.
				Utils.ImageUploader.UploadJPEGs(textures, mAppAlbumUploadURL, "file", OnImageUploaded);
			}
		}
		
		/// <summary>
		/// The upload server's JSON answer is passed on unchanged as the photos.save parameters,
		/// with "aid" copied to "album_id" and the stored description added.
		/// </summary>
		private void	OnImageUploaded(string upload_data)
		{
			Debug.Log("[VKProvider] OnImageUploaded " + upload_data);
			if (!string.IsNullOrEmpty(upload_data))
			{
				ExpandoObject serv_data = ExpandoObject.FromJSONString(upload_data);
				if (serv_data != null)
				{
					if (!serv_data.HasMember("album_id") && serv_data.HasMember("aid"))
					{
						serv_data["album_id"] = serv_data["aid"];
					}
					
					serv_data["description"] = mUploadingImageDescription;

					Request("photos.save", serv_data, OnPhotosSaveResponse);
					Debug.Log("[VKProvider] photos.save called");
				}
				
			}
			// Runs even when the upload returned nothing, so two seconds later a fresh upload URL
			// is requested for the next upload.
			mVK.StartCoroutine (WaitAndUpdateAppAlbumUploadURL());
		}
		
		public void						UploadImageToAppAlbumAndWallPost(Texture2D texture, string image_description,
		                                                                 string post_title, string post_text, ExpandoObject extra_params = null)
		{
			// Stored before the upload starts; if no upload URL is known yet, the upload does not
			// start and this data waits for a later successful save.
			mAppAlbumPostData = new ExpandoObject();
			mAppAlbumPostData["title"] = post_title;
			mAppAlbumPostData["text"] = post_text;
			mAppAlbumPostData["extra_params"] = extra_params;
			
			UploadImageToAppAlbum(texture, image_description);
		}
		
		public void						UploadImagesToAppAlbumAndWallPost(Texture2D[] textures, string image_description,
		                                                                  string post_title, string post_text, ExpandoObject extra_params = null)
		{
			mAppAlbumPostData = new ExpandoObject();
			mAppAlbumPostData["title"] = post_title;
			mAppAlbumPostData["text"] = post_text;
			mAppAlbumPostData["extra_params"] = extra_params;
			
			UploadImagesToAppAlbum(textures, image_description);
		}
		
		/// <summary>
		/// A save answered with a list of photos becomes one wall post on the viewer's wall,
		/// carrying each photo as an attachment; the title that was stored is not sent. Without
		/// pending post data, the save ends here.
		/// </summary>
		private void				OnPhotosSaveResponse(ExpandoObject data)
		{
			Debug.Log("[VKProvider] OnPhotosSaveResponse " + (data == null ? "null" : data.ToJSONString()));
			if (data != null && data["response"] != null && data["response"] is IList)
			{
				IList response = data["response"] as IList;
				
				if (mAppAlbumPostData != null)
				{
					ExpandoObject serv_data = new ExpandoObject();
					serv_data["owner_id"] = mViewerID;
					serv_data["message"] = mAppAlbumPostData["text"];
					// Taken once, so a later plain upload posts nothing.
					mAppAlbumPostData = null;
					
					string attachments = "";
					// True once a photo is added, so a comma goes before every later one; e.g. two
					// photos give "photo1_2,photo1_3".
					bool hasAttachments = false;
					foreach(var item in response)
					{
						if (item is ExpandoObject)
						{
							ExpandoObject item_data = item as ExpandoObject;
							
							if (hasAttachments)
							{
								attachments += ",";
							}
							attachments += "photo" + Convert.ToString(item_data["owner_id"]) + "_" + Convert.ToString(item_data["id"]);
							hasAttachments = true;
						}
					}

					serv_data["attachments"] = attachments;
					
					Request("wall.post", serv_data, OnWallPost);
				}
			}
		}
		
		public string UploadProxyURL
		{
			get
			{
				return mUploadProxyURL;
			}
			set
			{
				// Strips the old proxy from the stored URL and unescapes it, then wraps the URL
				// with the new proxy. For example, P1 + esc(U) becomes U and then P2 + esc(U);
				// setting an empty proxy leaves U.
				if (!string.IsNullOrEmpty(mUploadProxyURL) && !string.IsNullOrEmpty(mAppAlbumUploadURL) && mAppAlbumUploadURL.IndexOf(mUploadProxyURL) == 0){
					mAppAlbumUploadURL = WWW.UnEscapeURL(mAppAlbumUploadURL.Substring(mUploadProxyURL.Length));
				}
				
				mUploadProxyURL = value;
				
				if (!string.IsNullOrEmpty(mUploadProxyURL) && !string.IsNullOrEmpty(mAppAlbumUploadURL)){
					mAppAlbumUploadURL = mUploadProxyURL + WWW.EscapeURL(mAppAlbumUploadURL);
				}
			}
		}

		public long AppPhotoAlbumID
		{
			get
			{
				return mAppPhotoAlbumID;
			}
			// Persists every change, and a non-zero id also requests a new upload URL; setting 0
			// leaves the old URL in place.
			internal set
			{
				mAppPhotoAlbumID = value;

				PlayerPrefs.SetString("com.cyronor.social.vk.VKAppPhotoAlbumId", mAppPhotoAlbumID.ToString());

				if (mAppPhotoAlbumID != 0)
				{
					UpdateAppAlbumUploadURL();
				}
			}
		}
	}
}
