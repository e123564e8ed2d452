using System.Collections;
using UnityEngine;

namespace CyroNor
{
	namespace Utils
	{

		/// <summary>
		/// Downloads an image through WWW into a Texture2D. The loads run as coroutines on a hidden
		/// object that survives scene loads; a failed load logs a warning and calls nothing.
		/// </summary>
		public static class SimpleImageLoader
		{
			private class LoaderBehaviour : MonoBehaviour
			{
			}

			private static LoaderBehaviour mLoader;

			public static Coroutine Load(string url, System.Action<Texture2D> callback)
			{
				if (mLoader == null)
				{
					GameObject obj = new GameObject("SimpleImageLoader");
					UnityEngine.Object.DontDestroyOnLoad(obj);
					mLoader = obj.AddComponent<LoaderBehaviour>();
				}
				return mLoader.StartCoroutine(LoadRoutine(url, callback));
			}

			public static void StopLoading(Coroutine routine)
			{
				if (mLoader != null && routine != null)
				{
					mLoader.StopCoroutine(routine);
				}
			}

			private static IEnumerator LoadRoutine(string url, System.Action<Texture2D> callback)
			{
				WWW www = new WWW(url);
				yield return www;

				if (!string.IsNullOrEmpty(www.error))
				{
					Debug.LogWarning("[SimpleImageLoader] " + url + ": " + www.error);
				}
				else if (callback != null)
				{
					callback(www.texture);
				}
			}
		}
	}
}
