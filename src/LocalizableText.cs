/*
 * Shows a localized string in a UI Text: it looks up the key in value through LocaleManager and
 * then substitutes marker/text pairs. Each started instance registers in a static list, so
 * UpdateAll can refresh every live label, for example after a language change.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using CyroNor.Utils;

public class LocalizableText : MonoBehaviour
{
    public Text textfield;
    public string value;
    public List<LocalizableTextReplaceItem> replaces;

    /// <summary>
    /// Shared by all instances. It is filled in Start and emptied in OnDestroy, so objects that
    /// have not started yet are skipped by UpdateAll.
    /// </summary>
    private static List<LocalizableText> mInstances;

    void Start()
    {
        if (mInstances == null)
        {
            mInstances = new List<LocalizableText>();
        }

        mInstances.Add(this);

        // Falls back to a Text on the same object when none was assigned; UpdateValue does nothing
        // while textfield stays null.
        if (textfield == null)
        {
            textfield = GetComponent<Text>();
        }

        UpdateValue();
    }

    void OnDestroy()
    {
        if (mInstances != null)
        {
            mInstances.Remove(this);
        }
    }




    public void UpdateValue()
    {
        if (textfield == null)
        {
            return;
        }

        // Replacements run in list order on the localized string. For example, "Score: {n}" with
        // the pair {n}→5 becomes "Score: 5", and a later pair also sees text inserted by an
        // earlier one.
        string str = LocaleManager.GetString(value);
        if(replaces!=null)
        {
            for(int i=0; i<replaces.Count; i++)
            {
                LocalizableTextReplaceItem item = replaces[i];
                str = str.Replace(item.marker, item.text);
            }
        }
        textfield.text = str;
    }

    public void SetValue(string v)
    {
        value = v;
        this.UpdateValue();
    }

    /// <summary>
    /// Sets the key and the replacement, then refreshes the text once through SetReplace.
    /// </summary>
    public void SetValue(string v, string replace_marker, string replace_text)
    {
        value = v;
        this.SetReplace(replace_marker, replace_text);
    }

    /// <summary>
    /// Updates the text of the first pair whose marker matches, or appends a new pair, then
    /// refreshes the shown text.
    /// </summary>
    public void SetReplace(string replace_marker, string replace_text)
    {
        LocalizableTextReplaceItem itemForReplace = null;
        if (replaces != null)
        {
            for (int i = 0; i < replaces.Count; i++)
            {
                LocalizableTextReplaceItem item = replaces[i];
                if (item.marker == replace_marker)
                {
                    itemForReplace = item;
                    itemForReplace.text = replace_text;
                    break;
                }
            }
        }

        if (itemForReplace == null)
        {
            itemForReplace = new LocalizableTextReplaceItem(replace_marker, replace_text);
            replaces.Add(itemForReplace);
        }
        
        this.UpdateValue();
    }

    /// <summary>
    /// Refreshes every registered instance from the current locale strings.
    /// </summary>
    public static void UpdateAll()
    {
        if (mInstances == null)
        {
            return;
        }

        foreach (LocalizableText item in mInstances)
        {
            item.UpdateValue();
        }
    }

}

/// <summary>
/// Serializable so marker/text pairs can be edited in the Inspector; the empty constructor supports
/// that.
/// </summary>
[System.Serializable]
public class LocalizableTextReplaceItem
{
    public string marker;
    public string text;

    public LocalizableTextReplaceItem()
    {
    }

    public LocalizableTextReplaceItem(string marker, string text)
    {
        this.marker = marker;
        this.text = text;
    }
}
