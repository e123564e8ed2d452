/*
 * Marks a level icon as reached or not by setting its CanvasGroup alpha; a missing CanvasGroup
 * makes SetActive a no-op, and both alphas default to 1 until set.
 */
using UnityEngine;

public class BoosterLevelIcon : MonoBehaviour
{
    public float active_alpha = 1.0f;
    public float inactive_alpha = 1.0f;

    public int level;

    private CanvasGroup mCanvasGroup;

    void Awake()
    {
        mCanvasGroup = this.GetComponent<CanvasGroup>();
    }

    public void SetActive(bool value)
    {
        if (this.mCanvasGroup != null)
        {
            this.mCanvasGroup.alpha = value ? this.active_alpha : this.inactive_alpha;
        }
    }
}
