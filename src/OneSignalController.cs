/*
 * Keeps one OneSignal initializer across scenes. The first instance survives scene loads and
 * starts the OneSignal SDK in Start. Any later copy destroys its own object in Awake.
 */
using UnityEngine;

public class OneSignalController : MonoBehaviour
{

    private static MonoBehaviour mInstance;
    string mPrevUserID = "";

    // Use this for initialization
    void Awake()
    {
        if (mInstance != null)
        {
            Destroy(gameObject);
            return;
        }

        mInstance = this;

        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        OneSignal.StartInit("YOUR_ONESIGNAL_APP_ID", "YOUR_GOOGLE_PROJECT_NUMBER")
          .EndInit();
    }
}
