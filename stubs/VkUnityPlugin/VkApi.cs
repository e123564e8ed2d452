// Stand-in for the social network plugin (com.playGenesis.VkUnityPlugin): signs in the local user and answers API calls from users.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace com.playGenesis.VkUnityPlugin
{
	public class Error
	{
		public string error_code;
		public string error_msg;
		public string fullJson;
	}

	public class VKRequest
	{
		public string url;
		public Action<VKRequest> CallBackFunction;
		public string response;
		public Error error;
	}

	/// <summary>The access token, kept in PlayerPrefs so that a login lasts across starts until it expires.</summary>
	public class VKToken
	{
		const string KEY = "com.playGenesis.VkUnityPlugin.token";

		public string access_token = "";
		public string user_id = "";
		public int expires_in;

		internal static VKToken Load()
		{
			string[] parts = PlayerPrefs.GetString(KEY, "").Split('|');
			if (parts.Length != 3) return new VKToken();
			long left = long.Parse(parts[2]) - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			return new VKToken { access_token = parts[0], user_id = parts[1], expires_in = (int)Math.Max(0, left) };
		}

		internal static void Save(string accessToken, string userId, int expiresIn)
		{
			PlayerPrefs.SetString(KEY, accessToken + "|" + userId + "|" + (DateTimeOffset.UtcNow.ToUnixTimeSeconds() + expiresIn));
		}

		public static void ResetToken() { PlayerPrefs.DeleteKey(KEY); }
	}

	/// <summary>The plugin's object. Login and every call answer on the next frame, on the main thread.</summary>
	public class VkApi : MonoBehaviour
	{
		class VkError : Exception
		{
			public readonly int code;
			public VkError(int code, string message) : base(message) { this.code = code; }
		}

		/// <summary>Every API call made, as its url "method?params" (for tests).</summary>
		public static readonly List<string> Calls = new List<string>();

		static VkApi sInstance;

		public static VkApi VkApiInstance
		{
			get
			{
				if (sInstance == null)
				{
					var go = new GameObject("VkApi");
					DontDestroyOnLoad(go);
					sInstance = go.AddComponent<VkApi>();
				}
				return sInstance;
			}
		}

		public static VKToken CurrentToken { get { return VKToken.Load(); } }

		public event Action LoggedIn;
		public event EventHandler<Error> AccessDenied;

		readonly List<JObject> mAlbums = new List<JObject>();
		int mLastId = 1000;

		public bool IsUserLoggedIn { get { VKToken token = CurrentToken; return token.access_token != "" && token.expires_in > 0; } }

		/// <summary>users.json next to the program; photo names in it become file:// urls of the files shipped beside it.</summary>
		static JObject Data()
		{
			string dir = Path.Combine(AppContext.BaseDirectory, "VkUnityPlugin");
			JObject data = JObject.Parse(File.ReadAllText(Path.Combine(dir, "users.json")));
			foreach (JObject user in data["users"])
				user["photo"] = new Uri(Path.Combine(dir, (string)user["photo"])).AbsoluteUri;
			return data;
		}

		public void Login()
		{
			Debug.Log("[VkApi] Login");
			Engine.NextFrame(() =>
			{
				string viewer = File.Exists(Path.Combine(AppContext.BaseDirectory, "VkUnityPlugin", "users.json")) ? (string)Data()["viewer"] : null;
				if (string.IsNullOrEmpty(viewer))
				{
					if (AccessDenied != null) AccessDenied(this, new Error { error_code = "5", error_msg = "User authorization failed" });
					return;
				}
				VKToken.Save(Guid.NewGuid().ToString("N"), viewer, 86400);
				if (LoggedIn != null) LoggedIn();
			});
		}

		public void Call(VKRequest request)
		{
			Calls.Add(request.url);
			Engine.NextFrame(() =>
			{
				try
				{
					if (!IsUserLoggedIn) throw new VkError(5, "User authorization failed");
					request.response = new JObject { ["response"] = Answer(request.url) }.ToString(Formatting.None);
				}
				catch (VkError e)
				{
					request.error = new Error { error_code = e.code.ToString(), error_msg = e.Message };
					request.error.fullJson = new JObject { ["error"] = new JObject { ["error_code"] = e.code, ["error_msg"] = e.Message } }.ToString(Formatting.None);
				}
				if (request.CallBackFunction != null) request.CallBackFunction(request);
			});
		}

		/// <summary>Works the call out from the data file: "method?key=value&amp;..." as the caller wrote it, values URL-decoded as the network does.</summary>
		JToken Answer(string url)
		{
			string[] parts = url.Split(new[] { '?' }, 2);
			var p = (parts.Length > 1 ? parts[1] : "").Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(kv => kv.Split(new[] { '=' }, 2)).GroupBy(kv => kv[0]).ToDictionary(g => g.Key, g => g.Last().Length > 1 ? System.Net.WebUtility.UrlDecode(g.Last()[1]) : "");
			Func<string, string> arg = key => p.ContainsKey(key) ? p[key] : null;
			JObject data = Data();
			string viewer = CurrentToken.user_id;
			var users = data["users"].ToDictionary(u => (string)u["id"], u => (JObject)u);
			Func<string, JObject> user = id => { JObject u; if (!users.TryGetValue(id, out u)) throw new VkError(113, "Invalid user id"); return u; };
			string[] fields = (arg("fields") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			Func<JObject, JToken> profile = u =>
			{
				var o = new JObject { ["id"] = u["id"], ["first_name"] = u["first_name"], ["last_name"] = u["last_name"] };
				foreach (string f in fields)
					if (f == "photo_50" || f == "photo_100" || f == "photo_rec" || f == "photo_medium") o[f] = u["photo"];
					else if (u[f] != null) o[f] = u[f];
				return o;
			};
			List<JObject> friends = user(viewer)["friends"].Select(id => user((string)id)).ToList();
			Func<IEnumerable<JObject>, JToken> page = list =>
			{
				var all = list.ToList();
				int offset = int.Parse(arg("offset") ?? "0"), count = int.Parse(arg("count") ?? all.Count.ToString());
				var items = all.Skip(offset).Take(count);
				bool full = fields.Length > 0 || arg("extended") == "1";
				return new JObject { ["count"] = all.Count, ["items"] = new JArray(items.Select(u => full ? profile(u) : u["id"])) };
			};
			switch (parts[0])
			{
				case "users.get":
					return new JArray((arg("user_ids") ?? viewer).Split(',').Select(id => profile(user(id))));
				case "friends.get":
					return page(friends);
				case "friends.getAppUsers":
					return new JArray(friends.Where(u => (bool)u["app_user"]).Select(u => u["id"]));
				case "friends.getOnline":
					// Ids come out as JSON strings here, while the network's friends.getOnline
					// answers with integer ids; friends.getAppUsers just above keeps the ids as
					// users.json stores them.
					return new JArray(friends.Where(u => (int)u["online"] == 1).Select(u => (string)u["id"]));
				case "apps.getFriendsList":
					return page(friends.Where(u => (bool)u["app_user"] == (arg("type") == "request")));
				case "apps.sendRequest":
					if (!friends.Contains(user(arg("user_id") ?? ""))) throw new VkError(15, "Access denied: the user is not a friend");
					return ++mLastId;
				case "wall.post":
					user(arg("owner_id") ?? viewer);
					return new JObject { ["post_id"] = ++mLastId };
				case "photos.getAlbums":
					return new JObject { ["count"] = mAlbums.Count, ["items"] = new JArray(mAlbums) };
				case "photos.createAlbum":
					var album = new JObject { ["id"] = ++mLastId, ["owner_id"] = int.Parse(viewer), ["title"] = arg("title") ?? "", ["description"] = arg("description") ?? "", ["size"] = 0 };
					mAlbums.Add(album);
					return album;
				case "photos.getUploadServer":
					if (!mAlbums.Any(a => (string)a["id"] == arg("album_id"))) throw new VkError(114, "Invalid album id");
					return new JObject { ["upload_url"] = "http://127.0.0.1/upload.php?aid=" + arg("album_id"), ["album_id"] = int.Parse(arg("album_id")), ["user_id"] = int.Parse(viewer) };
				case "photos.save":
					JObject target = mAlbums.FirstOrDefault(a => (string)a["id"] == arg("album_id"));
					if (target == null) throw new VkError(114, "Invalid album id");
					target["size"] = (int)target["size"] + 1;
					return new JArray(new JObject { ["id"] = ++mLastId, ["owner_id"] = int.Parse(viewer), ["album_id"] = target["id"], ["text"] = arg("description") ?? "" });
				default:
					throw new VkError(3, "Unknown method passed");
			}
		}
	}
}
