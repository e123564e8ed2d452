// Stand-in for the install attribution SDK (TuneSDK): records and logs each call.
using System.Collections.Generic;
using UnityEngine;

namespace TuneSDK
{
	public static class Tune
	{
		/// <summary>Every call made, as "Name(arguments)" (for tests).</summary>
		public static readonly List<string> Calls = new List<string>();

		static void Record(string call)
		{
			Calls.Add(call);
			Debug.Log("[Tune] " + call);
		}

		public static void Init(string advertiserId, string conversionKey) { Record("Init(" + advertiserId + ", " + conversionKey + ")"); }

		public static void CheckForDeferredDeeplink() { Record("CheckForDeferredDeeplink()"); }

		public static void AutomateIapEventMeasurement(bool automate) { Record("AutomateIapEventMeasurement(" + automate + ")"); }

		public static void MeasureSession() { Record("MeasureSession()"); }
	}
}
