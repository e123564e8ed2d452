/*
 * Initializes the Tune SDK on Awake and measures a session then and again whenever the app resumes
 * from pause.
 */
using UnityEngine;
using TuneSDK;

public class TuneController : MonoBehaviour 
{
	private void Awake()
	{
		Tune.Init("YOUR_TUNE_ADVERTISER_ID", "YOUR_TUNE_CONVERSION_KEY");
		
		Tune.CheckForDeferredDeeplink();
		
		Tune.AutomateIapEventMeasurement(true);
		
		Tune.MeasureSession();
	}
	
	private void OnApplicationPause(bool paused)
	{
	    if (!paused)
		{
	        Tune.MeasureSession();
		}
	}
}
