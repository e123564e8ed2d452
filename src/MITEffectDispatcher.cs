/*
 * Plays named effects from pooled instances. A scene-wide singleton holds effect groups that map
 * names to effect prefabs. PlayEffect finds the name, takes an instance from the pool by the
 * prefab's path, places it and activates it. Groups must be initialized, which Awake does, before
 * any lookup can find a name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MITEffectDispatcher : MonoBehaviour
{
    public List<MITEffectGroup> groupes = new List<MITEffectGroup>();

    public static MITEffectDispatcher instance;

    void Awake()
    {
        instance = this;
        Init();
    }

    void Init()
    {
        for (int j = 0; j < instance.groupes.Count; j++)
        {
            instance.groupes[j].Init();
        }
    }

    static public MITEffect PlayEffect(string effectName, Vector3 position, Quaternion rotation, bool newObject = false, bool returnToPool = true)
    {
        // A "none" or empty name, a missing dispatcher or an uninitialized effect pool each return
        // null without logging.
        if (effectName == "none" || effectName == "" || instance == null || instance.groupes == null)
        {
            return null;
        }
        if (LSDPoolManager.SharedInstance.IsEffectsInitialized == false )
        {
            return null;
        }

        MITEffectInfo ef = null;
        // Groups are searched in list order, and the first match wins.
        for (int j = 0; j < instance.groupes.Count; j++)
        {
            ef = instance.groupes[j][effectName];
            if (ef != null)
            {
                break;
            }
        }

        MITEffect eff = null;
        if (ef != null && ef.effect != null)
        {
             eff = LSDPoolManager.SharedInstance.GetEffectFromPool(ef.effect.path);
            eff.transform.position = position;
            eff.transform.rotation = rotation;
            // With returnToPool false, the instance is not put back into the pool when it stops.
            eff.Poolable = returnToPool;

            eff.Activate(true);
        }
        else
        {
            // Unknown names log an error and return null.
            Debug.LogError("eff == null: " + effectName);
        }

        return eff;
    }
}

[System.Serializable]
public class MITEffectGroup
{
    public MITEffectGroupName type;
    public string name = "group_1";
    public int maxInstances = 1;
    public List<MITEffectInfo> effects = new List<MITEffectInfo>();
    public Dictionary<string, MITEffectInfo> effectsDict = new Dictionary<string, MITEffectInfo>();

    internal int mCurrentIndex = 0;

    public void Init()
    {
        // Values below 1 are raised to 1.
        if (maxInstances < 1)
        {
            maxInstances = 1;
        }

        mCurrentIndex = 0;

        for (int i = 0; i < effects.Count; i++)
        {
            // When names repeat, the first entry is kept.
            if (!effectsDict.ContainsKey(effects[i].name))
            {
                effectsDict.Add(effects[i].name, effects[i]);
            }
        }
    }

    public MITEffectInfo this[string effectName]
    {
        get
        {
            // Missing names give null.
            if (effectsDict.ContainsKey(effectName))
            {
                return effectsDict[effectName];
            }
            return null;
        }
    }

    public int GetNextIndex()
    {
        // Returns 0 up to maxInstances inclusive before wrapping, so with maxInstances 2 the
        // sequence is 0, 1, 2, 0.
        if (mCurrentIndex > maxInstances)
        {
            mCurrentIndex = 0;
        }

        return mCurrentIndex++;
    }
}

[System.Serializable]
public class MITEffectInfo
{
    public MITEffect effect;
    public string name = "none";
}
