/*
 * Keeps the static list of achievements, advances their progress from game events and grants
 * rewards when they complete. AddTaskValue and SetTaskValue change the value of matching
 * achievements, queue it for PlayerPrefs and then call CheckTasksCompleted. That method hands each
 * active, complete achievement to TaskCompleted for deactivation, rewards, UI and statistics.
 * Saves are batched: FixedUpdate writes the queue out at most about once per second, and
 * LoadSavedValues reads the values back and rechecks completion.
 */
using UnityEngine;
using System.Collections.Generic;

public class AchievementsController : MonoBehaviour
{
    /// <summary>
    /// Pending PlayerPrefs writes keyed by PlayerPrefs key, written and emptied by FixedUpdate.
    /// </summary>
    Dictionary<string, float> mPlayerPrefsValuesQueue = new Dictionary<string, float>();
    /// <summary>
    /// Time.time at or after which the next write runs. The first write waits until 2 seconds;
    /// after that it moves to the next whole second.
    /// </summary>
    public float NextUpdateTimeInSeconds = 2f;
    int mFixedFramesCouner = 0;

    static AchievementsController mInstance = null;

    internal static AchievementsController Instance
    {
        get
        {
            if (mInstance == null)
            {
                // Uses an existing controller in the scene if there is one; otherwise it creates a
                // new GameObject with the component, so static callers get an instance to queue
                // writes on.
                mInstance = FindObjectOfType<AchievementsController>();

                if (!mInstance)
                {
                    mInstance = new GameObject("AchievementsController").AddComponent<AchievementsController>();
                }
            }

            return mInstance;
        }
    }

    /// <summary>
    /// Static and filled outside this class. Every lookup below scans it in list order, so the
    /// first match wins for the single-result getters.
    /// </summary>
    internal static List<Achievement> mAchievements = new List<Achievement>();

    static void SetPlayerPrefsValue(string key, float value)
    {
        Instance.mPlayerPrefsValuesQueue[key] = value;//if exist will be replaced due to dic
    }

    void FixedUpdate()
    {
        if (Time.time >= NextUpdateTimeInSeconds)
        {
            // E.g. at Time.time 5.3 the next write is at 6, so writes are grouped into one
            // PlayerPrefs pass per second. The timer moves on even when the queue is empty.
            NextUpdateTimeInSeconds = Mathf.FloorToInt(Time.time) + 1; //Each 1 sec
            if (mPlayerPrefsValuesQueue.Count < 1) return;

            foreach (KeyValuePair<string, float> kvp in mPlayerPrefsValuesQueue)
            {
                PlayerPrefs.SetFloat(kvp.Key, kvp.Value);
            }
            // Cleared after the loop because a Dictionary can't be modified while it is being
            // enumerated.
            mPlayerPrefsValuesQueue.Clear();
        }
    }

    public static bool IsAvailable(AchievementTaskType task_type)
    {
        // Looks only at the first achievement of this type in list order. Later entries of the
        // same type are not considered.
        Achievement A = GetAchievement(task_type);

        return (A != null && A.active && !A.complete);
    }

    public static Achievement GetAchievement(AchievementTaskType task_type)
    {
        for (int i = 0; i < mAchievements.Count; i++)
        {
            Achievement A = mAchievements[i];

            // Each listed achievement must have a task, or this line throws.
            if (A.task.type == task_type)
            {
                return A;
            }
        }

        return null;
    }

    public static List<Achievement> GetAchievements(AchievementTaskType task_type)
    {
        var list = new List<Achievement>();

        for (int i = 0; i < mAchievements.Count; i++)
        {
            Achievement A = mAchievements[i];

            if (A.task.type == task_type)
            {
                list.Add(A);
            }
        }

        return list;
    }

    /// <summary>
    /// Matches both badge id and level, and returns the first such achievement or null.
    /// </summary>
    public static Achievement GetAchievement(int badge_id, int badge_level)
    {
        for (int i = 0; i < mAchievements.Count; i++)
        {
            Achievement A = mAchievements[i];

            if (A.badge_id == badge_id && A.badge_level == badge_level)
            {
                return A;
            }
        }

        return null;
    }

    public static List<Achievement> GetInactive()
    {
        List<Achievement> list = new List<Achievement>();

        for (int i = 0; i < mAchievements.Count; i++)
        {
            Achievement A = mAchievements[i];

            if (!A.active)
            {
                list.Add(A);
            }
        }

        return list;
    }

    public static void CheckTasksCompleted()
    {
        for (int i = 0; i < mAchievements.Count; i++)
        {
            Achievement A = mAchievements[i];

            // TaskCompleted clears active, so each achievement is rewarded once and later checks
            // skip it.
            if (A.active && A.complete)
            {
                TaskCompleted(A);
            }
        }
    }

    static void TaskCompleted(Achievement achievement)
    {
        // Cleared first so later calls to CheckTasksCompleted skip this achievement.
        achievement.active = false;

        MITGameController.PanelToggleNotifyObject.AddUnclickedAchievementId(achievement.badge_id, achievement.badge_level);

        for (int i = 0; i < achievement.effects.Count; i++)
        {
            EnhancementEffect effect = achievement.effects[i];
            EnhancementType type = effect.type;

            switch (type)
            {
                case EnhancementType.MoneyGold:
                    // Currency is granted only when LoadingGameState is false. Skin and other
                    // effects below apply either way.
                    if (!MITGameController.instance.LoadingGameState)
                        MITGameController.instance.ChangeMoney(new MITNumberValue(effect.value), MITGameController.Currency.Gold);
                    break;
                case EnhancementType.MoneySphere:
                    if (!MITGameController.instance.LoadingGameState)
                        MITGameController.instance.ChangeMoney(new MITNumberValue(effect.value), MITGameController.Currency.Sphere);
                    break;
                case EnhancementType.MoneyCrystal:
                    if (!MITGameController.instance.LoadingGameState)
                        MITGameController.instance.ChangeMoney(new MITNumberValue(effect.value), MITGameController.Currency.Crystal);
                    break;
                case EnhancementType.Skin:
                    foreach (AircraftSkin skin in MITGameController.instance.mShopSkins.Values)
                    {
                        // effect.value holds the skin index as a double and is cast to int for the
                        // match. Setting bought also records the skin in PlayerPrefs.
                        if (skin.index == (int)effect.value)
                        {
                            skin.bought = true;
                            break;
                        }
                    }
                    break;
                default:
                    // Any other effect type becomes a lasting enhancement: it is added to the
                    // active list, and that list is saved.
                    MITGameController.instance.mActiveEnhancementEffects.Add(effect);
                    MITGameController.instance.SaveActiveEnhancementEffects();
                    break;
            }
        }

        // Damage is recalculated after all effects are applied, so new enhancements count.
        MITUI.instance.RecalculateWeaponsDamage();
        MITUI.instance.ShowAchievementReached(achievement);

        if (!MITGameController.instance.LoadingGameState)
            Statistics.TrackEvent("Achievement reached", "string_id", achievement.string_id);

        // The user property is named after string_id without its ACHIEVEMENT_ prefix, e.g.
        // ACHIEVEMENT_BOSS becomes Achievement BOSS. Unlike the event above, this also runs while
        // loading.
        Statistics.SetUserProperty("Achievement " + achievement.string_id.Replace("ACHIEVEMENT_", ""), true);
    }

    /// <summary>
    /// Adds value to every achievement of this type, active or not, so the counter keeps growing
    /// after completion. Passing check_completed false skips the completion check, letting callers
    /// make several updates before one check.
    /// </summary>
    public static void AddTaskValue(AchievementTaskType task_type, double value = 1.0, bool check_completed = true)
    {
        bool is_task_value_changed = false;

        for (int i = 0; i < mAchievements.Count; i++)
        {
            Achievement A = mAchievements[i];

            if (A.task.type == task_type)
            {
                A.value += value;

                is_task_value_changed = true;

                if (!MITGameController.instance.LoadingGameState)
                    SetPlayerPrefsValue("com.cyronor.tapodyssey.AchievementValue_" + A.string_id, (float)A.value);
            }
        }

        if (is_task_value_changed && check_completed)
        {
            CheckTasksCompleted();
        }
    }

    /// <summary>
    /// Unlike AddTaskValue, this overwrites only active achievements, so completed ones keep their
    /// final value.
    /// </summary>
    public static void SetTaskValue(AchievementTaskType task_type, double value = 1.0, bool check_completed = true)
    {
        bool is_task_value_changed = false;

        for (int i = 0; i < mAchievements.Count; i++)
        {
            Achievement A = mAchievements[i];

            if (A.active && A.task.type == task_type)
            {
                A.value = value;

                is_task_value_changed = true;

                if (!MITGameController.instance.LoadingGameState)
                    SetPlayerPrefsValue("com.cyronor.tapodyssey.AchievementValue_" + A.string_id, (float)A.value);
            }
        }

        if (is_task_value_changed && check_completed)
        {
            CheckTasksCompleted();
        }
    }

    public static void LoadSavedValues()
    {
        for (int i = 0; i < mAchievements.Count; i++)
        {
            Achievement A = mAchievements[i];

            string key = "com.cyronor.tapodyssey.AchievementValue_" + A.string_id;

            if (PlayerPrefs.HasKey(key))
            {
                // Only saved keys overwrite value; achievements without a key keep the value they
                // already have.
                A.value = PlayerPrefs.GetFloat(key, 0f);
            }
        }

        // Rechecks completion, so saved progress that already meets a target is completed now and
        // goes through TaskCompleted.
        CheckTasksCompleted();
    }
}
