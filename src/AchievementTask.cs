/*
 * The target an achievement must reach. type selects which counter feeds it, and value is the
 * threshold that Achievement.complete compares against.
 */
using UnityEngine;

public class AchievementTask
{
    public AchievementTaskType type;
    public double value;

    public AchievementTask()
    {
    }

    public AchievementTask(AchievementTaskType type, double value)
    {
        this.type = type;
        this.value = value;
    }
}
