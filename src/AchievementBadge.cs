/*
 * Shows one achievement badge at a chosen level by applying the matching AchievementSkin on the
 * same object and reverting the others. Start caches the skins, and a badge marked notifier at
 * once shows its own badge_level with the notifier background. SetSkin skips the work when the
 * cached skin already has the requested level; otherwise ChangeSkin does the swap.
 */
using UnityEngine;

public class AchievementBadge : MonoBehaviour
{
    public int badge_id;
    public int badge_level;
    public bool notifier;

    private AchievementSkin[] mSkins;
    /// <summary>
    /// Index into mSkins of the last applied skin. -1 means none yet, so the first SetSkin call
    /// always reaches ChangeSkin.
    /// </summary>
    private int mCurrentSkin = -1;
    private AchievementBackSkin[] mBackSkins;

    void Start()
    {
        mSkins = GetComponents<AchievementSkin>();

        if(notifier)
        {
            SetSkin(badge_level);
            SetBackSkin(true);
        }
    }

    public void SetSkin(int level)
    {
        if(mSkins != null)
        {
            // cache
            AchievementSkin currentSkin = null;

            if(mCurrentSkin >= 0)
            {
				currentSkin = mSkins[mCurrentSkin];
            }

            if(currentSkin == null || currentSkin.level != level)
            {
                ChangeSkin(level);
            }
        }
    }

    void ChangeSkin(int level)
    {
        // Every skin is reverted first, so only the first skin whose level matches stays applied.
        // If none matches, all stay reverted and mCurrentSkin keeps its old index.
        foreach(AchievementSkin skin in mSkins)
        {
            skin.Revert();
        }

        for(int i=0; i<mSkins.Length; i++)
        {
            AchievementSkin skin = mSkins[i];

            if(skin.level == level)
            {
                skin.Apply();

                mCurrentSkin = i;

                break;
            }
        }
    }

    public void SetBackSkin(bool notifier)
    {
        if(mBackSkins == null)
        {
            // Looked up on first use and cached for later calls.
            mBackSkins = GetComponents<AchievementBackSkin>();
        }

        if(mBackSkins != null)
        {
            foreach(AchievementBackSkin skin in mBackSkins)
            {
                skin.Revert();
            }

            for(int i=0; i<mBackSkins.Length; i++)
            {
                AchievementBackSkin skin = mBackSkins[i];

                // The first back skin whose notifier flag equals the argument is applied, and the
                // rest stay reverted.
                if(skin.notifier == notifier)
                {
                    skin.Apply();

                    break;
                }
            }
        }
    }
}
