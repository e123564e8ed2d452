/*
 * Holds one achievement's progress. value accumulates toward task.value, and complete becomes true
 * once value reaches that target; with a null task it is never complete.
 */
using UnityEngine;
using System.Collections.Generic;

public class Achievement
{
    public int id;
    public string string_id;

    public bool complete
    {
        get { return task != null && value >= task.value; }
    }

    public AchievementTask task;
    public List<EnhancementEffect> effects = new List<EnhancementEffect>();

    public int badge_id;
    public int badge_level;

    public double value = 0;

    public bool active = true;
}
