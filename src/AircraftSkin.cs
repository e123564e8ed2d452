/*
 * Describes one purchasable aircraft skin and stores whether it was bought. A purchase is saved by
 * adding string_id to a semicolon-separated list under one PlayerPrefs key, and CheckBought reads
 * the flag back from that list. The price getters return the stored values.
 */
using UnityEngine;
using System.Collections.Generic;

public class AircraftSkin
{
    public int index;
    public string icon = "";
    public string texture = "";
    public string string_id;

    public MITNumberValue price_sphere = MITNumberValue.Zero;
    public MITNumberValue price_crystal = MITNumberValue.Zero;

    public List<EnhancementEffect> effects = new List<EnhancementEffect>();

    bool mBought = false;
    public bool bought
    {
        get
        {
            return mBought;
        }

        set
        {
            mBought = value;

            // Only a true value is saved. Setting false clears the flag in memory but leaves the
            // saved list unchanged, so CheckBought would restore it.
            if (mBought)
            {
                string oldValue = PlayerPrefs.GetString("com.cyronor.tapodyssey.BoughtSkins", "");
                if (!oldValue.Contains(string_id))
                {
                    // Appends the id with a ; separator unless it is already in the list. E.g.
                    // adding B to A stores A;B, while an empty list just becomes B.
                    if (!string.IsNullOrEmpty(oldValue))
                    {
                        oldValue += ";";
                    }
                    oldValue += string_id;
                    PlayerPrefs.SetString("com.cyronor.tapodyssey.BoughtSkins", oldValue);
                }
            }
        }
    }

    public void CheckBought()
    {
        string oldValue = PlayerPrefs.GetString("com.cyronor.tapodyssey.BoughtSkins", "");
        // An empty or missing list means not bought.
        mBought = (!string.IsNullOrEmpty(oldValue) && oldValue.Contains(string_id));
    }

    public MITNumberValue GetPriceSphere()
    {
        return price_sphere;
    }
    public MITNumberValue GetPriceCrystal()
    {
        return price_crystal;
    }
}
