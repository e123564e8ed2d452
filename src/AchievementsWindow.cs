/*
 * Runs the achievements window. On enable it locks other popups, fills every badge with its
 * reached or locked skin after the next physics step, and shows the name, reward and note of the
 * badge whose toggle is on. Viewing a reached achievement clears its new-mark through
 * PanelToggleNotifyObject. Closing by the close button or by Escape restores the upgrade panel and
 * top panel, and OnDisable unlocks popups again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CyroNor.Utils;

public class AchievementsWindow : MonoBehaviour
{
    public UnityEngine.UI.Text name;
    public UnityEngine.UI.Text note;
    public List<AchievementBadge> badges;

    void Start()
    {
        if(badges != null  &&  badges.Count > 0)
        {
            // Turns on the first badge's toggle so an achievement is selected when the window
            // first appears.
            UnityEngine.UI.Toggle toggle = badges[0].GetComponent<UnityEngine.UI.Toggle>();

            if(toggle != null)
            {
                toggle.isOn = true;
            }
        }
    }

    public void OnHideAnimationFinished()
    {
        gameObject.SetActive(false);
    }

    void OnEnable()
    {
        MITUI.LockPopups();

        UpdateDescription();
        // Fill is put off until after the next FixedUpdate step, while the description is set
        // right away.
        StartCoroutine(WaitAndFill());
        UpdateDescription();

        Statistics.TrackEvent("Achievements window open");
    }

    void OnDisable()
    {
        MITUI.UnlockPopups();
    }

    IEnumerator WaitAndFill()
    {
        yield return new WaitForFixedUpdate();

        Fill();
    }

    public void Fill()
    {
        if(badges != null)
        {
            foreach(AchievementBadge badge in badges)
            {
                Achievement A = AchievementsController.GetAchievement(badge.badge_id, badge.badge_level);

                // Reached badges (found and inactive) show their own level, and all others show
                // level 0. E.g. a level-2 badge that has not been reached gets SetSkin(0).
                badge.SetSkin((A != null  &&  !A.active) ? badge.badge_level : 0);
                MITGameController.PanelToggleNotifyObject.UpdateAchiveNew(badge);
            }
        }
    }

    public void UpdateDescription()
    {
        // Texts are cleared first, so they stay empty when no toggle is on or no achievement
        // matches.
        if(name != null)
        {
            name.text = "";
        }

        if (note != null)
        {
            note.text = "";
        }

        if(badges != null)
        {
            foreach(AchievementBadge badge in badges)
            {
                UnityEngine.UI.Toggle toggle = badge.gameObject.GetComponent<UnityEngine.UI.Toggle>();

                if(toggle != null  &&  toggle.isOn)
                {
                    Achievement A = AchievementsController.GetAchievement(badge.badge_id, badge.badge_level);

                    if (A != null)
                    {
                        if (name != null)
                        {
                            name.text = LocaleManager.GetString(A.string_id) + "\n" + LocaleManager.GetString(A.string_id + "_REWARD");
                        }

                        if (note != null)
                        {
                            note.text = LocaleManager.GetString(A.string_id + "_NOTE");
                        }
                    }

                    // Stops at the first selected badge. Only a reached (inactive) achievement
                    // goes on to clear its viewed mark and refresh the badge's marker.
                    if(A == null || A.active)
                    {
                        break;
                    }

                    MITGameController.PanelToggleNotifyObject.RemoveViewedAchievement(badge.badge_id, badge.badge_level);
                    // update après le clique
                    MITGameController.PanelToggleNotifyObject.UpdateAchiveNew(badge);
                    return;
                }
            }
        }
    }

    public void CloseWindow()
    {
        MITUI.instance.RestoreUpgradePanel();

        MITUI.instance.topPanel.SetActive(true);

        gameObject.SetActive(false);
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            CloseWindow();
        }
    }
}
