/*
 * Hosts a coroutine that waits for a user profile's avatar image. It polls every 0.1 seconds and
 * invokes the callback once image is set. If about 10 seconds pass without an image, it stops and
 * never invokes the callback.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SocialPlatforms;

public class SurrogateGooglePlayProviderMB : MonoBehaviour
{
    const float MAX_TIMEOUT = 10f;
    const float CHECK_PERIOD = 0.1f;

    internal void WaitForAvatarLoaded(IUserProfile profile, System.Action<IUserProfile> callback)
    {
        StartCoroutine(WaitForAvatarLoadedCoroutine(profile, callback));
    }

    IEnumerator WaitForAvatarLoadedCoroutine(IUserProfile profile, System.Action<IUserProfile> callback)
    {
        float timeout = 0f;

        while(profile.image == null)
        {
            if(timeout > MAX_TIMEOUT)
            {
                yield break;
            }

            yield return new WaitForSeconds(CHECK_PERIOD);
            // The timeout counts check periods, adding 0.1 per poll, rather than reading the
            // clock.
            timeout += CHECK_PERIOD;
        }

        if(callback != null)
        {
            callback.Invoke(profile);
        }
    }
}
