// Stand-in for the push notification SDK (OneSignal): records and logs each call; the device gets a local player id.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class OneSignal
{
	/// <summary>Every call made, as "Name(arguments)" (for tests).</summary>
	public static readonly List<string> Calls = new List<string>();

	static readonly string sPlayerId = Guid.NewGuid().ToString();

	static void Record(string call)
	{
		Calls.Add(call);
		Debug.Log("[OneSignal] " + call);
	}

	public class UnityBuilder
	{
		public void EndInit() { Record("EndInit()"); }
	}

	public static UnityBuilder StartInit(string appID, string googleProjectNumber = null)
	{
		Record("StartInit(" + appID + ", " + googleProjectNumber + ")");
		return new UnityBuilder();
	}

	/// <summary>Answers with the device's player id and push token on the next frame.</summary>
	public static void IdsAvailable(Action<string, string> inIdsAvailable)
	{
		Record("IdsAvailable()");
		Engine.NextFrame(() => inIdsAvailable(sPlayerId, "push-token-" + sPlayerId));
	}
}
