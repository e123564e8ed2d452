/*
 * Switches a badge's background look by applying or reverting every BoosterButtonSkinItem in
 * items. notifier marks which variant AchievementBadge.SetBackSkin picks.
 */
using UnityEngine;

public class AchievementBackSkin : MonoBehaviour
{
    public bool notifier;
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
