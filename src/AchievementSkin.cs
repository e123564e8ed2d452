/*
 * One level's look for an AchievementBadge. Apply and Revert pass through to every
 * BoosterButtonSkinItem, and AchievementBadge.ChangeSkin matches on level.
 */
using UnityEngine;

public class AchievementSkin : MonoBehaviour
{
    public int level;
    public BoosterButtonSkinItem[] items;

    public void Apply()
    {
        foreach (BoosterButtonSkinItem item in items)
        {
            item.Apply();
        }
    }

    public void Revert()
    {
        foreach (BoosterButtonSkinItem item in items)
        {
            item.Revert();
        }
    }
}
