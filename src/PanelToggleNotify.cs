/*
 * Keeps attention markers on three bottom menu tabs in step with game events. Public Activate and
 * Deactivate methods set each tab's bIsActive flag and its reason flags, and Update turns those
 * flags into the tab's on or off attention object every frame. Hangar and Unlocks have several
 * reasons, and each is cleared only when its checked reasons are gone. Start wires the toggles,
 * clears all tabs and then loads saved badge and weapon state, and SaveState writes that state
 * back when the application pauses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// this script controls of the ui window screen with notifications for the some menu sections (at the bottom of the screen)
// state which is saved into player prefs:
// BadgeHasNewNotify_ / BadgeAlreadyActivated_ + badge index + level index - information about the achievements unlocked and not yet viewed
// OpenedWeapons_ + index - ids of the weapons that have already been shown in the notification window about the new weapon

[Serializable]
public class NotificationItem
{
    /// <summary>
    /// Whether the tab currently needs attention; Update reads it every frame.
    /// </summary>
    [HideInInspector]
    public bool bIsActive;
    [HideInInspector]
    public ExtendedToggle toggleComp;
    /// <summary>
    /// Snapshot of the tab's toggle state, refreshed by ActivateNotify and UpdateIsOnStatus, that
    /// picks between the On and Off attention objects.
    /// </summary>
    [HideInInspector]
    public bool bIsOn;

    public GameObject AttentionObjectOn;
    public GameObject AttentionObjectOff;
    public GameObject ObjectWithToggleComp;
}

[Serializable]
public class HangarNofiticationItem : NotificationItem
{
    [HideInInspector]
    public bool AircraftUpgradeReady;
    [HideInInspector]
    public bool EngineUpgradeReady;
}

[Serializable]
public class UnlocksNotificationItem : NotificationItem
{
    [HideInInspector]
    public bool WarpActivationReady;
    [HideInInspector]
    public bool HasUnclickedQuests;
    [HideInInspector]
    public bool HasPrestigeNotify;
}

public static class PlayerPrefExtension
{
    /// <summary>
    /// Extension on a PlayerPrefs value that ignores the value and calls the static API; a missing
    /// key reads as 0 and so as false.
    /// </summary>
    public static bool GetBool(this PlayerPrefs playerPrefs, string key)
    {
        return PlayerPrefs.GetInt(key) == 1;
    }

    public static void SetBool(this PlayerPrefs playerPrefs, string key, bool state)
    {
        PlayerPrefs.SetInt(key, state ? 1 : 0);
    }
}

[Serializable]
public class PanelToggleNotify : MonoBehaviour
{
    /// <summary>
    /// Indexed as [badge id - 1, badge level - 1]; marks badges reported as newly unlocked.
    /// </summary>
    [HideInInspector]
    public bool[,] BadgeHasNewNotify = new bool[16, 5];
    /// <summary>
    /// Uses the same indexing and marks the new badges the player has since viewed; a badge counts
    /// as unclicked when it is new and not yet viewed.
    /// </summary>
    [HideInInspector]
    public bool[,] BadgeAlreadyActivated = new bool[16, 5];
    /// <summary>
    /// Maps a weapon id to the levels already reported by AlreadyShowedWeapon; it is held only in
    /// memory, since SaveState does not write it.
    /// </summary>
    [HideInInspector]
    private Dictionary<string, List<int>> _alreadyShowedNotificationForNewWeapon = new Dictionary<string, List<int>>();
    [HideInInspector]
    public List<int> OpenedWeapons = new List<int>();


    private void Awake()
    {
        // The last instance to wake becomes the static instance.
        instance = this;
    }

    void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            SaveState();
        }
    }

    /// <summary>
    /// Scans indices 0 to 14 by 0 to 3, the same range that SaveState and LoadNotifyData use.
    /// </summary>
    private bool HasUnclickedBades()
    {
        for (var i = 0; i < 15; ++i)
        {
            for (var j = 0; j < 4; ++j)
            {
                if (BadgeHasNewNotify[i, j] && !BadgeAlreadyActivated[i, j])
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Checks and records in one call: the first query for a weapon id and level returns false and
    /// stores the pair, and every later query for it returns true.
    /// </summary>
    public bool AlreadyShowedWeapon(string weaponId, int weaponLevel)
    {
        if (_alreadyShowedNotificationForNewWeapon.ContainsKey(weaponId))
        {
            if (_alreadyShowedNotificationForNewWeapon[weaponId].Contains(weaponLevel))
            {
                return true;
            }
            _alreadyShowedNotificationForNewWeapon[weaponId].Add(weaponLevel);
            return false;
        }
        else
        {
            List<int> notifiedWeaponLevels = new List<int>() { weaponLevel };
            _alreadyShowedNotificationForNewWeapon.Add(weaponId, notifiedWeaponLevels);
            return false;
        }
    }

    private void SaveState()
    {
        for (var i = 0; i < 15; ++i)
        {
            for (var j = 0; j < 4; ++j)
            {
                // Keys join the two indices as digits; for example, badge index 1 and level index
                // 2 give BadgeHasNewNotify_12. The level index stays one digit, so keys from
                // different pairs never match.
                PlayerPrefs.SetInt("BadgeHasNewNotify_" + i + j, BadgeHasNewNotify[i, j] ? 1 : 0);
                PlayerPrefs.SetInt("BadgeAlreadyActivated_" + i + j, BadgeAlreadyActivated[i, j] ? 1 : 0);
            }
        }

        // The count is stored so that LoadNotifyData and ResetState know how many OpenedWeapons_
        // keys to read or delete.
        PlayerPrefs.SetInt("OpenedWeaponsCount", OpenedWeapons.Count);
        for (var i = 0; i < OpenedWeapons.Count; ++i)
        {
            PlayerPrefs.SetInt("OpenedWeapons_" + i, OpenedWeapons[i]);
        }
    }

    /// <summary>
    /// Deletes stored keys only; the in-memory arrays and OpenedWeapons keep their current values.
    /// </summary>
    public void ResetState()
    {
        for (var i = 0; i < 15; ++i)
        {
            for (var j = 0; j < 4; ++j)
            {
                PlayerPrefs.DeleteKey("BadgeHasNewNotify_" + i + j);
                PlayerPrefs.DeleteKey("BadgeAlreadyActivated_" + i + j);
            }
        }

        // The count is read before its key is deleted, because it bounds the weapon keys to
        // remove.
        var openedWeaponsCount = PlayerPrefs.GetInt("OpenedWeaponsCount");
        PlayerPrefs.DeleteKey("OpenedWeaponsCount");
        if (openedWeaponsCount > 0)
        {
            for (var i = 0; i < openedWeaponsCount; ++i)
            {
                PlayerPrefs.DeleteKey("OpenedWeapons_" + i);
            }
        }
    }

    public void AddUnclickedAchievementId(int badgeId, int badeLevel)
    {
        // Ids are 1-based, so badge 3 at level 2 maps to element [2, 1]. A badge already marked
        // new returns early, so the tab is not activated again.
        if (BadgeHasNewNotify[badgeId - 1, badeLevel - 1])
        {
            // already added
            return;
        }

        BadgeHasNewNotify[badgeId - 1, badeLevel - 1] = true;

        ActivateNotify(BottomButtonType.Unlocks);
        QuestItemUnlocksAttentionObject.SetActive(true);
    }

    public void RemoveViewedAchievement(int badgeId, int badeLevel)
    {
        if (BadgeHasNewNotify[badgeId - 1, badeLevel - 1] && !BadgeAlreadyActivated[badgeId - 1, badeLevel - 1])
        {
            BadgeAlreadyActivated[badgeId - 1, badeLevel - 1] = true;
        }

        // The tab stays marked while any unviewed badge, prestige notice or warp notice remains.
        if (!HasUnclickedBades() && !Unlocks.HasPrestigeNotify && !Unlocks.WarpActivationReady)
        {
            DeactivateNotify(BottomButtonType.Unlocks);
            QuestItemUnlocksAttentionObject.SetActive(false);
        }
    }

    public void UpdateAchiveNew(AchievementBadge badge)
    {
        var hasUnclickedAtchive = BadgeHasNewNotify[badge.badge_id - 1, badge.badge_level - 1]
                                  && !BadgeAlreadyActivated[badge.badge_id - 1, badge.badge_level - 1];
        // Unviewed badges get the Gold skin and all others Ferrum, applied through the
        // SkinnedButton found on the badge or a parent.
        badge.GetComponentInParent<SkinnedButton>().ApplySkin(
            hasUnclickedAtchive ? BoosterButtonSkinType.Gold : BoosterButtonSkinType.Ferrum);
    }

    public void ActivateEngineNewNotify()
    {
        ActivateNotify(BottomButtonType.Hangar);
        Hangar.EngineUpgradeReady = true;
    }

    public void ActivateAircraftNewNotify()
    {

        ActivateNotify(BottomButtonType.Hangar);
        Hangar.AircraftUpgradeReady = true;
    }

    public void DeactivateEngineNewNotify()
    {
        Hangar.EngineUpgradeReady = false;
        // Hangar has two reasons, so the tab is cleared only when the other reason is also gone.
        if (!Hangar.AircraftUpgradeReady)
        {
            DeactivateNotify(BottomButtonType.Hangar);
        }
    }

    public void DeactivateAircraftNewNotify()
    {
        Hangar.AircraftUpgradeReady = false;
        if (!Hangar.EngineUpgradeReady)
        {
            DeactivateNotify(BottomButtonType.Hangar);
        }
    }

    public void ActivateWarpNewNotify()
    {
        Unlocks.WarpActivationReady = true;
        ActivateNotify(BottomButtonType.Unlocks);
        QuestItemWarpAttentionObject.SetActive(true);
    }

    public void DeactivateWarpNofity()
    {
        Unlocks.WarpActivationReady = false;
        QuestItemWarpAttentionObject.SetActive(false);
        // Unviewed badges keep the Unlocks tab marked, as in RemoveViewedAchievement.
        if (!Unlocks.HasUnclickedQuests && !Unlocks.HasPrestigeNotify && !HasUnclickedBades())
        {
            DeactivateNotify(BottomButtonType.Unlocks);
        }
    }

    // return false if notification already shown
    public bool ActivateWeaponsNotify(int id)
    {
        // Records the id in OpenedWeapons so later calls for it return false and SaveState
        // persists it.
        if (!WeaponAlreadyActivated(id))
        {
            OpenedWeapons.Add(id);
            ActivateNotify(BottomButtonType.Weapon);
            return true;
        }
        else
        {
            return false;
        }
    }

    public void DeactivateWeaponsNotify()
    {
        // Clears only the tab marker; the ids stay in OpenedWeapons.
        DeactivateNotify(BottomButtonType.Weapon);
    }

    public void ActivatePrestigeNotify()
    {
        Unlocks.HasPrestigeNotify = true;
        ActivateNotify(BottomButtonType.Unlocks);
        QuestItemPrestigeAttentionObject.SetActive(true);
    }

    /// <summary>
    /// Same rule as DeactivateWarpNofity, with the prestige reason cleared in place of the warp
    /// one.
    /// </summary>
    public void DeactivatePrestigeNotify()
    {
        Unlocks.HasPrestigeNotify = false;
        QuestItemPrestigeAttentionObject.SetActive(false);

        if (!Unlocks.HasUnclickedQuests && !Unlocks.WarpActivationReady && !HasUnclickedBades())
        {
            DeactivateNotify(BottomButtonType.Unlocks);
        }
    }

    public bool WeaponAlreadyActivated(int id)
    {
        return OpenedWeapons.Contains(id);
    }

    private void ActivateNotify(BottomButtonType btnType)
    {
        // Also samples the toggle's isOn at the moment of activation, which needs toggleComp to
        // have been set in Start.
        switch (btnType)
        {
            case BottomButtonType.Weapon:
                Weapons.bIsActive = true;
                Weapons.bIsOn = Weapons.toggleComp.isOn;
                break;
            case BottomButtonType.Hangar:
                Hangar.bIsActive = true;
                Hangar.bIsOn = Hangar.toggleComp.isOn;
                break;
            case BottomButtonType.Unlocks:
                Unlocks.bIsActive = true;
                Unlocks.bIsOn = Unlocks.toggleComp.isOn;
                break;
            default:
                // Any BottomButtonType other than the three tabs throws.
                throw new ArgumentOutOfRangeException("btnType", btnType, null);
        }
    }

    private void DeactivateNotify(BottomButtonType btnType)
    {
        switch (btnType)
        {
            case BottomButtonType.Weapon:
                Weapons.bIsActive = false;
                break;
            case BottomButtonType.Hangar:
                Hangar.bIsActive = false;
                break;
            case BottomButtonType.Unlocks:
                Unlocks.bIsActive = false;
                break;
            default:
                throw new ArgumentOutOfRangeException("btnType", btnType, null);
        }
    }

    /// <summary>
    /// Refreshes the sampled toggle state without changing whether the tab is marked.
    /// </summary>
    public void UpdateIsOnStatus(BottomButtonType type)
    {
        switch (type)
        {
            case BottomButtonType.Weapon:
                Weapons.bIsOn = Weapons.toggleComp.isOn;
                break;
            case BottomButtonType.Hangar:
                Hangar.bIsOn = Hangar.toggleComp.isOn;
                break;
            case BottomButtonType.Unlocks:
                Unlocks.bIsOn = Unlocks.toggleComp.isOn;
                break;
            default:
                throw new ArgumentOutOfRangeException("type", type, null);
        }
    }

    private void LoadNotifyData()
    {
        for (var i = 0; i < 15; ++i)
        {
            for (var j = 0; j < 4; ++j)
            {
                BadgeHasNewNotify[i, j] = PlayerPrefs.GetInt("BadgeHasNewNotify_" + i + j) == 1;
                BadgeAlreadyActivated[i, j] = PlayerPrefs.GetInt("BadgeAlreadyActivated_" + i + j) == 1;
            }
        }

        var weaponsCount = PlayerPrefs.GetInt("OpenedWeaponsCount");
        // Appends to OpenedWeapons without clearing it; this method is called only from Start.
        for (var i = 0; i < weaponsCount; ++i)
        {
            OpenedWeapons.Add(PlayerPrefs.GetInt("OpenedWeapons_" + i));
        }
    }

    void Start()
    {
        //Weapons init
        Weapons.toggleComp = Weapons.ObjectWithToggleComp.GetComponent<ExtendedToggle>();
        Weapons.toggleComp.PanelToggleNotify = this;
        Weapons.toggleComp.CurrentType = BottomButtonType.Weapon;
        
        //Hangar init
        Hangar.toggleComp = Hangar.ObjectWithToggleComp.GetComponent<ExtendedToggle>();
        Hangar.toggleComp.PanelToggleNotify = this;
        Hangar.toggleComp.CurrentType = BottomButtonType.Hangar;

        //Unlocks init
        Unlocks.toggleComp = Unlocks.ObjectWithToggleComp.GetComponent<ExtendedToggle>();
        Unlocks.toggleComp.PanelToggleNotify = this;
        Unlocks.toggleComp.CurrentType = BottomButtonType.Unlocks;
        
        // Every tab starts cleared, and the loaded badge state below can mark Unlocks again.
        DeactivateNotify(BottomButtonType.Hangar);
        DeactivateNotify(BottomButtonType.Unlocks);
        DeactivateNotify(BottomButtonType.Weapon);

        MITGameController.PanelToggleNotifyObject = this;

        // Loaded after the toggles are wired, because the activation below reads toggleComp.isOn.
        LoadNotifyData();

        if (HasUnclickedBades())
        {
            this.ActivateNotify(BottomButtonType.Unlocks);
            QuestItemUnlocksAttentionObject.SetActive(true);
        }
    }

    private void Update()
    {
        // For each tab, a marked tab with its toggle on shows AttentionObjectOn, a marked tab with
        // it off shows AttentionObjectOff, and an unmarked tab hides both.
        if (Weapons.bIsActive)
        {
            if (Weapons.bIsOn)
            {
                Weapons.AttentionObjectOn.SetActive(true);
                Weapons.AttentionObjectOff.SetActive(false);
            }
            else
            {
                Weapons.AttentionObjectOn.SetActive(false);
                Weapons.AttentionObjectOff.SetActive(true);
            }
        }
        else
        {
            Weapons.AttentionObjectOn.SetActive(false);
            Weapons.AttentionObjectOff.SetActive(false);
        }

        if (Hangar.bIsActive)
        {
            if (Hangar.bIsOn)
            {
                Hangar.AttentionObjectOn.SetActive(true);
                Hangar.AttentionObjectOff.SetActive(false);
            }
            else
            {
                Hangar.AttentionObjectOn.SetActive(false);
                Hangar.AttentionObjectOff.SetActive(true);
            }
        }
        else
        {
            Hangar.AttentionObjectOn.SetActive(false);
            Hangar.AttentionObjectOff.SetActive(false);
        }

        if (Unlocks.bIsActive)
        {
            if (Unlocks.bIsOn)
            {
                Unlocks.AttentionObjectOn.SetActive(true);
                Unlocks.AttentionObjectOff.SetActive(false);
            }
            else
            {
                Unlocks.AttentionObjectOn.SetActive(false);
                Unlocks.AttentionObjectOff.SetActive(true);
            }
        }
        else
        {
            Unlocks.AttentionObjectOn.SetActive(false);
            Unlocks.AttentionObjectOff.SetActive(false);
        }
    }

    public static PanelToggleNotify instance;

    public NotificationItem Weapons;
    public HangarNofiticationItem Hangar;
    public UnlocksNotificationItem Unlocks;

    /// <summary>
    /// Per-item markers inside the Unlocks section, switched together with the Unlocks tab by the
    /// badge, warp and prestige methods.
    /// </summary>
    public GameObject QuestItemUnlocksAttentionObject;
    public GameObject QuestItemWarpAttentionObject;
    public GameObject QuestItemPrestigeAttentionObject;
}
