// Stand-in for UnityEngine.SceneManagement, .SocialPlatforms, .Audio, WWW (real HTTP and file://) and the AndroidJavaClass bridge (logs each call).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager
	{
		/// <summary>At frame end: destroys every object not kept by DontDestroyOnLoad and builds the named scene.</summary>
		public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName); }

		/// <summary>
		/// The mode is ignored here, so Additive goes through the same request as Single; in Unity,
		/// Additive opens the new scene next to the ones already loaded instead of unloading them.
		/// </summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.RequestScene(sceneName); }

	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		Texture2D image { get; }
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object { }

}

namespace UnityEngine
{
	public sealed class WWWForm
	{
		internal readonly MultipartFormDataContent mContent = new MultipartFormDataContent();

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			var part = new ByteArrayContent(contents);
			if (mimeType != null) part.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(mimeType);
			mContent.Add(part, fieldName, fileName ?? fieldName);
		}
	}

	/// <summary>Real HTTP through HttpClient, and file:// paths. A coroutine that yields it resumes when it is done.</summary>
	public class WWW : IDisposable
	{
		static readonly HttpClient sClient = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

		readonly Task mTask;
		byte[] mBytes = new byte[0];
		string mError;

		public string url { get; private set; }

		public WWW(string url) : this(url, null) { }

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			mTask = Task.Run(() => Fetch(url, form));
		}

		async Task Fetch(string address, WWWForm form)
		{
			try
			{
				if (address.StartsWith("file://"))
				{
					mBytes = File.ReadAllBytes(new Uri(address).LocalPath);
					return;
				}
				if (!address.Contains("://"))
				{
					mBytes = File.ReadAllBytes(address);
					return;
				}
				HttpResponseMessage response = form == null ? await sClient.GetAsync(address) : await sClient.PostAsync(address, form.mContent);
				mBytes = await response.Content.ReadAsByteArrayAsync();
				if (!response.IsSuccessStatusCode) mError = (int)response.StatusCode + " " + response.ReasonPhrase;
			}
			catch (Exception e)
			{
				mError = (e.InnerException ?? e).Message;
				mBytes = new byte[0];
			}
		}

		internal void WaitDone() { try { mTask.Wait(TimeSpan.FromSeconds(20)); } catch (AggregateException) { } }

		public bool isDone { get { return mTask.IsCompleted; } }

		public string error { get { WaitDone(); return mError; } }

		public byte[] bytes { get { WaitDone(); return mBytes; } }

		public string text { get { WaitDone(); return System.Text.Encoding.UTF8.GetString(mBytes); } }

		public Texture2D texture
		{
			get
			{
				var t = new Texture2D(4, 4);
				t.LoadImage(bytes);
				return t;
			}
		}

		/// <summary>
		/// Does nothing in this stub; in Unity, Dispose aborts a download still in progress and
		/// frees its data.
		/// </summary>
		public void Dispose() { }

		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }

		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s); }
	}

	/// <summary>The Android bridge: each static call is recorded and logged.</summary>
	public class AndroidJavaClass : IDisposable
	{
		public static readonly List<string> Calls = new List<string>();

		readonly string mClassName;

		public AndroidJavaClass(string className) { mClassName = className; }

		/// <summary>
		/// No Java code is reached: the call is only formatted as "Class.method(args)", added to
		/// Calls and logged, with null arguments written as "null"; Unity would call the static
		/// Java method through JNI.
		/// </summary>
		public void CallStatic(string methodName, params object[] args)
		{
			string line = mClassName + "." + methodName + "(" + string.Join(", ", args.Select(a => a == null ? "null" : a.ToString())) + ")";
			Calls.Add(line);
			Debug.Log("[AndroidJavaClass] " + line);
		}

		public void Dispose() { }
	}
}
