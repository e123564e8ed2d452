/*
 * Shows Unity Ads placements. ShowAd plays a rewarded video and ShowInterstitial plays an
 * interstitial that pauses the game. Each returns false when ads are not initialized, an ad is
 * already showing or the placement is not ready. The result callbacks restore the time scale and
 * sounds. A finished rewarded video calls MITUI.RewardForAd, while skips and failures give
 * nothing. The object survives scene loads.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class AdsController : MonoBehaviour
{
    private const string GAME_ID = "YOUR_UNITY_ADS_GAME_ID";
    private const bool TEST_MODE = false;
    private const string PLACEMENT_REWARDED_VIDEO = "rewardedVideo";
    private const string PLACEMENT_INTERSTITIAL = "interstitial";

    void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

    public static bool ShowAd()
    {
        if (!Advertisement.isInitialized)
            return false;
        if (Advertisement.isShowing)
            return false;

        if (Advertisement.IsReady(PLACEMENT_REWARDED_VIDEO))
        {
            // Unlike the interstitial, this path doesn't pause time or mute sounds before showing,
            // though its callback restores both.
            ShowOptions options = new ShowOptions { resultCallback = OnShowRewardedVideoResult };
            Advertisement.Show(PLACEMENT_REWARDED_VIDEO, options);
            return true;
        }

        return false;
    }

    public static bool ShowInterstitial()
    {
        if (!Advertisement.isInitialized)
            return false;
        if (Advertisement.isShowing)
            return false;

        if (Advertisement.IsReady(PLACEMENT_INTERSTITIAL))
        {
            ShowOptions options = new ShowOptions { resultCallback = OnShowInterstitialResult };
            // Game time is frozen and sounds disabled while the interstitial plays.
            // OnShowInterstitialResult undoes both, whatever the result.
            Time.timeScale = 0f;
            MITSoundDispatcher.instance.DisableAllSounds();
            Statistics.TrackEvent("Ads interstitial");
            Advertisement.Show(PLACEMENT_INTERSTITIAL, options);
            return true;
        }
        return false;
    }
    private static void OnShowRewardedVideoResult(ShowResult result)
    {
        if (result == ShowResult.Finished)
        {
            // Reward the player
            Debug.Log("REWARDED VIDEO FINISHED - Reward the player");
            MITUI.instance.RewardForAd();
        }
        else if (result == ShowResult.Skipped)
        {
            // Do not reward the player
            Debug.LogWarning("The player skipped the video - DO NOT REWARD!");
        }
        else if (result == ShowResult.Failed)
        {
            Debug.LogError("Video failed to show");

            if (!MITGameController.instance.LoadingGameState)
            {
                Statistics.TrackEvent("Ads failed");
            }
        }

        // These restores run for every result, including skipped and failed videos.
        Time.timeScale = 1f;
        MITSoundDispatcher.instance.RestoreAllSounds();
    }
    private static void OnShowInterstitialResult(ShowResult result)
    {
        Time.timeScale = 1f;
        MITSoundDispatcher.instance.RestoreAllSounds();
    }
}
