/*
 * Reveals a hidden panel button after a fixed tap sequence: version, version, stats button, then
 * stats text. Callers report each tap to CheckSequenceStep. A matching tap advances a shared
 * static index, and a mismatch starts the count over. Completing the sequence resets the index and
 * activates buttonShowPanel.
 */
using UnityEngine;

public class CheatsPanel : MonoBehaviour
{
    public const int SEQUENCE_BTN_STATS = 1;
    public const int SEQUENCE_BTN_VERSION = 2;
    public const int SEQUENCE_TXT_STATS_CLICK = 3;

    public static readonly int[] SEQUENCE = new int[4] { SEQUENCE_BTN_VERSION, SEQUENCE_BTN_VERSION, SEQUENCE_BTN_STATS, SEQUENCE_TXT_STATS_CLICK };
    private static int mSequenceStepIndex = 0;

    public UnityEngine.GameObject buttonShowPanel;
    private static CheatsPanel mInstance;

    public static CheatsPanel instance
    {
        get
        {
            if (mInstance != null)
                return mInstance;

            // Falls back to the component on MITUI's cheatPanel when Start has not registered an
            // instance yet.
            if ((MITUI.instance != null) && (MITUI.instance.cheatPanel != null))
            {
                mInstance = MITUI.instance.cheatPanel.GetComponent<CheatsPanel>();
            }

            return mInstance;
        }

        private set
        {
            mInstance = value;
        }
    }

    void Awake()
    {
    }

    void Start()
    {
        instance = this;
    }

    public static void CheckSequenceStep(int step)
    {
        if (mSequenceStepIndex < SEQUENCE.Length)
        {
            if (SEQUENCE[mSequenceStepIndex] == step)
            {
                mSequenceStepIndex++;
                if (mSequenceStepIndex == SEQUENCE.Length)
                {
                    mSequenceStepIndex = 0;
                    if ((instance != null) && (instance.buttonShowPanel != null))
                    {
                        instance.buttonShowPanel.SetActive(true);
                    }
                    return;
                }
            }
            else
            {
                // A wrong tap restarts from the beginning and is not counted as a first step. E.g.
                // three version taps leave the index at 0, not 2.
                mSequenceStepIndex = 0;
            }
        }
    }
}
