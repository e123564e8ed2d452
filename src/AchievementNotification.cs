/*
 * Fills in and shows the popup for a reached achievement. The reward text comes from the locale
 * key string_id plus _REWARD. A new badge prefab for the achievement's badge_id is placed in
 * badgeContainer as a notifier, so its Start applies the reached level. This object and
 * objectForActivateWithThis are then both activated.
 */
using UnityEngine;
using UnityEngine.UI;
using CyroNor.Utils;

public class AchievementNotification : MonoBehaviour
{
    public Text textAchievementName;
    public Transform badgeContainer;
    public GameObject objectForActivateWithThis;

    public void SetData(Achievement a)
    {
        textAchievementName.text = LocaleManager.GetString(a.string_id + "_REWARD");

        if(badgeContainer != null)
        {
            // clear
            for(int i=badgeContainer.childCount-1; i >= 0; i--)
            {
                Destroy(badgeContainer.GetChild(i).gameObject);
            }

            // The prefab is found by badge_id as its name, e.g. badge_id 3 loads
            // Prefabs/GUI/Achievements/3. A missing prefab leaves the container empty.
            AchievementBadge prefab = Resources.Load<AchievementBadge>("Prefabs/GUI/Achievements/" + a.badge_id);

            if(prefab != null)
            {
                AchievementBadge obj = Instantiate(prefab);

                obj.badge_id = a.badge_id;
                obj.badge_level = a.badge_level;
                // These are set right after Instantiate and before the badge's Start runs, so
                // Start sees notifier and applies badge_level.
                obj.notifier = true;

                obj.transform.parent = badgeContainer;
                obj.transform.localScale = Vector3.one;
                obj.transform.localPosition = Vector3.zero;
            }
        }

        gameObject.SetActive(true);
        objectForActivateWithThis.SetActive(true);
    }
	
}
