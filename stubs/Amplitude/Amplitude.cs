// Stand-in for the product analytics SDK (Amplitude): records and logs each call.
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Records each call in Calls and the log; unlike the Amplitude SDK, it sends no events to
/// Amplitude's servers.
/// </summary>
public class Amplitude
{
	static Amplitude sInstance;

	/// <summary>Every call made, as "name(arguments)" (for tests).</summary>
	public static readonly List<string> Calls = new List<string>();

	public static Amplitude Instance { get { return sInstance ?? (sInstance = new Amplitude()); } }

	public bool logging { get; set; }

	void Record(string call)
	{
		Calls.Add(call);
		Debug.Log("[Amplitude] " + call);
	}

	public void init(string apiKey) { Record("init(" + apiKey + ")"); }

	public void trackSessionEvents(bool enabled) { Record("trackSessionEvents(" + enabled + ")"); }

	public void setUserId(string userId) { Record("setUserId(" + userId + ")"); }

	public void setUserProperty(string property, object value) { Record("setUserProperty(" + property + ", " + JsonConvert.SerializeObject(value) + ")"); }

	public void setUserProperty<T>(string property, IList<T> values) { setUserProperty(property, (object)values); }

	public void logEvent(string eventType) { Record("logEvent(" + eventType + ")"); }

	public void logEvent(string eventType, IDictionary<string, object> eventProperties) { Record("logEvent(" + eventType + ", " + JsonConvert.SerializeObject(eventProperties) + ")"); }
}
