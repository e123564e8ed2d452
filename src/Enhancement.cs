/*
 * Describes purchasable enhancements as lists of typed effects with sphere and crystal base
 * prices. Those prices are scaled by whichever price-multiplier effects the game controller
 * currently has active.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnhancementEffect
{
    public EnhancementType type;
    public float value;
    public bool temp;
    public int weapon_id = -1;

    public EnhancementEffect()
    {

    }

    public EnhancementEffect(EnhancementType type, float value)
    {
        this.type = type;
        this.value = value;
    }

    public EnhancementEffect Clone()
    {
        // All four fields are copied, so changing the clone's value leaves the stored effect
        // untouched.
        return new EnhancementEffect(type,value) { temp = temp, weapon_id = weapon_id };
    }
}

public class Enhancement
{
    public int id;
    public string string_id;

    public MITNumberValue price_sphere = MITNumberValue.Zero;
    public MITNumberValue price_crystal = MITNumberValue.Zero;

    public List<EnhancementEffect> effects = new List<EnhancementEffect>();

    public bool bought;

    /// <summary>
    /// The price scaled by the active EnhancementsPriceMultiplyer effects (see GetPriceEffect).
    /// </summary>
    public MITNumberValue GetPriceSphere()
    {
        return price_sphere * GetPriceEffect();
    }

    public MITNumberValue GetPriceCrystal()
    {
        return price_crystal * GetPriceEffect();
    }

    float GetPriceEffect()
    {
        // Multipliers compound: active values 0.9 and 0.5 give 0.45, so a base price of 100
        // becomes 45. With no controller or no such effect, the factor stays 1.
        float price_effect = 1f;
        if (MITGameController.instance != null)
        {
            foreach (var e in MITGameController.instance.ActiveEnhancementEffects)
            {
                if (e.type == EnhancementType.EnhancementsPriceMultiplyer)
                {
                    price_effect *= e.value;
                }
            }
        }
        return price_effect;
    }
}
