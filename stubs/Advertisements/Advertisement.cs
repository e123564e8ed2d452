// Stand-in for the video ads service (UnityEngine.Advertisements): always ready, a shown ad finishes on the next frame.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		public static bool isInitialized { get { return true; } }

		public static bool isShowing { get; private set; }

		public static bool IsReady(string placementId) { return !isShowing; }

		public static void Show(string placementId, ShowOptions showOptions)
		{
			isShowing = true;
			Debug.Log("[Advertisement] Show " + placementId);
			Engine.NextFrame(() =>
			{
				isShowing = false;
				if (showOptions != null && showOptions.resultCallback != null) showOptions.resultCallback(ShowResult.Finished);
			});
		}
	}
}
