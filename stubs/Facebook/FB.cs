// Stand-in for the social network's app events SDK (Facebook.Unity): records and logs each call.
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public static class FB
	{
		/// <summary>Every call made, as "Name(arguments)" (for tests).</summary>
		public static readonly List<string> Calls = new List<string>();

		public static bool IsInitialized { get; private set; }

		static void Record(string call)
		{
			Calls.Add(call);
			Debug.Log("[FB] " + call);
		}

		/// <summary>Initialises on the next frame, then calls onInitComplete.</summary>
		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			Record("Init()");
			Engine.NextFrame(() => { IsInitialized = true; if (onInitComplete != null) onInitComplete(); });
		}

		public static void ActivateApp() { Record("ActivateApp()"); }

		public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
		{
			Record("LogPurchase(" + logPurchase.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + currency + ", " + JsonConvert.SerializeObject(parameters) + ")");
		}
	}
}
